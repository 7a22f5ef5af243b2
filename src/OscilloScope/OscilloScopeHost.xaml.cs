/*
 * Hosts the oscilloscope UI and draws data that sampling hands back through the IOscilloScopeHost
 * callbacks. Whole frames arrive in AddPoints and replace each channel's points on the UI thread.
 * Streamed points arrive in AddPoint and go into one ChannelCache per kind, which a 50 ms
 * dispatcher timer drains into the chart. Start registers the current channel indices with both
 * caches before sampling begins. Cursor statistics are refreshed after each chart update once the
 * chart has loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using MotionStudio.Controls.Chart;
using MotionStudio.OscilloScope.Common;
using MotionStudio.OscilloScope.DataBase;
using MotionStudio.OscilloScope.Model;
using MotionStudio.Resource;

namespace MotionStudio.OscilloScope
{
    /// <summary>
    /// 示波器界面
    /// </summary>
    public partial class OscilloScopeHost : UserControl, IOscilloScopeHost
    {
        private readonly MainViewModel viewModel;
        private readonly ChannelCache analogCache = new ChannelCache();
        private readonly ChannelCache digitalCache = new ChannelCache();
        private readonly DispatcherTimer refreshTimer;
        private DbModel dbModel;

        public OscilloScopeHost(IOscilloScopeClient client)
        {
            InitializeComponent();
            viewModel = new MainViewModel(client);
            viewModel.Chart = chart;
            DataContext = viewModel;
            chart.SetPointAxisUnit("ms");
            chart.Loaded += OnChartLoaded;
            // 定时把连续采样的数据点从缓存移入图表
            refreshTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Background, OnRefreshTimerTick, Dispatcher);
            // 卸载时停止定时器，重新加载时再启动
            Loaded += (sender, e) => refreshTimer.Start();
            Unloaded += (sender, e) => refreshTimer.Stop();
        }

        #region Propertys
        /// <summary>
        /// 消息框的所有者窗口
        /// </summary>
        public IntPtr ParentWindow { get; set; }
        public string ConnectString { get; set; }
        public string MutilLangDbPostfix { get; set; }

        /// <summary>
        /// 离线查看的采样数据
        /// </summary>
        public DbModel DbModel
        {
            get { return dbModel; }
            set
            {
                // Setting an offline capture shows it through the view model and then refreshes
                // cursor statistics for the new data.
                dbModel = value;
                viewModel.ShowCapture(value);
                RefreshStatistics();
            }
        }
        #endregion

        public void InitializeLanguage()
        {
            Language = XmlLanguage.GetLanguage(new CultureInfo(StringResource.LangId).IetfLanguageTag);
        }

        private void OnChartLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes this setup run only on the first Loaded; the cursor view model
            // is created only here, so RefreshStatistics does nothing until the chart has loaded.
            chart.Loaded -= OnChartLoaded;
            chart.SetLegendVisiable(true);
            chart.SetZoomEnable(true);
            chart.SetPointTrace(true);
            viewModel.Cursor = new CursorStatisticsViewModel(chart);
        }

        private void OnStartClick(object sender, RoutedEventArgs e)
        {
            // Points from earlier runs stay in the chart unless the sample conditions changed
            // since then.
            if (viewModel.IsSampleConditionChanged)
            {
                chart.Clear();
            }
            chart.SetTimeInterval(viewModel.Sample.SelectedSampleRating);
            // SetChannels also drops values still queued from an earlier run, and values for
            // indices outside these sets are not kept.
            analogCache.SetChannels(viewModel.AnalogChannels.Select(channel => channel.Index));
            digitalCache.SetChannels(viewModel.DigitalChannels.Select(channel => channel.Index));
            // Progress<T> captures the UI context when it is created here, so progress reports
            // from sampling update the view model on the UI thread.
            viewModel.StartSample(this, new Progress<double>(value => viewModel.Progress = value));
        }

        private void OnStopClick(object sender, RoutedEventArgs e)
        {
            viewModel.StopSample();
        }

        private void OnRefreshTimerTick(object sender, EventArgs e)
        {
            // The non-short-circuit |= makes sure the digital cache is drained even when analog
            // points were already added in this tick.
            bool added = MoveCachedPoints(analogCache, viewModel.AnalogChannels.Select(channel => channel.Index), true);
            added |= MoveCachedPoints(digitalCache, viewModel.DigitalChannels.Select(channel => channel.Index), false);
            if (added)
            {
                chart.SetHistoryVisiable(0, true);
                chart.Refresh(ChartRefreshOperation.Scroll);
                RefreshStatistics();
            }
        }

        /// <summary>
        /// 图表数据改变后刷新游标统计
        /// </summary>
        private void RefreshStatistics()
        {
            if (viewModel.Cursor != null)
            {
                viewModel.UpdateStatistics();
            }
        }

        private bool MoveCachedPoints(ChannelCache cache, IEnumerable<int> indexArray, bool isAnalog)
        {
            bool added = false;
            foreach (int index in indexArray)
            {
                int value;
                // Remove returns values in the order they were added and returns false once the
                // channel's queue is empty, which ends the loop.
                while (cache.Remove(index, out value))
                {
                    chart.AddPoint(index, value, isAnalog);
                    added = true;
                }
            }
            return added;
        }

        #region IOscilloScopeHost
        public void ShowWarning(string message)
        {
            // Callbacks may come from a non-UI thread, so the message box is shown through the
            // dispatcher; BeginInvoke does not wait for it to close.
            Dispatcher.BeginInvoke(new Action(() =>
                Win32MessageBox.Show(ParentWindow, message, StringResource.Tips, MessageBoxButton.OK, MessageBoxImage.Warning, StringResource.LangId)));
        }

        /// <summary>
        /// 一帧数据替换图表中的上一帧
        /// </summary>
        public void AddPoints(Dictionary<int, List<int>> analog, Dictionary<int, List<int>> digital)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var item in analog)
                {
                    // Points from index 0 are removed first, so the new frame replaces the
                    // previous one instead of extending it.
                    chart.RemovePoints(item.Key, 0, true);
                    chart.AddPoints(item.Key, item.Value, true);
                }
                foreach (var item in digital)
                {
                    chart.RemovePoints(item.Key, 0, false);
                    chart.AddPoints(item.Key, item.Value, false);
                }
                chart.SetHistoryVisiable(0, true);
                chart.Refresh(ChartRefreshOperation.Refresh);
                RefreshStatistics();
                // A frame ends the run unless continuous sampling is both on and allowed for the
                // mode; the tests show it is allowed only in single-frame mode.
                if (!viewModel.Sample.Continuous || !viewModel.Sample.IsContinuousEnable)
                {
                    viewModel.StopSample();
                }
            }));
        }

        /// <summary>
        /// This only queues the value, possibly from a non-UI thread, and leaves drawing to the
        /// refresh timer.
        /// </summary>
        public void AddPoint(int index, int value, bool isAnalog)
        {
            (isAnalog ? analogCache : digitalCache).Add(index, value);
        }

        public void StopSample()
        {
            Dispatcher.BeginInvoke(new Action(viewModel.StopSample));
        }
        #endregion
    }
}
