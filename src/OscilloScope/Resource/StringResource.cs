/*
 * Holds fixed Chinese interface texts: messages, tips, and chart labels for scale, range, offset,
 * axis and time. LangId gives their language code.
 */
namespace MotionStudio.Resource
{
    /// <summary>
    /// 界面文字
    /// </summary>
    public static class StringResource
    {
        /// <summary>
        /// 文字的语言（简体中文）
        /// </summary>
        public const int LangId = 2052;

        public const string OpenFileFail = "打开文件失败";
        public const string Tips = "提示";
        public const string ShowScaleText = "显示刻度";
        public const string ScaleText = "量程";
        public const string OffsetText = "偏移";
        public const string AxisText = "轴";
        public const string TimeText = "时间";
    }
}
