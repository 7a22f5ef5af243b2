/*
 * Keeps a chart's T1/T2 and V1/V2 cursors in step with bindable properties, and computes an
 * in-position time from two analog channels between the T cursors. The constructor reads the
 * current cursor brushes, ranges and positions from the ChartControl, then turns on IsUIChanged.
 * After that, changing a position property moves the matching chart cursor, while brush,
 * visibility and lock properties are written to the chart on every real change. CalculateINPTime()
 * converts the chart's T1 and T2 values into sample indices and calls the indexed overload. That
 * overload slices the velocity and error channels, passes them to Interop, and stores the scaled
 * result together with a message.
 */
using System;
using System.Windows.Media;
using MotionStudio.Resource;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using MotionStudio.Controls.Chart;

namespace MotionStudio.OscilloScope.Model
{
    public class CursorStatisticsViewModel : ModelBase
    {
        /// <summary>
        /// Rejects a null chart. Since Chart is get-only and assigned only here, it is never null
        /// afterwards.
        /// </summary>
        public CursorStatisticsViewModel(ChartControl chart)
        {
            if (chart == null)
            {
                throw new ArgumentNullException(nameof(chart));
            }

            Chart = chart;
            // This runs while IsUIChanged still holds its default false, so positions read from
            // the chart are stored without being sent back. The brush setters have no such gate,
            // so each non-null brush read here is passed straight back to the chart's brush
            // setter.
            UpdateCursorProperty();

            // Both backing fields already default to false, so these assignments return early in
            // their setters and do not call the chart's visibility methods.
            IsVerticalEnable = false;
            IsHorizontalEnable = false;

            // From here on, position changes are forwarded to the chart. Setting this flag back to
            // false lets a caller update positions without moving the chart cursors.
            IsUIChanged = true;

            AnalogData = new ObservableCollection<AnalogStatisticsViewModel>();
            DigitalData = new ObservableCollection<DigitalStatisticsViewModel>();
        }

        #region Propertys

