/*
 * One-way WPF converter that divides an integer value by 100 for display, so 2350 becomes 23.5.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Pelvotra.M1.Win.Client
{
    public class TempConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int temp = 0;
            // Text with a decimal point fails the integer parse. Null or unparsable input returns
            // the int 0, not a float.
            if (value != null && Int32.TryParse(value.ToString(), out temp))
                return (float)(temp / 100f);
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
