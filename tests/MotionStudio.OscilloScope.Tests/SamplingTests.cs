/*
 * Runs OscilloScopeInternal against a VirtualDrive and checks both the registers it writes and the
 * data it hands to the host. Each test gets a new drive, a MainViewModel on that drive, and a
 * scope with no analog channels but two digital channels set to function 1. Setting a channel's
 * function writes it to the drive straight away. RecordingHost stores frames from AddPoints and
 * streamed points from AddPoint, and turns any warning into an exception. Tests that start
 * continuous or streaming runs cancel them and wait for the scope before asserting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using MotionStudio.OscilloScope.Common;
using MotionStudio.OscilloScope.Model;
using MotionStudio.OscilloScope.Stubs;
using Xunit;

namespace MotionStudio.OscilloScope.Tests
{
    /// <summary>
    /// 采样协议：OscilloScopeInternal与替身驱动器VirtualDrive
    /// </summary>
    public class SamplingTests
    {
        /// <summary>
        /// 记录采样结果的界面
        /// </summary>
        private class RecordingHost : IOscilloScopeHost
        {
            public readonly ManualResetEventSlim FrameReceived = new ManualResetEventSlim();
            /// <summary>
            /// Digital indices are stored negated so they cannot clash with analog channels of the
            /// same index; concurrent collections are used because points arrive from another
            /// thread while the test polls.
            /// </summary>
            public readonly ConcurrentDictionary<int, ConcurrentQueue<int>> Streamed = new ConcurrentDictionary<int, ConcurrentQueue<int>>();
            public Dictionary<int, List<int>> Digital;

            public void ShowWarning(string message)
            {
                throw new InvalidOperationException(message);
            }

            public void AddPoints(Dictionary<int, List<int>> analog, Dictionary<int, List<int>> digital)
            {
                Digital = digital;
                FrameReceived.Set();
            }

            public void AddPoint(int index, int value, bool isAnalog)
            {
                Streamed.GetOrAdd(isAnalog ? index : -index, key => new ConcurrentQueue<int>()).Enqueue(value);
            }

            public void StopSample()
            {
            }
        }

        private readonly VirtualDrive drive = new VirtualDrive();
        private readonly MainViewModel main;
        private readonly List<DigitalChannelViewModel> digitalChannels = new List<DigitalChannelViewModel>();
        private readonly OscilloScopeInternal scope;

        public SamplingTests()
        {
            main = new MainViewModel(drive);
            // 模拟通道的功能设置会刷新图表(WPF)，故只用数字通道采样
            scope = new OscilloScopeInternal(new DriverInfo { SupportAnalogChannelCount = 0 }, drive);
            for (int index = 1; index <= 2; index++)
            {
                var channel = new DigitalChannelViewModel(main)
                {
                    Index = index,
                    Axises = new ObservableCollection<AxisViewModel> { new AxisViewModel(1), new AxisViewModel(2) }
                };
                channel.SelectedChannelFunction = new DigitalChannelFunction(1, "Channel1", FunctionType.Digital);
                digitalChannels.Add(channel);
            }
        }

        /// <summary>
        /// Gives the lengths of runs of equal consecutive values, dropping the first and last run
        /// because the capture may cut them off; for example 0,0,1,1,1,0 gives runs 2,3,1 and
        /// returns [3].
        /// </summary>
        private static List<int> RunLengths(IList<int> bits)
        {
            var runs = new List<int> { 1 };
            for (int i = 1; i < bits.Count; i++)
            {
                if (bits[i] == bits[i - 1])
                {
                    runs[runs.Count - 1]++;
                }
                else
                {
                    runs.Add(1);
                }
            }
            // 首尾两段不完整
            return runs.Skip(1).Take(runs.Count - 2).ToList();
        }

        [Theory]
        [InlineData(0, 7, false, 1, 40448, 7)]
        [InlineData(5, 3, true, 2, 40470, 0x9003)]
        public void AnalogFunctionLandsInChannelRegister(int channelIndex, int function, bool is32Bit, int axis, int address, int expected)
        {
            // A scope that supports eight analog channels is needed here. The expected value packs
            // bit 15 for 32-bit, the zero-based axis in bits 12 to 14 and the function in the low
            // 12 bits: 0x8000 | 1<<12 | 3 = 0x9003 at 40470 for slot 5, and plain 7 at 40448 for
            // slot 0.
            var wideScope = new OscilloScopeInternal(new DriverInfo { SupportAnalogChannelCount = 8 }, drive);

            wideScope.SetChannle(channelIndex, (ushort)function, is32Bit, axis - 1);

            Assert.Equal(expected, drive.ReadAddressValue((ushort)address, 0));
        }

        [Fact]
        public void DigitalFunctionSetterWritesFunctionAndAxis()
        {
            // Channel index 2 maps to register 40543 + 2, and axis index 1 goes into bit 12 and
            // up, giving 5 | 1<<12 = 0x1005 at 40545.
            digitalChannels[1].SelectedAxisIndex = 1;
            digitalChannels[1].SelectedChannelFunction = new DigitalChannelFunction(5, "Channel5", FunctionType.Digital);

            Assert.Equal(5 | 1 << 12, drive.ReadAddressValue(40545, 0));
            Assert.True(main.IsSampleConditionChanged);
        }

        [Fact]
        public void DownloadSampleConfigWritesTriggerIntervalThresholdAndPosition()
        {
            var trigger = main.Trigger;
            trigger.SelectedTriggerSource0 = trigger.TriggerSources.Single(source => source.Value == 2);
            trigger.SelectedTriggerSource1 = trigger.ChannelSources.Single(source => source.Value == 512 + 2);
            trigger.SelectedTriggerMode = trigger.TriggerModes.Single(mode => mode.Value == 2);
            trigger.TriggerThreshold = 0x12345;
            trigger.Position = 300;
            main.Sample.SelectedSampleRating = 1;

            scope.DownloadSampleConfig(new List<AnalogChannelViewModel>(), digitalChannels, trigger, main.Sample);

            // 触发类型(模式2，触发源2)<<8 | 数字通道触发<<6 | 通道2
            Assert.Equal(0x1200 | 2 << 6 | 2, drive.ReadAddressValue(40453, 0));
            // Sample rating 1 writes 8 to the interval register, which the VirtualDrive reads as 8
            // × 0.125 ms = 1 ms.
            Assert.Equal(8, drive.ReadAddressValue(40475, 0));
            // The threshold 0x12345 is split over two registers: high word 1 at 40478 and low word
            // 0x2345 at 40479.
            Assert.Equal(1, drive.ReadAddressValue(40478, 0));
            Assert.Equal(0x2345, drive.ReadAddressValue(40479, 0));
            Assert.Equal(300, drive.ReadAddressValue(40560, 0));
        }

        [Fact]
        public void ContinuousIsOnlyForSingleFrame()
        {
            main.Sample.SelectedSampleMode = SampleMode.MultipleFrameWithLowPrecision;
            Assert.False(main.Sample.IsContinuousEnable);
            main.Sample.SelectedSampleMode = SampleMode.SingleFrame;
            Assert.True(main.Sample.IsContinuousEnable);
        }

        [Fact]
        public void SingleFrameHandsDigitalBitsToHost()
        {
            var host = new RecordingHost();
            double progress = 0;

            scope.Sample(host, new List<AnalogChannelViewModel>(), digitalChannels, main.Trigger, main.Sample,
                new SynchronousProgress(value => progress = value), CancellationToken.None);

            // Sample returns before the frame arrives, so the test waits up to 10 s for AddPoints
            // and then for the scope to finish.
            Assert.True(host.FrameReceived.Wait(10000));
            scope.Wait(5000);
            // 帧大小2048个寄存器，每点只有一个数字通道寄存器
            Assert.Equal(2048, host.Digital[1].Count);
            Assert.Equal(2048, host.Digital[2].Count);
            // 间隔0.125ms：通道1(位0)每5ms翻转，通道2(位1)每10ms翻转
            Assert.All(RunLengths(host.Digital[1]), run => Assert.InRange(run, 39, 41));
            Assert.All(RunLengths(host.Digital[2]), run => Assert.InRange(run, 79, 81));
            // Progress ends at 1.0 and the last command written is 7918, the VirtualDrive's stop
            // command, so a finished frame leaves the drive stopped.
            Assert.Equal(1.0, progress);
            Assert.Equal(7918, drive.ReadAddressValue(40474, 0));
        }

        [Fact]
        public void SampleIsRefusedWhileContinuousSingleFrameRuns()
        {
            var cancellation = new CancellationTokenSource();
            main.Sample.Continuous = true;
            scope.Sample(new RecordingHost(), new List<AnalogChannelViewModel>(), digitalChannels, main.Trigger, main.Sample,
                new SynchronousProgress(value => { }), cancellation.Token);

            // If the second start were accepted, this rating would write 8 to the interval
            // register.
            main.Sample.SelectedSampleRating = 1;
            scope.Sample(new RecordingHost(), new List<AnalogChannelViewModel>(), digitalChannels, main.Trigger, main.Sample,
                new SynchronousProgress(value => { }), cancellation.Token);
            // Cancelling ends the first, continuous run so the scope can finish before the
            // assertion.
            cancellation.Cancel();
            scope.Wait(5000);

            // 第二次采样未开始，间隔仍为第一次的0.125ms
            Assert.Equal(1, drive.ReadAddressValue(40475, 0));
        }

        [Fact]
        public void HighPrecisionStreamReachesAddPoint()
        {
            var host = new RecordingHost();
            var cancellation = new CancellationTokenSource();
            main.Sample.SelectedSampleMode = SampleMode.MultipleFrameWithHighPrecision;

            scope.Sample(host, new List<AnalogChannelViewModel>(), digitalChannels, main.Trigger, main.Sample,
                new SynchronousProgress(value => { }), cancellation.Token);

            // Channel 2 needs 240 streamed points, which is enough for several complete 40-sample
            // runs of channel 1 and at least one high bit of channel 2, whose runs are 80 long.
            Assert.True(SpinWait.SpinUntil(() => host.Streamed.TryGetValue(-2, out var points) && points.Count >= 240, 10000));
            cancellation.Cancel();
            scope.Wait(5000);
            var channel1 = host.Streamed[-1].ToList();
            var channel2 = host.Streamed[-2].ToList();
            // Both bits come from the same register of each point, so the two channels must get
            // the same number of values.
            Assert.Equal(channel1.Count, channel2.Count);
            Assert.All(RunLengths(channel1), run => Assert.InRange(run, 39, 41));
            Assert.Contains(1, channel2);
            Assert.Equal(7918, drive.ReadAddressValue(40474, 0));
        }

        [Fact]
        public void NothingIsWrittenWhenDriveIsNotConnected()
        {
            // With the drive reporting it is disconnected, Sample must write nothing, so the
            // interval, trigger and command registers all keep their initial zero.
            drive.IsConnected = false;

            scope.Sample(new RecordingHost(), new List<AnalogChannelViewModel>(), digitalChannels, main.Trigger, main.Sample,
                new SynchronousProgress(value => { }), CancellationToken.None);

            Assert.Equal(0, drive.ReadAddressValue(40475, 0));
            Assert.Equal(0, drive.ReadAddressValue(40453, 0));
            Assert.Equal(0, drive.ReadAddressValue(40474, 0));
        }

        private class SynchronousProgress : IProgress<double>
        {
            private readonly Action<double> report;

            public SynchronousProgress(Action<double> report)
            {
                this.report = report;
            }

            public void Report(double value)
            {
                report(value);
            }
        }
    }
}
