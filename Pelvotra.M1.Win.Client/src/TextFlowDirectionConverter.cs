/*
 * One-way WPF converter that picks right-to-left flow for text containing any Arabic-script
 * character, and left-to-right otherwise, including for null.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Data;
using System.Text.RegularExpressions;

namespace Pelvotra.M1.Win.Client
{
    public class TextFlowDirectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return FlowDirection.LeftToRight;
            // One matching character is enough, so mostly Latin text with a single Arabic letter
            // still flows right to left.
            if (HasArabicCharacters(value.ToString()))
                return FlowDirection.RightToLeft;
            else
                return FlowDirection.LeftToRight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        internal bool HasArabicCharacters(string text)
        {
            Regex regex = new Regex("[\u0600-ۿ]|[ݐ-ݿ]|[ﭐ-ﰿ]|[ﹰ-ﻼ]");
            return regex.IsMatch(text);
        }
    }
}
