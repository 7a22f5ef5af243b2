/*
 * Holds the settings of one analog oscilloscope channel and pushes each change to the parent
 * MainViewModel's chart and scope service. Setters only store values and skip equal ones. The
 * On...Changed methods do the work: they follow the naming that PropertyChanged.Fody uses to call
 * handlers after a property changes, and they clamp Range and Offset, update the chart, raise
 * visibility and colour events on the parent, and send the channel's function, width and axis to
 * the device. Picking an axis resolves CurrentAxis through Axises and rebuilds the function list
 * only when the axis falls in another group. It then selects the first function, which in turn
 * reconfigures the channel. Custom mode swaps the selected function for a generated one and
 * restores the saved one when it is left.
 */
using MotionStudio.Controls.Chart;
using MotionStudio.Resource;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MotionStudio.OscilloScope.Model
{
    public class AnalogChannelViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Owner that supplies the chart, the scope service, the group lookup and the running and
        /// read-only state; it is set once in the constructor, and every change handler
        /// dereferences it.
        /// </summary>
        readonly MainViewModel parent;

        /// <summary>
        /// The field: target puts the attribute on the compiler-generated delegate field, so
        /// subscribers are left out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public AnalogChannelViewModel(MainViewModel parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            this.parent = parent;
            ShowScaleText = StringResource.ShowScaleText;
            ScaleText = StringResource.ScaleText;
            OffsetText = StringResource.OffsetText;
            // A position in this list is a DeciamlTypeIndex value: 0 is decimal and 1 is
            // hexadecimal, matching IsShowHex and the IsHex mapping in
            // OnSelectedChannelFunctionChanged.
            DecimalTypes = new List<string>();
            DecimalTypes.Add("十进制");
            DecimalTypes.Add("十六进制");
        }

        ObservableCollection<AxisViewModel> axises;
        /// <summary>
        /// CurrentAxis and AxisText are derived from this collection together with
        /// SelectedAxisIndex, so both are announced again when the collection is replaced.
        /// </summary>
        [AlsoNotifyFor(nameof(CurrentAxis), nameof(AxisText))]
        public ObservableCollection<AxisViewModel> Axises
        {
            get { return axises; }
            set
            {
                if (Equals(axises, value))
                {
                    return;
                }

                this.axises = value;
            }
        }

        ObservableCollection<AnalogChannelFunction> channelFunctions;
        public ObservableCollection<AnalogChannelFunction> ChannelFunctions
        {
            get { return channelFunctions; }
            set
            {
                if (Equals(channelFunctions, value))
                {
                    return;
                }

                this.channelFunctions = value;
            }
        }

        bool isSelected = true;
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if (this.isSelected == value)
                {
                    return;
                }

                this.isSelected = value;
            }
        }

        bool is32Bit;
        public bool Is32Bit
        {
            get
            {
                return this.is32Bit;
            }
            set
            {
                if (this.is32Bit == value)
                {
                    return;
                }

                this.is32Bit = value;
            }
        }

        /// <summary>
        /// Channel number used as the chart's channel key; minus one, it is the zero-based channel
        /// on the scope service, so Index 1 maps to service channel 0.
        /// </summary>
        int index;
        public int Index
        {
            get
            {
                return this.index;
            }
            set
            {
                if (this.index == value)
                {
                    return;
                }

                this.index = value;
            }
        }

        int selectedAxisIndex;
        /// <summary>
        /// Besides re-announcing the derived axis properties, a change runs OnSelectedAxisChanged,
        /// which flags the sample condition and reloads the functions.
        /// </summary>
        [AlsoNotifyFor(nameof(CurrentAxis), nameof(AxisText))]
        [OnChangedMethod(nameof(OnSelectedAxisChanged))]
        public int SelectedAxisIndex
        {
            get
            {
                return this.selectedAxisIndex;
            }
            set
            {
                if (this.selectedAxisIndex == value)
                {
                    return;
                }

                this.selectedAxisIndex = value;
            }
        }

        bool canEdit = true;
        public bool CanEdit
        {
            get { return canEdit; }
            set
            {
                if (canEdit == value)
                {
                    return;
                }

                canEdit = value;
            }
        }

        // 0表示主站轴, 轴从1开始
        public int CurrentAxis
        {
            // Example: with three axes and SelectedAxisIndex 3, the index is past the end and -1
            // comes back, which AxisText shows as "null" and OnSelectedAxisChanged treats as no
            // axis.
            get
            {
                // 有效编号是从0开始
                if (SelectedAxisIndex < 0 || SelectedAxisIndex >= Axises.Count)
                {
                    return -1;
                }

                return Axises[SelectedAxisIndex].Axis;
            }
        }

        AnalogChannelFunction selectedChannelFunction;
        public AnalogChannelFunction SelectedChannelFunction
        {
            get
            {
                return this.selectedChannelFunction;
            }
            set
            {
                if (Equals(selectedChannelFunction, value))
                {
                    return;
                }

                this.selectedChannelFunction = value;
            }
        }

        ObservableCollection<double> avaliableRanges;
        public ObservableCollection<double> AvaliableRanges
        {
            get { return avaliableRanges; }
            set
            {
                if (Equals(avaliableRanges, value))
                {
                    return;
                }

                this.avaliableRanges = value;
            }
        }

        public event EventHandler<AxisViewModel> AxisChanged;

        /// <summary>
        /// Starts at 50; OnRangeChanged keeps it positive and no greater than int.MaxValue before
        /// it reaches the chart.
        /// </summary>
        double range = 50;
        // 量程
        public double Range
        {
            get
            {
                return this.range;
            }
            set
            {
                if (range == value)
                {
                    return;
                }

                range = value;
            }
        }

        void OnRangeChanged()
        {
            // 量程最大限制为整型最大值
            if (Range > int.MaxValue)
            {
                // Assigning Range here re-enters OnRangeChanged with the clamped value, and that
                // second pass sends it to the chart, so this pass returns without touching the
                // chart.
                Range = int.MaxValue;
                return;
            }

            // 量程最小限制为0
            if (Range <= 0)
            {
                // Zero or negative values become 1, not 0: Range -20 is replaced by 1 and the
                // re-entered handler calls SetAnalogRange with 1, while a value such as 0.5 passes
                // unchanged.
                Range = 1;
                return;
            }

            parent.Chart.SetAnalogRange(Index, Range);

            // 不在运行状态下，立刻刷新
            if (!parent.IsRunning)
            {
                parent.Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }

        double offset;
        public double Offset
        {
            get { return offset; }
            set
            {
                if (offset == value)
                {
                    return;
                }

                offset = value;
            }
        }

        void OnOffsetChanged()
        {
            // 限制在整型范围内
            if (Offset > int.MaxValue)
            {
                Offset = int.MaxValue;
                return;
            }

            // Offsets below int.MinValue are clamped the same way; -3e9 becomes -2147483648 and
            // the re-entered handler applies it.
            if (Offset < int.MinValue)
            {
                Offset = int.MinValue;
                return;
            }

            this.parent.Chart.SetAnalogOffset(Index, Offset);

            // 不在运行状态下，立刻刷新
            if (!parent.IsRunning)
            {
                parent.Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }

        void OnIsSelectedChanged()
        {
            // Shows or hides the trace, then tells parent listeners the channel's Index and new
            // visibility before any redraw.
            this.parent.Chart.SetAnalogVisiable(Index, IsSelected);

            var eventArgs = new ChannelVisibleChangedEventArgs(Index, false, IsSelected);
            parent.RaiseChannelVisibleChanged(eventArgs);

            // 不在运行状态下，立刻刷新
            if (!parent.IsRunning)
            {
                parent.Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }

        void OnSelectedChannelFunctionChanged()
        {
            if (SelectedChannelFunction == null)
            {
                return;
            }

            // Without a connection, or in read-only mode, the function is stored but neither the
            // chart scaling nor the device channel is touched.
            if (!this.parent.ScopeService.Client.IsConnected || parent.IsReadOnly)
            {
                return;
            }

            // Setting this runs OnDeciamlTypeIndexChanged only when the value differs, which also
            // updates the legend; the direct SetAnalogIsHex call below still applies when the
            // index was already equal.
            DeciamlTypeIndex = SelectedChannelFunction.IsHex ? 1 : 0; // 0十进制,1十六进制
            this.parent.Chart.SetAnalogIsHex(Index, SelectedChannelFunction.IsHex);
            this.parent.Chart.SetAnalogScale(Index, SelectedChannelFunction.Scale);

            parent.IsSampleConditionChanged = true;

            // The service takes zero-based numbers, so Index 2 on axis 1 becomes channel 1, axis
            // 0, and the master axis 0 becomes -1.
            parent.ScopeService.SetChannle(Index - 1, SelectedChannelFunction.Number, Is32Bit, CurrentAxis - 1);

            // 不在运行状态下，立刻刷新
            if (!parent.IsRunning)
            {
                parent.Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }

        /// <summary>
        /// Re-sends the same channel configuration with the new data width. It does nothing until a
        /// function is selected and the device is connected and writable, and unlike a function
        /// change it does not redraw the chart.
        /// </summary>
        void OnIs32BitChanged()
        {
            if (SelectedChannelFunction == null)
            {
                return;
            }

            if (!this.parent.ScopeService.Client.IsConnected || parent.IsReadOnly)
            {
                return;
            }

            parent.IsSampleConditionChanged = true;
            parent.ScopeService.SetChannle(Index - 1, SelectedChannelFunction.Number, Is32Bit, CurrentAxis - 1);
        }

        /// <summary>
        /// Group whose functions currently fill ChannelFunctions. It is -1 until the first
        /// successful refresh, so the first call with a valid group always builds the list.
        /// </summary>
        int groupIndex = -1;

        // 刷新通道功能
        public void RefreshChannelFunctions()
        {
            // 根据轴编号获取所在组索引
            int index = parent.GetGroupIndex(CurrentAxis);

            // An axis without a group leaves the current list and selection untouched.
            if (index == -1)
            {
                return;
            }

            // 组索引不同才需要重新创建功能
            if (index != groupIndex)
            {
                // Example: moving between two axes that GetGroupIndex puts in the same group skips
                // this block and keeps the selected function. Moving to another group replaces the
                // list and selects its first entry, which reconfigures the device through
                // OnSelectedChannelFunctionChanged.
                groupIndex = index;
                var functions = parent.GetGroupFunctions(CurrentAxis);
                ChannelFunctions = new ObservableCollection<AnalogChannelFunction>(functions);

                // 重新创建轴编号功能后，默认选择列表中第一个功能
                if (ChannelFunctions.Count > 0)
                {
                    SelectedChannelFunction = ChannelFunctions[0];
                }
            }

            // 每次选择轴都更新功能的轴编号
            foreach (var function in ChannelFunctions)
            {
                function.UpdateODIndex(CurrentAxis);
            }
        }

        void OnSelectedAxisChanged()
        {
            parent.IsSampleConditionChanged = true; // 轴发生改变，则肯定是条件发生改变了

            // 刷新功能前判断轴索引的合法性
            if (CurrentAxis < 0)
            {
                // An out-of-range index still leaves the flag set above, but it skips the refresh
                // and the AxisChanged event, whose argument indexes Axises with SelectedAxisIndex.
                return;
            }

            // 刷新功能
            RefreshChannelFunctions();

            // 反射本实例对象的轴编号到MainWindow
            AxisChanged?.Invoke(this, Axises[SelectedAxisIndex]);
        }

        /// <summary>
        /// Colour as text; MainViewModel.StringToBrush converts it separately for the parent event
        /// and for the chart.
        /// </summary>
        string color;
        public string Color
        {
            get { return this.color; }
            set
            {
                if (string.Equals(color, value, StringComparison.Ordinal))
                {
                    return;
                }

                color = value;
            }
        }

        void OnColorChanged()
        {
            // The parent is notified before the chart brush changes, and each call builds its own
            // brush from the string.
            var eventArgs = new ChannelColorChangedEventArgs(Index, MainViewModel.StringToBrush(Color), false);
            parent.RaiseChannelColorChanged(eventArgs);

            this.parent.Chart.SetAnalogBrush(Index, MainViewModel.StringToBrush(Color));

            // 不在运行状态下，立刻刷新
            if (!parent.IsRunning)
            {
                parent.Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }

        bool enableShowTick;
        [OnChangedMethod(nameof(OnShowTickChanged))]
        public bool EnableShowTick
        {
            get { return enableShowTick; }
            set
            {
                if (this.enableShowTick == value)
                {
                    return;
                }

                enableShowTick = value;
            }
        }

        void OnShowTickChanged()
        {
            // Only switching on makes this channel the parent's AnalogChannel; switching off
            // leaves the parent's reference as it is.
            if (EnableShowTick)
            {
                parent.AnalogChannel = this;
            }
        }

        bool isPredefineFunctionsVisiable = true;
        public bool IsPredefineFunctionsVisiable
        {
            get { return this.isPredefineFunctionsVisiable; }
            set
            {
                if (isPredefineFunctionsVisiable == value)
                {
                    return;
                }

                isPredefineFunctionsVisiable = value;
            }
        }

        /// <summary>
        /// Function that was selected when custom mode was entered; it is restored when custom mode
        /// is left.
        /// </summary>
        AnalogChannelFunction originSelectedFunction;

        bool isCustomChannel;

        /// <summary>
        /// 自定义通道
        /// </summary>
        public bool IsCustomChannel
        {
            get
            {
                return isCustomChannel;
            }
            set
            {
                if (isCustomChannel == value)
                {
                    return;
                }

                this.isCustomChannel = value;
            }
        }

        void OnIsCustomChannelChanged()
        {
            // Predefined function choices are hidden exactly while the channel is custom.
            IsPredefineFunctionsVisiable = !IsCustomChannel;

            if (IsCustomChannel)
            {
                // Entering custom mode saves the current function and selects a new standard
                // function with number 0, named from Index (Index 3 gives a name ending in 3). The
                // selection goes through OnSelectedChannelFunctionChanged like any other.
                originSelectedFunction = SelectedChannelFunction;
                var name = string.Format("模拟通道{0}", Index);
                SelectedChannelFunction = new AnalogChannelFunction(0, name, name, FunctionType.Standard, 0);
            }
            else
            {
                // Leaving custom mode puts back the saved function; if that is null,
                // OnSelectedChannelFunctionChanged returns at once.
                SelectedChannelFunction = originSelectedFunction;
            }
        }

        bool isCustomChannelEnable;
        public bool IsCustomChannelEnable
        {
            get { return this.isCustomChannelEnable; }
            set
            {
                if (isCustomChannelEnable == value)
                {
                    return;
                }

                this.isCustomChannelEnable = value;
            }
        }

        void OnIsCustomChannelEnableChanged()
        {
            if (!IsCustomChannelEnable)
            {
                // Disabling custom channels forces custom mode off, which restores the saved
                // function through OnIsCustomChannelChanged.
                IsCustomChannel = false;
            }
        }

        /// <summary>
        /// Index列绑定的显示内容
        /// </summary>
        string showScaleText;
        public string ShowScaleText
        {
            get { return showScaleText; }
            set
            {
                if (string.Equals(showScaleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                showScaleText = value;
            }
        }

        /// <summary>
        /// 范围列绑定的显示内容
        /// </summary>
        string scaleText;
        public string ScaleText
        {
            get { return scaleText; }
            set
            {
                if (string.Equals(scaleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                scaleText = value;
            }
        }

        /// <summary>
        /// 偏移列绑定的显示内容
        /// </summary>
        string offsetText;
        public string OffsetText
        {
            get { return offsetText; }
            set
            {
                if (string.Equals(offsetText, value, StringComparison.Ordinal))
                {
                    return;
                }

                offsetText = value;
            }
        }

        /// <summary>
        /// 轴列绑定的显示内容
        /// </summary>
        public string AxisText
        {
            get
            {
                if (CurrentAxis < 0)
                {
                    return "null";
                }

                // Example: CurrentAxis 2 yields the localized axis caption followed by " 2".
                return string.Format("{0} {1}", StringResource.AxisText, CurrentAxis);
            }
        }

        List<string> decimalTypes;
        public List<string> DecimalTypes
        {
            get { return this.decimalTypes; }
            set
            {
                if (Equals(decimalTypes, value))
                {
                    return;
                }

                this.decimalTypes = value;
            }
        }

        int deciamlTypeIndex;
        [AlsoNotifyFor(nameof(IsShowHex))]
        public int DeciamlTypeIndex
        {
            get { return this.deciamlTypeIndex; }
            set
            {
                if (this.deciamlTypeIndex == value)
                {
                    return;
                }

                this.deciamlTypeIndex = value;
            }
        }

        /// <summary>
        /// True for any index above 0, so only the first DecimalTypes entry means decimal.
        /// </summary>
        public bool IsShowHex
        {
            get { return this.DeciamlTypeIndex > 0; }
        }

        private void OnDeciamlTypeIndexChanged()
        {
            this.parent.Chart.SetAnalogIsHex(Index, DeciamlTypeIndex > 0); // 更新图表的绘图进制
            // The legend of the same channel switches base together with the plotted curve.
            this.parent.Chart.SetLegendHex(Index, true, DeciamlTypeIndex > 0);

            // 不在运行状态下，立刻刷新
            if (!parent.IsRunning)
            {
                parent.Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }
    }
}
