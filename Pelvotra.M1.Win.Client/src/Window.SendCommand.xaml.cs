/*
 * Routed event arguments that carry a text message. Message starts as an empty string rather than
 * null and can be replaced through its setter.
 */
namespace Pelvotra.M1.Win.Client
{
    #region Imports

    using System.Windows;
    using System.Windows.Controls;

    #endregion

    public class SendCommandEventArgs : RoutedEventArgs
    {
        #region Fields

        private string sMessage = string.Empty;

        #endregion

        #region Properties

        public string Message
        {
            get
            {
                return sMessage;
            }
            set
            {
                sMessage = value;
            }
        }

        #endregion
    }
}