        /// <summary>
        /// Backing field of INPPosition, starting at 20. It is passed unchanged to
        /// Interop.CalculateINPTime as the in-position range.
        /// </summary>
        uint _inpPosition = 20;
        double _t1Position;
        /// <summary>
        /// T1位置
        /// </summary>
        public double T1Position
        {
            get => _t1Position;
            set
            {
                // Returning before SetProperty on an equal value means OnT1PositionChanged runs
                // only on a real change. The comparison is exact double equality, so any
                // difference, however small, counts. The other setters in this region follow the
                // same pattern.
                if (_t1Position == value)
                {
                    return;
                }
                // Only a successful SetProperty reaches the handler, and the handler moves the
                // chart cursor only while IsUIChanged is true.
                if (SetProperty(ref _t1Position, value))
                {
                    OnT1PositionChanged();
                }
            }
        }
        double _t2Position;
        /// <summary>
        /// T2位置
        /// </summary>
        public double T2Position
        {
            get => _t2Position;
            set
            {
                if (_t2Position == value)
                {
                    return;
                }
                if (SetProperty(ref _t2Position, value))
                {
                    OnT2PositionChanged();
                }
            }
        }
        /// <summary>
        /// The four range values are only stored and notified. Nothing in this class clamps the
        /// cursor positions to them.
        /// </summary>
        double _tMaximum;
        /// <summary>
        /// T最大值
        /// </summary>
        public double TMaximum
        {
            get => _tMaximum;
            set
            {
                if (_tMaximum == value)
                {
                    return;
                }
                SetProperty(ref _tMaximum, value);
            }
        }
        double _tMinimum;
        /// <summary>
        /// T最小值
        /// </summary>
        public double TMinimum
        {
            get => _tMinimum;
            set
            {
                if (_tMinimum == value)
                {
                    return;
                }
                SetProperty(ref _tMinimum, value);
            }
        }
        double _v1Position;
        /// <summary>
        /// V1位置
        /// </summary>
        public double V1Position
        {
            get => _v1Position;
            set
            {
                if (_v1Position == value)
                {
                    return;
                }
                if (SetProperty(ref _v1Position, value))
                {
                    OnV1PositionChanged();
                }
            }
        }
        double _v2Position;
        /// <summary>
        /// V2位置
        /// </summary>
        public double V2Position
        {
            get => _v2Position;
            set
            {
                if (_v2Position == value)
                {
                    return;
                }
                if (SetProperty(ref _v2Position, value))
                {
                    OnV2PositionChanged();
                }
            }
        }
        double _vMaximum;
        /// <summary>
        /// V最大值
        /// </summary>
        public double VMaximum
        {
            get => _vMaximum;
            set
            {
                if (_vMaximum == value)
                {
                    return;
                }
                SetProperty(ref _vMaximum, value);
            }
        }
        double _vMinimum;
        /// <summary>
        /// V最小值
        /// </summary>
        public double VMinimum
        {
            get => _vMinimum;
            set
            {
                if (_vMinimum == value)
                {
                    return;
                }
                SetProperty(ref _vMinimum, value);
            }
        }
        Brush _t1Brush;
        /// <summary>
        /// T1颜色
        /// </summary>
        public Brush T1Brush
        {
            get => _t1Brush;
            set
            {
                // Unlike the positions, brush changes reach the chart regardless of IsUIChanged.
                if (Equals(_t1Brush, value))
                {
                    return;
                }
                if (SetProperty(ref _t1Brush, value))
                {
                    OnT1BrushChanged();
                }
            }
        }
        Brush _t2Brush;
        /// <summary>
        /// T2颜色
        /// </summary>
        public Brush T2Brush
        {
            get => _t2Brush;
            set
            {
                if (Equals(_t2Brush, value))
                {
                    return;
                }
                if (SetProperty(ref _t2Brush, value))
                {
                    OnT2BrushChanged();
                }
            }
        }
        Brush _v1Brush;
        /// <summary>
        /// V1颜色
        /// </summary>
        public Brush V1Brush
        {
            get => _v1Brush;
            set
            {
                if (Equals(_v1Brush, value))
                {
                    return;
                }
                if (SetProperty(ref _v1Brush, value))
                {
                    OnV1BrushChanged();
                }
            }
        }
        Brush _v2Brush;
        /// <summary>
        /// V2颜色
        /// </summary>
        public Brush V2Brush
        {
            get => _v2Brush;
            set
            {
                if (Equals(_v2Brush, value))
                {
                    return;
                }
                if (SetProperty(ref _v2Brush, value))
                {
                    OnV2BrushChanged();
                }
            }
        }
        /// <summary>
        /// Drives Chart.SetValueCursorVisiable, while IsHorizontalEnable drives
        /// Chart.SetTimeCursorVisiable.
        /// </summary>
        bool _isVerticalEnable;
        /// <summary>
        /// 是否显示垂线
        /// </summary>
        public bool IsVerticalEnable
        {
            get => _isVerticalEnable;
            set
            {
                if (_isVerticalEnable == value)
                {
                    return;
                }
                if (SetProperty(ref _isVerticalEnable, value))
                {
                    OnIsVerticalEnableChanged();
                }
            }
        }
        bool _isHorizontalEnable;
        /// <summary>
        /// 是否显示横线
        /// </summary>
        public bool IsHorizontalEnable
        {
            get => _isHorizontalEnable;
            set
            {
                if (_isHorizontalEnable == value)
                {
                    return;
                }
                if (SetProperty(ref _isHorizontalEnable, value))
                {
                    OnIsHorizontalEnableChanged();
                }
            }
        }
        /// <summary>
        /// DependentInterval and DependentFrequence are stored and notified only; no other member
        /// of this class reads them.
        /// </summary>
        double _dependentInterval;
        /// <summary>
        /// 依赖系数间隔
        /// </summary>
        public double DependentInterval
        {
            get => _dependentInterval;
            set
            {
                if (_dependentInterval == value)
                {
                    return;
                }
                SetProperty(ref _dependentInterval, value);
            }
        }
        double _dependentFrequence;
        /// <summary>
        /// 依赖系数频率
        /// </summary>
        public double DependentFrequence
        {
            get => _dependentFrequence;
            set
            {
                if (_dependentFrequence == value)
                {
                    return;
                }
                SetProperty(ref _dependentFrequence, value);
            }
        }

        /// <summary>
        /// Channel index passed to Chart.GetAnalogData for the velocity samples. The parameterless
        /// CalculateINPTime does nothing while this or ErrorChannelIndex is negative.
        /// </summary>
        int _velocityChannelIndex;
        public int VelocityChannelIndex
        {
            get => _velocityChannelIndex;
            set
            {
                if (_velocityChannelIndex == value)
                {
                    return;
                }
                SetProperty(ref _velocityChannelIndex, value);
            }
        }
        /// <summary>
        /// Channel whose samples are converted to absolute values before the INP calculation.
        /// </summary>
        int _errorChannelIndex;
        public int ErrorChannelIndex
        {
            get => _errorChannelIndex;
            set
            {
                if (_errorChannelIndex == value)
                {
                    return;
                }
                SetProperty(ref _errorChannelIndex, value);
            }
        }

        /// <summary>
        /// Only stored and notified in this class; neither CalculateINPTime overload checks it, so
        /// callers decide whether to calculate.
        /// </summary>
        bool _isINPTimeCulEnable;
        /// <summary>
        /// 决定是否根据时间游标采样的数据计算INP时间
        /// </summary>
        public bool IsINPTimeCulEnable
        {
            get => _isINPTimeCulEnable;
            set
            {
                if (_isINPTimeCulEnable == value)
                {
                    return;
                }
                SetProperty(ref _isINPTimeCulEnable, value);
            }
        }

