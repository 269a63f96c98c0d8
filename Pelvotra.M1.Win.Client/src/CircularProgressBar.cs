/*
 * Draws a dashed circle and spins it once per second for as long as the control is visible, so it
 * can serve as a busy indicator.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>A busy indicator: an arc turning while the control is visible.</summary>
    public class CircularProgressBar : UserControl
    {
        public CircularProgressBar()
        {
            Width = 40;
            Height = 40;
            var arc = new Ellipse
            {
                Stroke = Brushes.SteelBlue,
                StrokeThickness = 4,
                StrokeDashArray = new DoubleCollection { 8, 4 },
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = new RotateTransform()
            };
            Content = arc;
            var spin = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1))) { RepeatBehavior = RepeatBehavior.Forever };
            // Passing null removes the animation, so the arc stops turning while the control is
            // hidden.
            IsVisibleChanged += (s, e) =>
                arc.RenderTransform.BeginAnimation(RotateTransform.AngleProperty, IsVisible ? spin : null);
        }
    }
}
