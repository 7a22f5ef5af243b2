/*
 * Wraps a one-based axis number for selection lists. Text joins the localized axis word and the
 * number with a space.
 */
using MotionStudio.Resource;

namespace MotionStudio.OscilloScope.Model
{
    /// <summary>
    /// 轴选项
    /// </summary>
    public class AxisViewModel
    {
        public AxisViewModel(int axis)
        {
            Axis = axis;
        }

        /// <summary>
        /// 轴号，从1开始
        /// </summary>
        public int Axis { get; }

        public string Text
        {
            get { return string.Format("{0} {1}", StringResource.AxisText, Axis); }
        }
    }
}