        /// <summary>
        /// 到位范围
        /// </summary>
        public uint INPPosition
        {
            get => _inpPosition; set
            {
                if (_inpPosition == value)
                {
                    return;
                }
                SetProperty(ref _inpPosition, value);
            }
        }

        double _sampleCycle;
        /// <summary>
        /// 采样周期
        /// </summary>
        public double SampleCycle
        {
            get => _sampleCycle; set
            {
                if (_sampleCycle == value)
                {
                    return;
                }
                SetProperty(ref _sampleCycle, value);
            }
        }

        /// <summary>
        /// A negative value means the calculation found no in-position point; see CalculateINPTime.
        /// </summary>
        double _inpTime;
        /// <summary>
        /// INP时间 到位时间
        /// </summary>
        public double INPTime
        {
            get => _inpTime; set
            {
                if (_inpTime == value)
                {
                    return;
                }
                SetProperty(ref _inpTime, value);
            }
        }

        /// <summary>
        /// Null until the first completed calculation. It then holds an empty string after a
        /// non-negative result, or a fixed warning text after a negative one.
        /// </summary>
        string _inpMessage;
        /// <summary>
        /// 错误信息
        /// </summary>
        public string INPMessage
        {
            get => _inpMessage; set
            {
                if (_inpMessage == value)
                {
                    return;
                }
                SetProperty(ref _inpMessage, value);
            }
        }

        /// <summary>
        /// The setter assigns the field and raises the notification directly rather than through
        /// SetProperty. Assigning the same instance does nothing.
        /// </summary>
        ObservableCollection<AnalogStatisticsViewModel> _analogData;
        /// <summary>
        /// 统计数据
        /// </summary>
        public ObservableCollection<AnalogStatisticsViewModel> AnalogData
        {
            get => _analogData;
            set
            {
                if (Equals(AnalogData, value))
                {
                    return;
                }
                _analogData = value;
                OnPropertyChanged(nameof(AnalogData));
            }
        }

        ObservableCollection<DigitalStatisticsViewModel> _digitalData;
        /// <summary>
        /// 统计数据
        /// </summary>
        public ObservableCollection<DigitalStatisticsViewModel> DigitalData
        {
            get => _digitalData;
            set
            {
                if (Equals(DigitalData, value))
                {
                    return;
                }
                _digitalData = value;
                OnPropertyChanged(nameof(DigitalData));
            }
        }

        /// <summary>
        /// 图表
        /// </summary>
        public ChartControl Chart { get; }

        bool _pin;
        /// <summary>
        /// PIN选项
        /// </summary>
        public bool Pin
        {
            get => _pin;
            set
            {
                if (_pin == value)
                {
                    return;
                }
                SetProperty(ref _pin, value);
            }
        }

        /// <summary>
        /// Every real change locks or unlocks the chart's T cursors through Chart.LockT. IsVLock
        /// does the same for the V cursors through Chart.LockV.
        /// </summary>
        bool _isTLock;
        public bool IsTLock
        {
            get { return _isTLock; }
            set
            {
                if (_isTLock == value)
                {
                    return;
                }
                if (SetProperty(ref _isTLock, value))
                {
                    OnIsTLockChanged();
                }
            }
        }

        bool _isVLock;
        public bool IsVLock
        {
            get { return _isVLock; }
            set
            {
                if (_isVLock == value)
                {
                    return;
                }
                if (SetProperty(ref _isVLock, value))
                {
                    OnIsVLockChanged();
                }
            }
        }

        /// <summary>
        /// Gates only the four position handlers; brushes, visibility and locks ignore it.
        /// </summary>
        bool _isUIChanged;
        public bool IsUIChanged
        {
            get => _isUIChanged; set
            {
                if (_isUIChanged == value)
                {
                    return;
                }
                _isUIChanged = value;
                OnPropertyChanged(nameof(IsUIChanged));
            }
        }
        #endregion

        #region Event
        void OnT1PositionChanged()
        {
            if (IsUIChanged)
            {
                Chart?.SetT1(T1Position, true);
            }
        }
        void OnT2PositionChanged()
        {
            if (IsUIChanged)
            {
                Chart?.SetT2(T2Position, true);
            }
        }
        void OnV1PositionChanged()
        {
            if (IsUIChanged)
            {
                Chart?.SetV1(V1Position, true);
            }
        }
        void OnV2PositionChanged()
        {
            if (IsUIChanged)
            {
                Chart?.SetV2(V2Position, true);
            }
        }

