/*
 * Follows the mouse with a dashed gray crosshair across the adorned element and a list of data
 * entries placed beside the pointer. The list is a hosted ItemsControl whose template and items
 * come from the owner. Setting CurrentPosition re-arranges the list and redraws the crosshair.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MotionStudio.Controls.Chart
{
    /// <summary>
    /// 鼠标跟踪器：鼠标处的十字线及旁边的数据信息列表
    /// </summary>
    public class MouseTraceCursorAdorner : Adorner
    {
        /// <summary>
        /// One frozen pen is shared by all instances.
        /// </summary>
        private static readonly Pen TracePen = CreateTracePen();
        private readonly ItemsControl legendList = new ItemsControl();
        private readonly VisualCollection visuals;
        private Point currentPosition;

        public MouseTraceCursorAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
            // Alpha 0xD0 keeps the list mostly opaque over the waveform.
            legendList.Background = new SolidColorBrush(Color.FromArgb(0xD0, 0xFF, 0xFF, 0xFF));
            // Registering the list in a VisualCollection, together with the two overrides below,
            // makes it a visual child that WPF measures, arranges and renders.
            visuals = new VisualCollection(this) { legendList };
        }

        /// <summary>
        /// 鼠标位置
        /// </summary>
        public Point CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                currentPosition = value;
                InvalidateArrange();
                InvalidateVisual();
            }
        }

        public void SetDataTemplate(DataTemplate template)
        {
            legendList.ItemTemplate = template;
        }

        public void SetItemsSource(IEnumerable items)
        {
            legendList.ItemsSource = items;
        }

        public void SetItemVisialble(bool visiable)
        {
            legendList.Visibility = visiable ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The list is measured without limits so it takes its natural size, while the adorner
            // itself covers the adorned element.
            legendList.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = legendList.DesiredSize;
            // The list is placed 10 pixels below and right of the pointer, flipped left when it
            // would pass the right edge, and kept inside vertically. For example, pointer
            // (500,300), list 120×80 and area 560×400 give x 370 and y 310.
            double x = currentPosition.X + 10;
            double y = Math.Max(0, Math.Min(currentPosition.Y + 10, finalSize.Height - size.Height));
            if (x + size.Width > finalSize.Width)
            {
                x = currentPosition.X - 10 - size.Width;
            }
            legendList.Arrange(new Rect(new Point(x, y), size));
            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = AdornedElement.RenderSize;
            drawingContext.DrawLine(TracePen, new Point(currentPosition.X, 0), new Point(currentPosition.X, size.Height));
            drawingContext.DrawLine(TracePen, new Point(0, currentPosition.Y), new Point(size.Width, currentPosition.Y));
        }

        private static Pen CreateTracePen()
        {
            Pen pen = new Pen(Brushes.Gray, 1) { DashStyle = DashStyles.Dash };
            pen.Freeze();
            return pen;
        }
    }
}
