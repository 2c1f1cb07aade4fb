/*
 * A 16-pixel thumb whose vertical drag scales a target element through a layout transform.
 * Dragging up zooms in, and the zoom stays between 0.1 and 4.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace TeldaVan.QueryDesign
{
    /// <summary>
    /// Small handle: dragging it up zooms the target in, dragging down zooms out.
    /// </summary>
    public class ZoomBox : ContentControl
    {
        /// <summary>
        /// The zoom factor carries over from one drag to the next and keeps changing even while no
        /// target is set.
        /// </summary>
        double _zoom = 1;

        public FrameworkElement TaregtCanvas { get; set; }

        public ZoomBox()
        {
            var thumb = new Thumb { Width = 16, Height = 16, Cursor = Cursors.SizeNS, ToolTip = "Zoom" };
            thumb.DragDelta += (s, e) => DragDelta(e.HorizontalChange, e.VerticalChange);
            Content = thumb;
        }

        public void DragDelta(double horizontal, double vertical)
        {
            // Each pixel multiplies by 1.01 to the power of minus the change, e.g. dragging 10
            // pixels up from 1 gives 1.01^10 ≈ 1.105.
            _zoom = Math.Max(0.1, Math.Min(4, _zoom * Math.Pow(1.01, -vertical)));
            if (TaregtCanvas != null)
                TaregtCanvas.LayoutTransform = new ScaleTransform(_zoom, _zoom);
        }
    }
}
