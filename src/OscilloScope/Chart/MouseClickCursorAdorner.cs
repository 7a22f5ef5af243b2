/*
 * Overlays up to four cursor lines on the adorned element, each in its own brush: T1 and T2 are
 * vertical at x positions, and V1 and V2 are horizontal at y positions. A line is drawn only when
 * its group flag, TVisiable or VVisiable, and its own flag are both set. Every setter stores the
 * value and invalidates, so moving a cursor redraws at once.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace MotionStudio.Controls.Chart
{
    /// <summary>
    /// 游标：时间游标T1、T2（竖线）与幅值游标V1、V2（横线）
    /// </summary>
    public class MouseClickCursorAdorner : Adorner
    {
        /// <summary>
        /// Pixel coordinates within the adorned element.
        /// </summary>
        private double t1, t2, v1, v2;
        private bool t1Visiable, t2Visiable, v1Visiable, v2Visiable, tVisiable, vVisiable;
        private Brush t1Brush = Brushes.Red, t2Brush = Brushes.Blue, v1Brush = Brushes.Green, v2Brush = Brushes.DarkOrange;

        public MouseClickCursorAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // Hit testing is off so mouse input passes through to the chart underneath.
            IsHitTestVisible = false;
        }

        #region Propertys
        public double T1 { get { return t1; } set { Set(ref t1, value); } }
        public double T2 { get { return t2; } set { Set(ref t2, value); } }
        public double V1 { get { return v1; } set { Set(ref v1, value); } }
        public double V2 { get { return v2; } set { Set(ref v2, value); } }
        public bool T1Visiable { get { return t1Visiable; } set { Set(ref t1Visiable, value); } }
        public bool T2Visiable { get { return t2Visiable; } set { Set(ref t2Visiable, value); } }
        public bool V1Visiable { get { return v1Visiable; } set { Set(ref v1Visiable, value); } }
        public bool V2Visiable { get { return v2Visiable; } set { Set(ref v2Visiable, value); } }
        /// <summary>
        /// 时间游标是否显示
        /// </summary>
        public bool TVisiable { get { return tVisiable; } set { Set(ref tVisiable, value); } }
        /// <summary>
        /// 幅值游标是否显示
        /// </summary>
        public bool VVisiable { get { return vVisiable; } set { Set(ref vVisiable, value); } }
        public Brush T1Brush { get { return t1Brush; } set { Set(ref t1Brush, value); } }
        public Brush T2Brush { get { return t2Brush; } set { Set(ref t2Brush, value); } }
        public Brush V1Brush { get { return v1Brush; } set { Set(ref v1Brush, value); } }
        public Brush V2Brush { get { return v2Brush; } set { Set(ref v2Brush, value); } }
        #endregion

        /// <summary>
        /// There is no equality check, so assigning the same value still triggers a redraw.
        /// </summary>
        private void Set<T>(ref T field, T value)
        {
            field = value;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Lines span the adorned element's rendered size, not the adorner's own.
            Size size = AdornedElement.RenderSize;
            if (TVisiable)
            {
                DrawLine(drawingContext, T1Visiable, T1Brush, new Point(T1, 0), new Point(T1, size.Height));
                DrawLine(drawingContext, T2Visiable, T2Brush, new Point(T2, 0), new Point(T2, size.Height));
            }
            if (VVisiable)
            {
                DrawLine(drawingContext, V1Visiable, V1Brush, new Point(0, V1), new Point(size.Width, V1));
                DrawLine(drawingContext, V2Visiable, V2Brush, new Point(0, V2), new Point(size.Width, V2));
            }
        }

        private static void DrawLine(DrawingContext drawingContext, bool visiable, Brush brush, Point start, Point end)
        {
            if (visiable)
            {
                // A 1-pixel pen is built at draw time, so a changed brush shows on the next
                // render.
                drawingContext.DrawLine(new Pen(brush, 1), start, end);
            }
        }
    }
}
