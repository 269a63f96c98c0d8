/*
 * Converts a bound Color into a radial gradient brush that can fill a status background.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Pelvotra.M1.Win.Client
{
    public class BackgroundColorConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The value must be a boxed Color. Null throws NullReferenceException on unboxing, and
            // any other type throws InvalidCastException.
            Color color = (Color)value;
            RadialGradientBrush bBrush = new RadialGradientBrush();
            GradientStop stop2 = new GradientStop();
            stop2.Offset = 0.982;
            stop2.Color = color;
            // This stop keeps its default offset of 0. WPF places stops by offset, not by the
            // order they are added, so the brush runs from grey at the centre to the bound colour
            // at 0.982, and stays that colour out to the edge.
            GradientStop stop1 = new GradientStop();
            stop1.Color = Color.FromArgb(255, 175, 178, 176);
            bBrush.GradientStops.Add(stop2);
            bBrush.GradientStops.Add(stop1);
            return bBrush;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The conversion runs one way only, so bind with this converter only in one-way
            // bindings.
            throw new NotImplementedException();
        }
    }
}
