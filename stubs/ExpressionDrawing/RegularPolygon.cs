// Stand-in for Microsoft.Expression.Drawing's RegularPolygon (XAML namespace
// http://schemas.microsoft.com/expression/2010/drawing): a shape with PointCount corners.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Media")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Controls")]

namespace Microsoft.Expression.Shapes
{
    public class RegularPolygon : Shape
    {
        public static readonly DependencyProperty PointCountProperty = DependencyProperty.Register("PointCount", typeof(double), typeof(RegularPolygon),
            new FrameworkPropertyMetadata(6.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty InnerRadiusProperty = DependencyProperty.Register("InnerRadius", typeof(double), typeof(RegularPolygon),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double PointCount { get => (double)GetValue(PointCountProperty); set => SetValue(PointCountProperty, value); }
        public double InnerRadius { get => (double)GetValue(InnerRadiusProperty); set => SetValue(InnerRadiusProperty, value); }

        protected override Geometry DefiningGeometry
        {
            get
            {
                int n = Math.Max(3, (int)PointCount);
                double rx = Math.Max(0, ActualWidth) / 2, ry = Math.Max(0, ActualHeight) / 2;
                var g = new StreamGeometry();
                using (var c = g.Open())
                {
                    for (int i = 0; i < 2 * n; i++)
                    {
                        double r = i % 2 == 0 ? 1 : InnerRadius, a = Math.PI * i / n - Math.PI / 2;
                        var p = new Point(rx + rx * r * Math.Cos(a), ry + ry * r * Math.Sin(a));
                        if (i == 0) c.BeginFigure(p, true, true); else c.LineTo(p, true, false);
                    }
                }
                return g;
            }
        }
    }
}
namespace Microsoft.Expression.Media { internal static class Marker { } }
namespace Microsoft.Expression.Media.Effects { internal static class Marker { } }
namespace Microsoft.Expression.Drawing { internal static class Marker { } }
namespace Microsoft.Expression.Drawing.Core { internal static class Marker { } }
namespace Microsoft.Expression.Controls { internal static class Marker { } }
