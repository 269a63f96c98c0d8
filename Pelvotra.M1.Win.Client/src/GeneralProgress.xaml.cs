/*
 * A progress window whose Progress setter moves the bar and also shows the rounded value as a
 * percentage. IsInderminate switches the bar's indeterminate mode and hides the percentage while
 * it is on. Description reads and writes the text block directly, and SessionID is only stored for
 * callers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel;

using System.Windows.Threading;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for GeneralProgress.xaml
    /// </summary>
    public partial class GeneralProgress : Window
    {
        #region ========== Private Fields ==========

        double nProgress = 0;
        string sLabel = string.Empty;
		string sSessionID = string.Empty;

        #endregion

        #region >>>>>>>>>>>> Public Properties <<<<<<<<<<<<

		/// <summary>
		/// Nothing in this window reads the value; it is kept for the code that opens the window.
		/// </summary>
		public String SessionID
		{
			get { return sSessionID; }
			set { sSessionID = value; }
		}

        public double Progress
        {
            get { return pbProgress.Value; }
            set
            {
                pbProgress.Value = value;
                // Math.Round uses banker's rounding by default, so 42.5 shows "42%" and 43.5 shows
                // "44%".
                tbPercent.Text = Math.Round(pbProgress.Value).ToString() + "%";
            }
        }

        public bool IsInderminate
        {
            get { return pbProgress.IsIndeterminate; }
            set 
            {
                pbProgress.IsIndeterminate = value;

                if (pbProgress.IsIndeterminate)
                {
                    tbPercent.Visibility =  Visibility.Hidden;
                }
                else
	            {
                    tbPercent.Visibility = Visibility.Visible;
                }
            }
        }

        public string Description
        {
            get { return tbDescription.Text; }
            set { tbDescription.Text = value; }
        }
        #endregion >>>>>>>>>> End of Public Properties <<<<<<<<<

        #region ========== Ctors ==========

        public GeneralProgress()
        {
            InitializeComponent();

			// Sets the bar directly rather than through IsInderminate, so tbPercent keeps whatever
			// visibility the XAML gives it.
			pbProgress.IsIndeterminate = false;
        }
        #endregion
    }
}
