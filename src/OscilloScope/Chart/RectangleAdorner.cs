/*
 * Shows the zoom selection as a translucent blue rectangle with a DodgerBlue border over the
 * adorned element. Assigning Rect redraws it, and hit testing is off.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace MotionStudio.Controls.Chart
{
    /// <summary>
    /// 缩放区域
    /// </summary>
    public class RectangleAdorner : Adorner
    {
        /// <summary>
        /// Alpha 0x30 leaves the waveform visible through the fill.
        /// </summary>
        private static readonly Brush FillBrush = new SolidColorBrush(Color.FromArgb(0x30, 0x1E, 0x90, 0xFF));
        private Rect rect;

        public RectangleAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        public Rect Rect
        {
            get { return rect; }
            set
            {
                rect = value;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The default Rect has zero size, so an unset selection shows nothing.
            if (!rect.IsEmpty && rect.Width > 0 && rect.Height > 0)
            {
                drawingContext.DrawRectangle(FillBrush, new Pen(Brushes.DodgerBlue, 1), rect);
            }
        }
    }
}