        void OnT1BrushChanged()
        {
            Chart?.SetT1Brush(T1Brush);
        }
        void OnT2BrushChanged()
        {
            Chart?.SetT2Brush(T2Brush);
        }
        void OnV1BrushChanged()
        {
            Chart?.SetV1Brush(V1Brush);
        }
        void OnV2BrushChanged()
        {
            Chart?.SetV2Brush(V2Brush);
        }
        void OnIsVerticalEnableChanged()
        {
            Chart?.SetValueCursorVisiable(IsVerticalEnable);
        }
        void OnIsHorizontalEnableChanged()
        {
            Chart?.SetTimeCursorVisiable(IsHorizontalEnable);
        }

        void OnIsTLockChanged()
        {
            Chart?.LockT(IsTLock);
        }

        void OnIsVLockChanged()
        {
            Chart?.LockV(IsVLock);
        }
        #endregion
        /// <summary>
        /// t1 and t2 are sample indices and may come in either order, because the slice always
        /// starts at the smaller one. Example: t1 = 150 and t2 = 100 give start 100 and count 50,
        /// so samples 100 to 149 of each channel are used. Equal indices give count 0, and empty
        /// arrays are passed on.
        /// </summary>
        public void CalculateINPTime(int t1, int t2)
        {
            // Negative indices end the call without touching INPTime or INPMessage, so both keep
            // their previous values.
            if (t1 < 0 || t2 < 0)
            {
                return;
            }
            // Fetches the full sample lists for both channels. The second argument is 0 in both
            // calls.
            List<int> velocityValues = Chart.GetAnalogData(VelocityChannelIndex, 0);
            List<int> errorValues = Chart.GetAnalogData(ErrorChannelIndex, 0);

            if (velocityValues == null || errorValues == null)
            {
                return;
            }
            // Both indices must lie within the shorter list. An index equal to the count is
            // allowed, because the slice ends before the larger index, so start + count never
            // exceeds minCount. Example: lists of 1000 and 800 samples give minCount 800, so t2 =
            // 800 passes and t2 = 801 returns.
            int minCount = Math.Min(velocityValues.Count, errorValues.Count);
            if (t1 > minCount || t2 > minCount)
            {
                return;
            }
            int start = Math.Min(t1, t2);
            int count = Math.Abs(t2 - t1);

            var velocities = new int[count];
            var errors = new int[count];

            velocityValues.CopyTo(start, velocities, 0, count);
            errorValues.CopyTo(start, errors, 0, count);
            // Only the error samples are made absolute; velocities keep their sign.
            for (int i = 0; i < errors.Length; i++)
            {
                errors[i] = Math.Abs(errors[i]);
            }

            // The Interop result is multiplied by SampleCycle before it is stored. The in-position
            // range goes in as INPPosition, and the slice length goes in narrowed to ushort.
            INPTime = Interop.CalculateINPTime(velocities, errors, INPPosition, (ushort)count) * SampleCycle;
            // The sign test runs on the scaled value. With SampleCycle at zero the product cannot
            // be negative, so the warning is never set.
            if (INPTime < 0)
            {
                INPMessage = "没有检测到\"到位信号\"，请重新调整游标位置或到位范围";
            }
            else
            {
                INPMessage = "";
            }
        }
        /// <summary>
        /// Turns the chart's T1 and T2 values into sample indices by dividing by the chart's time
        /// interval and truncating toward zero. Example: T1 = 1.26 with interval 0.25 gives 5.04,
        /// so index 5. Nothing happens unless both channel indices are zero or more.
        /// </summary>
        public void CalculateINPTime()
        {
            if (VelocityChannelIndex >= 0 && ErrorChannelIndex >= 0)
            {
                double t1 = Chart.GetT1Value() / Chart.GetTimeInterval();
                double t2 = Chart.GetT2Value() / Chart.GetTimeInterval();
                CalculateINPTime((int)t1, (int)t2);
            }
        }
        /// <summary>
        /// 更新游标属性
        /// </summary>
        public void UpdateCursorProperty()
        {
            // Brushes are read first, and each one that differs from the stored value is written
            // straight back to the chart through the brush handlers.
            T1Brush = Chart.GetT1Brush();
            T2Brush = Chart.GetT2Brush();
            V1Brush = Chart.GetV1Brush();
            V2Brush = Chart.GetV2Brush();

            // Once IsUIChanged is true, each position that differs from the stored value is also
            // sent back to the chart through SetT1 to SetV2. During construction it is not.
            TMaximum = Chart.GetTMax();
            TMinimum = Chart.GetTMin();
            VMaximum = Chart.GetVMax();
            VMinimum = Chart.GetVMin();
            T1Position = Chart.GetT1();
            T2Position = Chart.GetT2();
            V1Position = Chart.GetV1();
            V2Position = Chart.GetV2();

        }
    }
}
