/*
 * Builds the trigger settings from DriverInfo: the driver's trigger sources and modes, plus a
 * generated list of channels for channel triggering. Each selection defaults to the first entry of
 * its list. Analog channels are listed before digital ones, so with two analog channels, digital
 * channel 3 is the fifth entry and has value 515.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MotionStudio.Model.Scope;

namespace MotionStudio.OscilloScope.Model
{
    /// <summary>
    /// 触发设置
    /// </summary>
    public class TriggerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 从此值起的触发源等待通道触发，小于此值立即触发
        /// </summary>
        public static readonly TriggerSource ChannelTriggerSource = new TriggerSource(2, "通道触发");

        public event PropertyChangedEventHandler PropertyChanged;

        public TriggerViewModel(DriverInfo driverInfo)
        {
            TriggerSources = driverInfo.TriggerSources;
            // FirstOrDefault leaves the selection null when the driver lists no trigger sources;
            // the same holds for the channel and mode selections.
            SelectedTriggerSource0 = TriggerSources.FirstOrDefault();
            ChannelSources = new List<TriggerSource>();
            for (int i = 1; i <= driverInfo.SupportAnalogChannelCount; i++)
            {
                ChannelSources.Add(new TriggerSource(i, string.Format("模拟通道{0}", i)));
            }
            for (int i = 1; i <= driverInfo.SupportDigitalChannelCount; i++)
            {
                // Digital values start at 513, so they stay apart from analog numbers as long as
                // there are fewer than 513 analog channels.
                ChannelSources.Add(new TriggerSource(512 + i, string.Format("数字通道{0}", i)));
            }
            SelectedTriggerSource1 = ChannelSources.FirstOrDefault();
            TriggerModes = driverInfo.TriggerModes;
            SelectedTriggerMode = TriggerModes.FirstOrDefault();
        }

        #region Propertys
        /// <summary>
        /// 触发源
        /// </summary>
        public IList<TriggerSource> TriggerSources { get; }
        public TriggerSource SelectedTriggerSource0 { get; set; }
        /// <summary>
        /// 触发通道：模拟通道n为n，数字通道n为512+n
        /// </summary>
        public IList<TriggerSource> ChannelSources { get; }
        public TriggerSource SelectedTriggerSource1 { get; set; }
        public IList<TriggerMode> TriggerModes { get; }
        public TriggerMode SelectedTriggerMode { get; set; }
        /// <summary>
        /// 触发阈值
        /// </summary>
        public int TriggerThreshold { get; set; }
        /// <summary>
        /// 触发位置
        /// </summary>
        public ushort Position { get; set; }
        #endregion
    }
}
