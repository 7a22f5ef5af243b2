namespace MotionStudio.OscilloScope.Common
{
    /// <summary>
    /// 采样模式
    /// </summary>
    public enum SampleMode
    {
        /// <summary>
        /// 单帧
        /// </summary>
        SingleFrame,
        /// <summary>
        /// 多帧（低精度）
        /// </summary>
        MultipleFrameWithLowPrecision,
        /// <summary>
        /// 多帧（高精度）
        /// </summary>
        MultipleFrameWithHighPrecision
    }
}
