/*
 * Holds the sampling settings built from DriverInfo: every sample mode, eight sample intervals,
 * and whether continuous sampling may be turned on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MotionStudio.OscilloScope.Common;

namespace MotionStudio.OscilloScope.Model
{
    /// <summary>
    /// 采样设置
    /// </summary>
    public class SampleViewModel : INotifyPropertyChanged
    {
        private readonly bool supportContinueSample;

        public event PropertyChangedEventHandler PropertyChanged;

        public SampleViewModel(DriverInfo driverInfo)
        {
            supportContinueSample = driverInfo.SupportContinueSample;
            SampleModes = (SampleMode[])Enum.GetValues(typeof(SampleMode));
            SampleRatings = new List<double>();
            // 采样间隔为驱动器基本周期(us)的倍数
            for (int multiple = 1; multiple <= 128; multiple *= 2)
            {
                // Multiples 1, 2, 4 … 128 give eight entries; a base period of 1000 us gives 1, 2,
                // 4 … 128 ms.
                SampleRatings.Add(driverInfo.SingleSamplingRate * multiple / 1000);
            }
            // The shortest interval is the default.
            SelectedSampleRating = SampleRatings[0];
        }

        #region Propertys
        public IList<SampleMode> SampleModes { get; }
        public SampleMode SelectedSampleMode { get; set; }
        /// <summary>
        /// 可选的采样间隔，单位ms
        /// </summary>
        public IList<double> SampleRatings { get; }
        public double SelectedSampleRating { get; set; }
        /// <summary>
        /// 是否连续采样
        /// </summary>
        public bool Continuous { get; set; }
        public bool IsContinuousEnable
        {
            // True only when the driver supports continuous sampling and the selected mode is
            // SingleFrame.
            get { return supportContinueSample && SelectedSampleMode == SampleMode.SingleFrame; }
        }
        #endregion
    }
}
