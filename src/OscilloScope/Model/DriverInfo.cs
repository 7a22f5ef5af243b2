/*
 * Describes a drive's identity and scope capabilities: channel counts, channel functions, trigger
 * sources and modes, trigger threshold range, sampling modes and axis groups. The parameterless
 * constructor fills in a virtual device with two analog and two digital channel functions, two
 * trigger sources, two trigger modes and one axis group. All members are public settable
 * properties. The list properties are created by their initializers before the constructor body
 * adds entries to them.
 */
using System;
using System.Collections.Generic;
using MotionStudio.Model.Scope;

namespace MotionStudio.OscilloScope.Model
{
    public class DriverInfo
    {
        public DriverInfo()
        {
            SerialPort = "Virtual Port";
            DriverName = "Virtual Device";
            DriverCode = 1;
            DriverSeries = 0;
            BusType = 0;
            MainVersion = "V2.3.2";
            AxisCount = 1;
            FirmwareVersion = 1;
            CoprocessorVersion = 1;
            CpldFpgaVersion = 1;
            HardwareVersion = 1;

            SupportAnalogChannelCount = 2;
            // Overrides the property initializer's 4. Initializers run before the constructor
            // body, so a default-constructed object reports 2.
            SupportDigitalChannelCount = 2;
            Support32Bit = true;
            // The same list instance is passed to both analog function entries.
            var groups = new List<int> { 0 };
            AnalogChannelFuntions.Add(new AnalogChannelFunction(1, "Channel1", "CLASS", FunctionType.Standard, 0, 0, 0, 0, groups));
            AnalogChannelFuntions.Add(new AnalogChannelFunction(2, "Channel2", "CLASS", FunctionType.Standard, 0, 0, 0, 0, groups));

            DigitalChannelFuntions.Add(new DigitalChannelFunction(1, "Channel1", FunctionType.Digital));
            DigitalChannelFuntions.Add(new DigitalChannelFunction(2, "Channel2", FunctionType.Digital));

            TriggerSources.Add(new TriggerSource(1, "Trigger1"));
            TriggerSources.Add(new TriggerSource(2, "Trigger2"));

            TriggerModes.Add(new TriggerMode(1, "Mode1"));
            TriggerModes.Add(new TriggerMode(2, "Mode2"));

            // Sets the threshold limits to 0 and 100. TriggerThreshold itself is not set here and
            // stays 0, equal to the minimum.
            MinimumTriggerThreshold = 0;
            MaximumTriggerThreshold = 100;
            SupportContinueSample = true;
            // According to the property comments these rates are in kHz: 125 for single-segment
            // and 2 for multi-segment sampling.
            SingleSamplingRate = 125;
            MutilSamplingRate = 2;

            SupportChannelTrigger = true;
            SupportPositionTrigger = true;

            AxisGroups.Add(new Tuple<int, int>(0, 0));

            // Local time at construction.
            Time = DateTime.Now;
        }

        #region Propertys
        public string SerialPort { get; set; }
        public string DriverName { get; set; }
        public int DriverCode { get; set; }
        public int DriverSeries { get; set; }
        public int BusType { get; set; }
        public string MainVersion { get; set; }
        public int AxisCount { get; set; }
        /// <summary>
        /// 固件版本
        /// </summary>
        public int FirmwareVersion { get; set; }
        /// <summary>
        /// 协处理器版本
        /// </summary>
        public short CoprocessorVersion { get; set; }
        /// <summary>
        /// CPLD版本
        /// </summary>
        public short CpldFpgaVersion { get; set; }
        /// <summary>
        /// 硬件版本
        /// </summary>
        public short HardwareVersion { get; set; }
        /// <summary>
        /// 模拟通道数
        /// </summary>
        public int SupportAnalogChannelCount { get; set; }
        /// <summary>
        /// 数字通道数
        /// </summary>
        public int SupportDigitalChannelCount { get; set; } = 4;
        /// <summary>
        /// 是否支持32位数据
        /// </summary>
        public bool Support32Bit { get; set; }

        /// <summary>
        /// 数字通道触发阈值
        /// </summary>
        public double TriggerThreshold { get; set; }
        /// <summary>
        /// 最小触发阈值
        /// </summary>
        public double MinimumTriggerThreshold { get; set; }
        /// <summary>
        /// 最大触发阈值
        /// </summary>
        public double MaximumTriggerThreshold { get; set; }

        #region 采样模式
        /// <summary>
        /// 是否支持连续采样
        /// </summary>
        public bool SupportContinueSample { get; set; }
        /// <summary>
        /// 单段模式采样频率单位KHz
        /// </summary>
        public double SingleSamplingRate { get; set; }
        /// <summary>
        /// 多段模式采样频率单位KHz
        /// </summary>
        public double MutilSamplingRate { get; set; }
        #endregion 采样模式
        /// <summary>
        /// 是否支持通道触发
        /// </summary>
        public bool SupportChannelTrigger { get; set; }
        /// <summary>
        /// 是否支持位置触发
        /// </summary>
        public bool SupportPositionTrigger { get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays false.
        /// </summary>
        public bool IsIndependentMcu { get; set; }
        public DateTime Time { get; set; }
        #endregion
        /// <summary>
        /// Created by their initializers so the constructor can add entries. Callers can replace
        /// any of them through the public setters.
        /// </summary>
        public IList<AnalogChannelFunction> AnalogChannelFuntions { get; set; } = new List<AnalogChannelFunction>();
        public IList<DigitalChannelFunction> DigitalChannelFuntions { get; set; } = new List<DigitalChannelFunction>();
        public IList<TriggerSource> TriggerSources { get; set; } = new List<TriggerSource>();
        public IList<TriggerMode> TriggerModes { get; set; } = new List<TriggerMode>();

        /// <summary>
        /// 轴组
        /// </summary>
        public List<Tuple<int, int>> AxisGroups { get; set; } = new List<Tuple<int, int>>();

        /// <summary>
        /// 轴索引偏移（根据是否是CA402产品）
        /// </summary>
        public List<int> ODIndexOffset402 { get; set; } = new List<int>();
    }
}
