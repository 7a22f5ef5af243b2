/*
 * Paints the plot area: a white background, grid lines every divWidth by divHeight pixels, then
 * each visible channel segment as a polyline. The owner first sets the horizontal and vertical
 * mapping with SetPointProperty and SetValueProperty. It then calls Refresh with the channels and
 * the per-segment visibility map, which stores them and schedules OnRender. Only samples inside
 * the horizontal window are turned into geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MotionStudio.Controls.Chart
{
    /// <summary>
    /// 绘图区：背景、网格及各通道波形（Control：图表需要其双击事件）
    /// </summary>
    public class ChartCoordinate : Control
    {
        private static readonly Pen GridPen = CreatePen(Brushes.LightGray, 0.5);
        /// <summary>
        /// 绘图区左边缘对应的横坐标位置
        /// </summary>
        private double pointPositionMin = 0;
        /// <summary>
        /// Samples per grid division: GetPoint moves divWidth pixels every pointRange samples.
        /// </summary>
        private double pointRange = 10;
        private double divWidth = 36;
        /// <summary>
        /// 绘图区上边缘对应的纵坐标位置
        /// </summary>
        private double valuePositionMax = 0;
        private double divHeight = 23;
        private IEnumerable<ChartChannel> channels = Enumerable.Empty<ChartChannel>();
        /// <summary>
        /// Maps a history index to shown or hidden; a segment whose index is absent is not drawn.
        /// </summary>
        private IDictionary<int, bool> historyVisiable = new Dictionary<int, bool>();
        private int highlightChannel = -1;

        public ChartCoordinate()
        {
            // Clipping keeps line parts that fall outside the area from painting over neighbouring
            // controls.
            ClipToBounds = true;
        }

        /// <summary>
        /// These setters only store values; Refresh must follow for the new mapping to be drawn.
        /// </summary>
        public void SetPointProperty(double pointPositionMin, double pointRange, double divWidth)
        {
            this.pointPositionMin = pointPositionMin;
            this.pointRange = pointRange;
            this.divWidth = divWidth;
        }

        public void SetValueProperty(double valuePositionMax, double divHeight)
        {
            this.valuePositionMax = valuePositionMax;
            this.divHeight = divHeight;
        }

        /// <summary>
        /// 重新绘制通道的可见历史数据
        /// </summary>
        public void Refresh(IEnumerable<ChartChannel> channels, IDictionary<int, bool> historyVisiable)
        {
            this.channels = channels;
            this.historyVisiable = historyVisiable;
            InvalidateVisual();
        }

        /// <summary>
        /// 设置加粗显示的通道
        /// </summary>
        public void SetHighlightChannel(int index)
        {
            // Takes effect on the next redraw; nothing is invalidated here.
            highlightChannel = index;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double width = ActualWidth, height = ActualHeight;
            drawingContext.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
            for (double x = Math.Ceiling(pointPositionMin / divWidth) * divWidth - pointPositionMin; x <= width; x += divWidth)
            {
                drawingContext.DrawLine(GridPen, new Point(x, 0), new Point(x, height));
            }
            for (double y = valuePositionMax - Math.Floor(valuePositionMax / divHeight) * divHeight; y <= height; y += divHeight)
            {
                drawingContext.DrawLine(GridPen, new Point(0, y), new Point(width, y));
            }

            // Converts the pixel window to a sample index span. For example, pointPositionMin 72,
            // divWidth 36, pointRange 10 and width 360 give samples 20 to 120.
            int first = Math.Max(0, (int)Math.Floor(pointPositionMin / divWidth * pointRange));
            int last = (int)Math.Ceiling((pointPositionMin + width) / divWidth * pointRange);
            foreach (var channel in channels)
            {
                if (!channel.Visiable || channel.Brush == null)
                {
                    continue;
                }
                // The highlighted channel is drawn 2 pixels wide, all others 1.
                Pen pen = CreatePen(channel.Brush, channel.Index == highlightChannel ? 2 : 1);
                for (int i = 0; i < channel.HistoryCount; ++i)
                {
                    bool visiable;
                    List<int> data = channel.GetHistory(i);
                    // end is clamped to the segment's last point. A segment needs at least two
                    // points in view, which also keeps data[first] in range.
                    int end = Math.Min(last, data.Count - 1);
                    if (!historyVisiable.TryGetValue(i, out visiable) || !visiable || end <= first)
                    {
                        continue;
                    }
                    StreamGeometry geometry = new StreamGeometry();
                    using (StreamGeometryContext context = geometry.Open())
                    {
                        context.BeginFigure(GetPoint(channel, first, data[first]), false, false);
                        for (int j = first + 1; j <= end; ++j)
                        {
                            context.LineTo(GetPoint(channel, j, data[j]), true, false);
                        }
                    }
                    // Frozen geometry cannot change and needs no change tracking while rendered.
                    geometry.Freeze();
                    drawingContext.DrawGeometry(null, pen, geometry);
                }
            }
        }

        private Point GetPoint(ChartChannel channel, int pointIndex, int value)
        {
            // Hex channels are plotted as unsigned, so 0xFFFFFFFF sits high rather than at −1. For
            // example, valuePositionMax 100, divHeight 23, Range 50 and Offset 0 put value 50 at y
            // 77.
            double v = channel.IsHex ? (uint)value : value;
            return new Point(pointIndex / pointRange * divWidth - pointPositionMin,
                valuePositionMax - (v + channel.Offset) / channel.Range * divHeight);
        }

        private static Pen CreatePen(Brush brush, double thickness)
        {
            Pen pen = new Pen(brush, thickness);
            pen.Freeze();
            return pen;
        }
    }
}
