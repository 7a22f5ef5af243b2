/*
 * Kinds of chart redraw: clear, scroll, refresh, zoom in or out, and moves along either axis.
 */
namespace MotionStudio.Controls.Chart
{
    /// <summary>
    /// 图表刷新类型
    /// </summary>
    public enum ChartRefreshOperation
    {
        Clear,
        Scroll,
        Refresh,
        ZoomIn,
        ZoomOut,
        LocationXChanged,
        LocationYChanged
    }
}
