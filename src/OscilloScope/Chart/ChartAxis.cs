/*
 * Draws tick labels beside the plot. A Refresh overload fills a list of pixel-position and text
 * pairs and invalidates, and OnRender then writes each text at its position. The vertical overload
 * labels amplitudes and the horizontal one labels time. Both step through grid lines the same way
 * ChartCoordinate does, so with equal mapping values the labels line up with the grid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace MotionStudio.Controls.Chart
{
    /// <summary>
    /// 坐标轴刻度：纵轴显示幅值，横轴显示时间
    /// </summary>
    public class ChartAxis : FrameworkElement
    {
        /// <summary>
        /// Each pair holds a pixel offset along the axis and its label text.
        /// </summary>
        private readonly List<KeyValuePair<double, string>> labels = new List<KeyValuePair<double, string>>();
        private Brush brush = Brushes.Black;
        private bool isVertical;

        /// <summary>
        /// 刷新纵轴刻度
        /// </summary>
        public void Refresh(double valuePositionMax, double range, double divHeight, Brush brush, double offset, bool isHex)
        {
            isVertical = true;
            this.brush = brush ?? Brushes.Black;
            labels.Clear();
            // The first label sits at valuePositionMax modulo divHeight. For example,
            // valuePositionMax 50 and divHeight 23 start at y 4 and label it 2 × range − offset.
            // divHeight must be positive.
            for (double y = valuePositionMax - Math.Floor(valuePositionMax / divHeight) * divHeight; y <= ActualHeight; y += divHeight)
            {
                double value = (valuePositionMax - y) / divHeight * range - offset;
                // Hex labels are rounded to long and keep only the low 32 bits, so −1 shows as
                // 0xFFFFFFFF, the same unsigned view ChartCoordinate plots.
                string text = isHex ? string.Format("0x{0:X}", (uint)(long)Math.Round(value)) : value.ToString("G6");
                labels.Add(new KeyValuePair<double, string>(y, text));
            }
            InvalidateVisual();
        }

        /// <summary>
        /// 刷新横轴刻度
        /// </summary>
        public void Refresh(double pointPositionMin, double range, double divWidth, Brush brush)
        {
            isVertical = false;
            this.brush = brush ?? Brushes.Black;
            labels.Clear();
            // Starts at the first grid line at or right of the left edge. For example,
            // pointPositionMin 50 and divWidth 36 give x 22, labelled 2 × range.
            for (double x = Math.Ceiling(pointPositionMin / divWidth) * divWidth - pointPositionMin; x <= ActualWidth; x += divWidth)
            {
                double value = (pointPositionMin + x) / divWidth * range;
                labels.Add(new KeyValuePair<double, string>(x, value.ToString("0.###")));
            }
            InvalidateVisual();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(60, 20);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            foreach (var label in labels)
            {
                FormattedText text = new FormattedText(label.Value, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"), 10, brush, pixelsPerDip);
                // Vertical labels are right-aligned 2 pixels from the edge and centred on their
                // line; horizontal labels are centred on their x, 2 pixels from the top.
                Point origin = isVertical
                    ? new Point(ActualWidth - text.Width - 2, label.Key - text.Height / 2)
                    : new Point(label.Key - text.Width / 2, 2);
                drawingContext.DrawText(text, origin);
            }
        }
    }
}
