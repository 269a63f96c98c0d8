/*
 * A WPF binding converter that turns an OutboundSMSStatus code into a fixed English label for
 * display in one-way bindings.
 */
using System;
using System.Windows.Data;
using System.Globalization;

using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    public class OutboxStatusConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed int, since any other type fails this unboxing cast;
            // a code not listed below falls to the empty-string default.
            int iStatus = (int)value;

            switch (iStatus)
            {
                case (int)OutboundSMSStatus.Created:
                    return "Created";
                case (int)OutboundSMSStatus.Sending:
                    return "Sending";
                case (int)OutboundSMSStatus.Failed:
                    return "Failed";
                case (int)OutboundSMSStatus.Sent:
                    return "Sent";
                case (int)OutboundSMSStatus.WaitingConfirmation:
                    return "Waiting confirmation";
                case (int)OutboundSMSStatus.Confirmed:
                    return "Confirmed";
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Labels are never parsed back into codes, so only one-way bindings can use this
            // converter.
            throw new NotSupportedException();
        }

        #endregion
    }
}
