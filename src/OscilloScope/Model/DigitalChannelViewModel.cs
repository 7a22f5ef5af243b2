/*
 * Holds the settings of one digital oscilloscope channel for binding and pushes each change to its
 * owning MainViewModel and that owner's chart. DigitalChannelFunction is a plain entry for the
 * channel-function list. Selecting the channel toggles its chart visibility, and a new colour
 * recolours it. A new axis index marks the sampling conditions as changed and raises AxisChanged,
 * and a new function is passed to parent.ScopeService.SetChannel. Each setter with a handler calls
 * it before raising PropertyChanged for itself, and the chart is redrawn here only while the
 * parent is not running.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MotionStudio.Controls.Chart;

namespace MotionStudio.OscilloScope.Model
{
    /// <summary>
    /// Data holder for one selectable channel function. The parameterless constructor leaves Number
    /// at 0 and Name null, to be assigned later.
    /// </summary>
    public class DigitalChannelFunction
    {
        public DigitalChannelFunction(UInt16 number, string name, FunctionType funtionType)
        {
            Number = number;
            Name = name;
            FuntionType = funtionType;
        }
        public DigitalChannelFunction()
        {
        }
        #region Propertys
        public UInt16 Number { get; set; }
        public string Name { get; set; }
        public FunctionType FuntionType { get; set; }
        #endregion
    }

    public class DigitalChannelViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Owner whose chart, events, ScopeService and IsRunning/IsReadOnly state the handlers use.
        /// The constructor requires it to be non-null.
        /// </summary>
        readonly MainViewModel parent;
        ObservableCollection<AxisViewModel> _axises;
        ObservableCollection<DigitalChannelFunction> _channelFunctions;
        bool _isSelected;
        int _index;
        int _selectedAxisIndex;
        DigitalChannelFunction _selectedChannelFunction;
        double _range;
        double _offset;
        string _color;
        /// <summary>
        /// _canEdit starts true and the other fields keep their defaults, so SelectedAxisIndex is 0
        /// and Axises is null until assigned.
        /// </summary>
        bool _canEdit = true;
        public DigitalChannelViewModel(MainViewModel parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            this.parent = parent;
        }

        #region Propertys
        /// <summary>
        /// 轴
        /// </summary>
        public ObservableCollection<AxisViewModel> Axises
        {
            get => _axises;
            set
            {
                // Replacing the axis list also re-notifies CurrentAxis and AxisText, since both
                // are derived from it.
                if (Equals(Axises, value))
                {
                    return;
                }
                _axises = value;
                OnPropertyChanged(nameof(CurrentAxis));
                OnPropertyChanged(nameof(AxisText));
                OnPropertyChanged(nameof(Axises));
            }
        }

        /// <summary>
        /// 通道功能
        /// </summary>
        public ObservableCollection<DigitalChannelFunction> ChannelFunctions
        {
            get => _channelFunctions;
            set
            {
                if (Equals(ChannelFunctions, value))
                {
                    return;
                }
                _channelFunctions = value;
                OnPropertyChanged(nameof(ChannelFunctions));
            }
        }

        /// <summary>
        /// 是否被选择
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                OnIsSelectedChanged();
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        /// <summary>
        /// 在视图中的索引
        /// </summary>
        public int Index
        {
            // Used as the channel index for the chart's visibility and brush calls and in the
            // raised event args.
            get => _index;
            set
            {
                if (_index == value)
                {
                    return;
                }
                _index = value;
                OnPropertyChanged(nameof(Index));
            }
        }
        /// <summary>
        /// 当前轴下标
        /// </summary>
        public int SelectedAxisIndex
        {
            get => _selectedAxisIndex;
            set
            {
                if (_selectedAxisIndex == value)
                {
                    return;
                }
                // The derived CurrentAxis and AxisText are announced before OnSelectedAxisChanged
                // runs, and SelectedAxisIndex itself is announced last.
                _selectedAxisIndex = value;
                OnPropertyChanged(nameof(CurrentAxis));
                OnPropertyChanged(nameof(AxisText));
                OnSelectedAxisChanged();
                OnPropertyChanged(nameof(SelectedAxisIndex));
            }
        }
        /// <summary>
        /// 选中的功能型号
        /// </summary>
        public DigitalChannelFunction SelectedChannelFunction
        {
            get => _selectedChannelFunction;
            set
            {
                // Compared with object.Equals. DigitalChannelFunction does not override it, so a
                // different instance with the same Number and Name still counts as a change.
                if (Equals(_selectedChannelFunction, value))
                {
                    return;
                }
                _selectedChannelFunction = value;
                OnSelectedChannelFunctionChanged();
                OnPropertyChanged(nameof(SelectedChannelFunction));
            }
        }
        /// <summary>
        /// 量程
        /// </summary>
        public double Range
        {
            get => _range;
            set
            {
                if (_range == value)
                {
                    return;
                }
                _range = value;
                OnPropertyChanged(nameof(Range));
            }
        }
        /// <summary>
        /// 偏移
        /// </summary>
        public double Offset
        {
            get => _offset;
            set
            {
                if (_offset == value)
                {
                    return;
                }
                _offset = value;
                OnPropertyChanged(nameof(Offset));
            }
        }
        /// <summary>
        /// 颜色
        /// </summary>
        public string Color
        {
            get => _color;
            set
            {
                // The comparison is ordinal and case-sensitive, so colour strings that differ only
                // in case still trigger a recolour.
                if (string.Equals(_color, value, StringComparison.Ordinal))
                {
                    return;
                }
                _color = value;
                OnColorChanged();
                OnPropertyChanged(nameof(Color));
            }
        }
        /// <summary>
        /// 是否可以编辑
        /// </summary>
        public bool CanEdit
        {
            get => _canEdit;
            set
            {
                if (_canEdit == value)
                {
                    return;
                }
                _canEdit = value;
                OnPropertyChanged(nameof(CanEdit));
            }
        }

        #endregion

        #region Advance
        /// <summary>
        /// Maps SelectedAxisIndex to that entry's Axis value, or to -1 when the index is outside
        /// the list. It reads Axises.Count, so Axises must be assigned first. Example: with two
        /// axes, index 1 gives Axises[1].Axis and index 2 gives -1.
        /// </summary>
        public int CurrentAxis
        {
            get
            {
                if (SelectedAxisIndex < 0 || SelectedAxisIndex >= Axises.Count)
                {
                    return -1;
                }
                return Axises[SelectedAxisIndex].Axis;
            }
        }

        /// <summary>
        /// An out-of-range selection shows as the resource text followed by -1.
        /// </summary>
        public string AxisText => $"{MotionStudio.Resource.StringResource.AxisText} {CurrentAxis}";
        #endregion

        #region Event
        public event EventHandler<AxisViewModel> AxisChanged;

        /// <summary>
        /// The attribute targets the event's backing delegate field, so subscribers are not
        /// serialized with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        void OnSelectedChannelFunctionChanged()
        {
            // While disconnected or read-only, the new function is kept and notified but is
            // neither flagged nor sent.
            if (!parent.ScopeService.Client.IsConnected || parent.IsReadOnly)
            {
                return;
            }
            parent.IsSampleConditionChanged = true;
            parent.ScopeService.SetChannel(this);
        }
        void OnIsSelectedChanged()
        {
            parent.Chart.SetDigitalVisiable(Index, IsSelected);
            ChannelVisibleChangedEventArgs e = new ChannelVisibleChangedEventArgs(Index, true, IsSelected);
            parent.RaiseChannelVisibleChanged(e);
            // A redraw is forced only when the parent is not running.
            if (!parent.IsRunning)
            {
                parent.Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }
        void OnSelectedAxisChanged()
        {
            if (parent.IsReadOnly)
            {
                return;
            }
            // The sample condition is flagged even when the new index is out of range; only
            // AxisChanged is skipped in that case.
            parent.IsSampleConditionChanged = true;
            if (CurrentAxis < 0)
            {
                return;
            }
            AxisChanged?.Invoke(this, Axises[SelectedAxisIndex]);
        }
        void OnColorChanged()
        {
            // The colour string is converted with MainViewModel.StringToBrush for both the event
            // and the chart.
            ChannelColorChangedEventArgs e = new ChannelColorChangedEventArgs(Index, MainViewModel.StringToBrush(Color), true);
            parent.RaiseChannelColorChanged(e);
            parent.Chart.SetDigitalBrush(Index, MainViewModel.StringToBrush(Color));
            if (!parent.IsRunning)
            {
                parent.Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }
        #endregion
    }
}
