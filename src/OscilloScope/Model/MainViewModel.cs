/*
 * Coordinates the oscilloscope screen. It builds analog and digital channel view models from one
 * shared DriverInfo and mirrors each of them onto the ChartControl. It starts and stops sampling
 * through OscilloScopeInternal, replays saved captures read-only, and computes cursor statistics.
 * Chart must be set before any channel is built, because channel creation and every legend update
 * call it directly, and Cursor must be set before statistics are computed. Visibility and colour
 * events raised through this class keep the cursor statistics rows in step with the channels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using MotionStudio.Controls.Chart;
using MotionStudio.OscilloScope.Common;
using MotionStudio.OscilloScope.DataBase;

namespace MotionStudio.OscilloScope.Model
{
    /// <summary>
    /// 示波器主界面ViewModel
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 采样线程持有的互斥量名称
        /// </summary>
        public const string MutexName = "MotionStudio.OscilloScope.Sample";
        /// <summary>
        /// 数字通道每格的量程
        /// </summary>
        private const double DigitalRange = 2;
        /// <summary>
        /// Per-division ranges offered to every analog channel, rising in a 1-2-5 pattern from 1 to
        /// 10000.
        /// </summary>
        private static readonly double[] AnalogRanges = { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000 };
        /// <summary>
        /// Default analog colours, picked by (index - 1) modulo 8, so channel 9 starts Red again
        /// like channel 1.
        /// </summary>
        private static readonly string[] AnalogColors = { "Red", "Blue", "Green", "DarkOrange", "Purple", "Brown", "DeepPink", "Teal" };
        /// <summary>
        /// Default digital colours, cycled every four channels: channel 5 gets DarkCyan like
        /// channel 1.
        /// </summary>
        private static readonly string[] DigitalColors = { "DarkCyan", "Olive", "Crimson", "SlateBlue" };

        /// <summary>
        /// One driver description shared by the scope service, the trigger and sample settings and
        /// channel creation, so channel counts, axes and functions agree everywhere.
        /// </summary>
        private readonly DriverInfo driverInfo = new DriverInfo();
        /// <summary>
        /// Replaced on every StartSample, so StopSample cancels whichever run was started last.
        /// </summary>
        private CancellationTokenSource cancellation;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<ChannelVisibleChangedEventArgs> ChannelVisibleChanged;
        public event EventHandler<ChannelColorChangedEventArgs> ChannelColorChanged;

        public MainViewModel(IOscilloScopeClient client)
        {
            ScopeService = new OscilloScopeInternal(driverInfo, client);
            Trigger = new TriggerViewModel(driverInfo);
            Sample = new SampleViewModel(driverInfo);
            AnalogChannels = new ObservableCollection<AnalogChannelViewModel>();
            DigitalChannels = new ObservableCollection<DigitalChannelViewModel>();
            // Visibility and colour events raised through this class feed the cursor statistics
            // rows; both handlers return at once while Cursor is still null.
            ChannelVisibleChanged += UpdateStatisticsRows;
            ChannelColorChanged += UpdateStatisticsBrush;
        }

        #region Propertys
        public OscilloScopeInternal ScopeService { get; }
        public TriggerViewModel Trigger { get; }
        public SampleViewModel Sample { get; }
        public ObservableCollection<AnalogChannelViewModel> AnalogChannels { get; }
        public ObservableCollection<DigitalChannelViewModel> DigitalChannels { get; }
        /// <summary>
        /// 图表，设置后创建通道
        /// </summary>
        public ChartControl Chart { get; set; }
        /// <summary>
        /// 游标统计，图表加载后创建
        /// </summary>
        public CursorStatisticsViewModel Cursor { get; set; }
        public bool IsRunning { get; set; }
        /// <summary>
        /// 是否为离线查看
        /// </summary>
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// 采样条件是否改变，开始采样时据此清除图表
        /// </summary>
        public bool IsSampleConditionChanged { get; set; }
        public double Progress { get; set; }
        /// <summary>
        /// Y轴刻度对应的模拟通道
        /// </summary>
        public AnalogChannelViewModel AnalogChannel { get; set; }
        #endregion

        /// <summary>
        /// Parses a colour name such as "Red" into a WPF Brush through BrushConverter; used for
        /// statistics rows and for replayed digital channels.
        /// </summary>
        public static Brush StringToBrush(string color)
        {
            return (Brush)new BrushConverter().ConvertFromString(color);
        }

        /// <summary>
        /// 根据轴号获取所在轴组的索引
        /// </summary>
        public int GetGroupIndex(int axis)
        {
            // Axis numbers are 1-based while group bounds are 0-based and inclusive: axis 3
            // becomes 2 and matches a group (0, 3). Returns -1 when no group holds the axis.
            return driverInfo.AxisGroups.FindIndex(group => axis - 1 >= group.Item1 && axis - 1 <= group.Item2);
        }

        /// <summary>
        /// 获取轴所在组的模拟通道功能
        /// </summary>
        public IEnumerable<AnalogChannelFunction> GetGroupFunctions(int axis)
        {
            int index = GetGroupIndex(axis);
            // Keeps the functions whose Groups list contains the axis's group index; an axis
            // outside every group looks for index -1.
            return driverInfo.AnalogChannelFuntions.Where(function => function.Groups.Contains(index));
        }

        public void RaiseChannelVisibleChanged(ChannelVisibleChangedEventArgs e)
        {
            ChannelVisibleChanged?.Invoke(this, e);
        }

        public void RaiseChannelColorChanged(ChannelColorChangedEventArgs e)
        {
            ChannelColorChanged?.Invoke(this, e);
        }

        #region 采样
        /// <summary>
        /// 开始采样
        /// </summary>
        public void StartSample(IOscilloScopeHost host, IProgress<double> progress)
        {
            // No run starts while one is active, while a saved capture is shown, or without a
            // connected client.
            if (IsRunning || IsReadOnly || !ScopeService.Client.IsConnected)
            {
                return;
            }
            IsSampleConditionChanged = false;
            Progress = 0;
            // A fresh token per run, so a token cancelled by an earlier StopSample cannot stop the
            // new run.
            cancellation = new CancellationTokenSource();
            IsRunning = true;
            ScopeService.Sample(host, AnalogChannels, DigitalChannels, Trigger, Sample, progress, cancellation.Token);
        }

        /// <summary>
        /// 停止采样
        /// </summary>
        public void StopSample()
        {
            // Works before any start, because cancellation may still be null; IsRunning is cleared
            // once Wait returns, with no check on how the run ended.
            cancellation?.Cancel();
            ScopeService.Wait(1000);
            IsRunning = false;
        }

        void OnIsRunningChanged()
        {
            RefreshCanEdit();
        }

        void OnIsReadOnlyChanged()
        {
            RefreshCanEdit();
        }

        /// <summary>
        /// A channel is editable only when no sampling runs and no capture is shown; both
        /// OnIsRunningChanged and OnIsReadOnlyChanged call this.
        /// </summary>
        void RefreshCanEdit()
        {
            foreach (var channel in AnalogChannels)
            {
                channel.CanEdit = !IsRunning && !IsReadOnly;
            }
            foreach (var channel in DigitalChannels)
            {
                channel.CanEdit = !IsRunning && !IsReadOnly;
            }
        }
        #endregion

        #region 通道
        /// <summary>
        /// Needs Chart already set, since every AddAnalogChannel and AddDigitalChannel registers
        /// with it. Channels are numbered from 1 up to the driver's supported counts, and only the
        /// first analog channel starts with its tick scale shown.
        /// </summary>
        void OnChartChanged()
        {
            for (int i = 1; i <= driverInfo.SupportAnalogChannelCount; i++)
            {
                AddAnalogChannel(i);
            }
            for (int i = 1; i <= driverInfo.SupportDigitalChannelCount; i++)
            {
                AddDigitalChannel(i);
            }
            if (AnalogChannels.Count > 0)
            {
                AnalogChannels[0].EnableShowTick = true;
            }
        }

        /// <summary>
        /// Gives each channel its own list of axes 1..AxisCount, so replacing one channel's axes,
        /// as ShowCapture does, leaves the other channels intact.
        /// </summary>
        ObservableCollection<AxisViewModel> CreateAxises()
        {
            return new ObservableCollection<AxisViewModel>(Enumerable.Range(1, driverInfo.AxisCount).Select(axis => new AxisViewModel(axis)));
        }

        AnalogChannelViewModel AddAnalogChannel(int index)
        {
            var channel = new AnalogChannelViewModel(this)
            {
                Index = index,
                Axises = CreateAxises(),
                AvaliableRanges = new ObservableCollection<double>(AnalogRanges)
            };
            // The chart channel is created before the view model joins the collection. It uses the
            // channel's initial range and offset and has no brush yet.
            Chart.AddAnalogChannel(index, channel.Range, channel.Offset, null, false);
            AnalogChannels.Add(channel);
            channel.Color = AnalogColors[(index - 1) % AnalogColors.Length];
            channel.RefreshChannelFunctions();
            // Legend text follows both axis changes and a newly selected function.
            channel.AxisChanged += UpdateAnalogLegend;
            channel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(AnalogChannelViewModel.SelectedChannelFunction))
                {
                    UpdateAnalogLegend(sender, null);
                }
            };
            // Draws the legend once now, because no event has fired for the new channel yet.
            UpdateAnalogLegend(channel, null);
            return channel;
        }

        /// <summary>
        /// Mirrors AddAnalogChannel for digital lines, with a fixed range of 2 and stacked offsets:
        /// channel 1 sits at 0 and channel 3 at 4. The first driver function is preselected, or
        /// null if the driver lists none, and the channel starts selected.
        /// </summary>
        DigitalChannelViewModel AddDigitalChannel(int index)
        {
            var channel = new DigitalChannelViewModel(this)
            {
                Index = index,
                Axises = CreateAxises(),
                ChannelFunctions = new ObservableCollection<DigitalChannelFunction>(driverInfo.DigitalChannelFuntions),
                Range = DigitalRange,
                // 数字通道依次向上排列
                Offset = (index - 1) * DigitalRange
            };
            Chart.AddDigitalChannel(index, channel.Range, channel.Offset, null);
            DigitalChannels.Add(channel);
            channel.Color = DigitalColors[(index - 1) % DigitalColors.Length];
            channel.SelectedChannelFunction = channel.ChannelFunctions.FirstOrDefault();
            channel.IsSelected = true;
            channel.AxisChanged += UpdateDigitalLegend;
            channel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(DigitalChannelViewModel.SelectedChannelFunction))
                {
                    UpdateDigitalLegend(sender, null);
                }
            };
            UpdateDigitalLegend(channel, null);
            return channel;
        }

        /// <summary>
        /// 图例随通道的轴更新
        /// </summary>
        void UpdateAnalogLegend(object sender, AxisViewModel axis)
        {
            // The cast requires the sender to be an analog channel view model. The axis argument
            // is not read; the channel's current AxisText is used instead, and the trailing
            // arguments mark the legend as analog and pass the hex display flag.
            var channel = (AnalogChannelViewModel)sender;
            Chart.AddLegend(channel.Index, channel.AxisText, channel.SelectedChannelFunction?.Name, channel.IsSelected, true, channel.IsShowHex);
        }

        void UpdateDigitalLegend(object sender, AxisViewModel axis)
        {
            var channel = (DigitalChannelViewModel)sender;
            // Same legend call, with the analog flag false and no hex flag.
            Chart.AddLegend(channel.Index, channel.AxisText, channel.SelectedChannelFunction?.Name, channel.IsSelected, false);
        }

        /// <summary>
        /// Makes AnalogChannel the chart's scale channel and turns off tick display on every other
        /// analog channel; AnalogChannel must not be null. The chart is redrawn here only when no
        /// sampling runs.
        /// </summary>
        void OnAnalogChannelChanged()
        {
            Chart.SetScaleChannel(AnalogChannel.Index);
            foreach (var channel in AnalogChannels)
            {
                if (channel != AnalogChannel)
                {
                    channel.EnableShowTick = false;
                }
            }
            if (!IsRunning)
            {
                Chart.Refresh(ChartRefreshOperation.Refresh);
            }
        }

        /// <summary>
        /// 只读显示保存的采样数据
        /// </summary>
        public void ShowCapture(DbModel model)
        {
            // Setting read-only first makes StartSample return at once while the capture is shown.
            IsReadOnly = true;
            Chart.Clear();
            Chart.SetHistoryVisiable(0, true);
            Chart.SetTimeInterval(model.Interval);
            // Every live channel is hidden first, so channels absent from the saved model stay
            // hidden.
            foreach (var channel in AnalogChannels)
            {
                channel.IsSelected = false;
            }
            foreach (var channel in DigitalChannels)
            {
                channel.IsSelected = false;
            }
            foreach (var item in model.Channels)
            {
                var axises = new ObservableCollection<AxisViewModel> { new AxisViewModel(item.Axis) };
                if (item.IsAnalog)
                {
                    // Reuses the live channel with the saved index, or creates one when the
                    // capture holds a channel index the screen lacks.
                    var channel = AnalogChannels.FirstOrDefault(c => c.Index == item.Index) ?? AddAnalogChannel(item.Index);
                    // A single synthetic function carries the saved name and scale, so the legend
                    // and the statistics show the recorded channel name.
                    var function = new AnalogChannelFunction(0, item.Name, "", FunctionType.Standard, item.Scale);
                    channel.Axises = axises;
                    channel.SelectedAxisIndex = 0;
                    channel.ChannelFunctions = new ObservableCollection<AnalogChannelFunction> { function };
                    channel.SelectedChannelFunction = function;
                    Chart.SetAnalogScale(item.Index, item.Scale);
                    Chart.SetAnalogIsHex(item.Index, item.IsHex);
                    // Decimal type index 1 means hex display and 0 means decimal.
                    channel.DeciamlTypeIndex = item.IsHex ? 1 : 0;
                    channel.Range = item.Range;
                    channel.Offset = item.Offset;
                    Chart.SetAnalogRange(item.Index, channel.Range);
                    Chart.SetAnalogOffset(item.Index, channel.Offset);
                    channel.Color = item.Color;
                    channel.IsSelected = true;
                    // Values go into the chart before the legend is rebuilt; the true flag marks
                    // them as analog data.
                    Chart.AddPoints(item.Index, item.Values, true);
                    UpdateAnalogLegend(channel, null);
                }
                else
                {
                    var channel = DigitalChannels.FirstOrDefault(c => c.Index == item.Index) ?? AddDigitalChannel(item.Index);
                    var function = new DigitalChannelFunction(0, item.Name, FunctionType.Digital);
                    channel.Axises = axises;
                    channel.SelectedAxisIndex = 0;
                    channel.ChannelFunctions = new ObservableCollection<DigitalChannelFunction> { function };
                    channel.SelectedChannelFunction = function;
                    channel.Range = item.Range;
                    channel.Offset = item.Offset;
                    channel.Color = item.Color;
                    // Unlike the analog branch, the digital chart channel is added again, with the
                    // saved range, offset and colour brush.
                    Chart.AddDigitalChannel(item.Index, channel.Range, channel.Offset, StringToBrush(channel.Color));
                    channel.IsSelected = true;
                    Chart.AddPoints(item.Index, item.Values, false);
                    UpdateDigitalLegend(channel, null);
                }
            }
            // Requires AnalogChannel to be set; the chart is refreshed once, after all saved
            // channels are loaded.
            Chart.SetScaleChannel(AnalogChannel.Index);
            Chart.Refresh(ChartRefreshOperation.Refresh);
        }
        #endregion

        #region 游标统计
        void OnCursorChanged()
        {
            // Velocity defaults to the first analog channel and error to the last one; -1 marks
            // that there is no analog channel. Chart and Cursor must both be set.
            Cursor.VelocityChannelIndex = AnalogChannels.Count > 0 ? AnalogChannels[0].Index : -1;
            Cursor.ErrorChannelIndex = AnalogChannels.Count > 0 ? AnalogChannels[AnalogChannels.Count - 1].Index : -1;
            foreach (var channel in AnalogChannels)
            {
                // Seeds a statistics row for every currently selected channel; each call also
                // recomputes the statistics.
                UpdateStatisticsRows(this, new ChannelVisibleChangedEventArgs(channel.Index, false, channel.IsSelected));
            }
            foreach (var channel in DigitalChannels)
            {
                UpdateStatisticsRows(this, new ChannelVisibleChangedEventArgs(channel.Index, true, channel.IsSelected));
            }
            // Moving a cursor on the chart recomputes all rows.
            Chart.CursorChanged += (sender, e) => UpdateStatistics();
            // 到位时间的设置改变时重新计算
            Cursor.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(CursorStatisticsViewModel.IsINPTimeCulEnable) || e.PropertyName == nameof(CursorStatisticsViewModel.VelocityChannelIndex)
                    || e.PropertyName == nameof(CursorStatisticsViewModel.ErrorChannelIndex) || e.PropertyName == nameof(CursorStatisticsViewModel.INPPosition))
                {
                    UpdateStatistics();
                }
            };
        }

        /// <summary>
        /// 统计行随通道的可见性增减
        /// </summary>
        void UpdateStatisticsRows(object sender, ChannelVisibleChangedEventArgs e)
        {
            // Rows exist only once Cursor is set. Earlier events are dropped, and OnCursorChanged
            // seeds the rows later.
            if (Cursor == null)
            {
                return;
            }
            if (e.IsDigital)
            {
                var row = Cursor.DigitalData.FirstOrDefault(item => item.Index == e.Index);
                var channel = DigitalChannels.FirstOrDefault(item => item.Index == e.Index);
                // Hiding a channel removes its row. Showing one adds a row only if none exists for
                // that index and the channel is known, so repeated events create no duplicates.
                if (!e.Visible && row != null)
                {
                    Cursor.DigitalData.Remove(row);
                }
                else if (e.Visible && row == null && channel != null)
                {
                    // The new row takes its brush from the channel's current colour name.
                    Cursor.DigitalData.Add(new DigitalStatisticsViewModel { Index = e.Index, Brush = StringToBrush(channel.Color) });
                }
            }
            else
            {
                var row = Cursor.AnalogData.FirstOrDefault(item => item.Index == e.Index);
                var channel = AnalogChannels.FirstOrDefault(item => item.Index == e.Index);
                if (!e.Visible && row != null)
                {
                    Cursor.AnalogData.Remove(row);
                }
                else if (e.Visible && row == null && channel != null)
                {
                    Cursor.AnalogData.Add(new AnalogStatisticsViewModel { Index = e.Index, Brush = StringToBrush(channel.Color) });
                }
            }
            // Statistics are recomputed after every visibility event, even when no row changed.
            UpdateStatistics();
        }

        void UpdateStatisticsBrush(object sender, ChannelColorChangedEventArgs e)
        {
            if (Cursor == null)
            {
                return;
            }
            if (e.IsDigital)
            {
                // Only rows with the changed channel's index take the new brush; a channel without
                // a row is ignored.
                foreach (var row in Cursor.DigitalData.Where(item => item.Index == e.Index))
                {
                    row.Brush = e.Brush;
                }
            }
            else
            {
                foreach (var row in Cursor.AnalogData.Where(item => item.Index == e.Index))
                {
                    row.Brush = e.Brush;
                }
            }
        }

        /// <summary>
        /// 根据游标位置及图表数据计算统计值
        /// </summary>
        public void UpdateStatistics()
        {
            // IsUIChanged is false only while the cursor properties are refreshed from the chart.
            Cursor.IsUIChanged = false;
            Cursor.UpdateCursorProperty();
            Cursor.IsUIChanged = true;

            double t1 = Chart.GetT1Value(), t2 = Chart.GetT2Value();
            double interval = Chart.GetTimeInterval();
            // Cursor times become sample indices by dividing by the sample interval and
            // truncating, in either cursor order: t1 = 2.5, t2 = 1.0 and interval 0.5 give start 2
            // and end 5.
            int start = (int)(Math.Min(t1, t2) / interval), end = (int)(Math.Max(t1, t2) / interval);
            foreach (var row in Cursor.AnalogData)
            {
                // First throws if a row's channel is missing; rows are added only for channels
                // that exist.
                var channel = AnalogChannels.First(item => item.Index == row.Index);
                double factor = Chart.GetAnalogChannel(row.Index).Factor;
                // Takes samples start..end inclusive (four samples in the example above) and
                // converts the raw values with the channel factor.
                var values = Chart.GetAnalogData(row.Index, 0).Skip(start).Take(end - start + 1).Select(value => value * factor).ToList();
                row.Axis = channel.CurrentAxis;
                row.Name = channel.SelectedChannelFunction?.Name;
                row.Unit = channel.SelectedChannelFunction?.Unit;
                row.T1 = t1;
                row.T2 = t2;
                row.TDiff = t2 - t1;
                row.V1 = Chart.GetV1Value(row.Index) * factor;
                row.V2 = Chart.GetV2Value(row.Index) * factor;
                row.VDifference = row.V2 - row.V1;
                // An empty window yields zero for Max, Min, Mean and ValidValue. ValidValue is the
                // root mean square: values 3 and 4 give sqrt((9 + 16) / 2) ≈ 3.54.
                row.Max = values.Count > 0 ? values.Max() : 0;
                row.Min = values.Count > 0 ? values.Min() : 0;
                row.Mean = values.Count > 0 ? values.Average() : 0;
                row.ValidValue = values.Count > 0 ? Math.Sqrt(values.Average(value => value * value)) : 0;
            }
            foreach (var row in Cursor.DigitalData)
            {
                var channel = DigitalChannels.First(item => item.Index == row.Index);
                List<int> data = Chart.GetDigitalData(row.Index, 0);
                row.Axis = channel.CurrentAxis;
                row.Name = channel.SelectedChannelFunction?.Name;
                // Digital rows show the raw level at each cursor's sample index, or 0 when the
                // index lies past the end of the data.
                row.T1 = (int)(t1 / interval) < data.Count ? data[(int)(t1 / interval)] : 0;
                row.T2 = (int)(t2 / interval) < data.Count ? data[(int)(t2 / interval)] : 0;
            }

            Cursor.DependentInterval = Math.Abs(t2 - t1);
            // Frequency is 1000 divided by the cursor distance, so a distance of 4 gives 250; a
            // zero distance gives 0 rather than a division by zero.
            Cursor.DependentFrequence = Cursor.DependentInterval > 0 ? 1000 / Cursor.DependentInterval : 0;
            // CalculateINPTime runs only when enabled, and it receives the chart's current
            // interval as SampleCycle first.
            if (Cursor.IsINPTimeCulEnable)
            {
                Cursor.SampleCycle = interval;
                Cursor.CalculateINPTime();
            }
        }
        #endregion
    }
}
