/*
 * Extends the GMap.NET map control to draw a red one-pixel cross over the rendered map, marking
 * the centre of the view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GMap.NET;
using GMap.NET.WindowsPresentation;

namespace Pelvotra.M1.Win.Client
{
    public class Map : GMapControl
    {
        private Pen cross = new Pen(Brushes.Red, 1);
        public long ElapsedMilliseconds = 0;
        // GMap.NET's GMapControl.CanDragMap, which the compile-time stand-in in stubs/GMap.NET lacks.
        public bool CanDragMap { get; set; } = true;
        protected override void OnRender(DrawingContext drawingContext)
        {
            // The base map renders first, so the cross drawn next lies on top; each arm spans 20
            // px, e.g. x 190 to 210 at y 150 on a 400×300 control.
            base.OnRender(drawingContext);
            drawingContext.DrawLine(cross, new Point(ActualWidth / 2 - 10, ActualHeight / 2), new Point(ActualWidth / 2 + 10, ActualHeight / 2));
            drawingContext.DrawLine(cross, new Point(ActualWidth / 2, ActualHeight / 2 - 10), new Point(ActualWidth / 2, ActualHeight / 2 + 10));
        }
    }
}
