/*
 * Shows the details of a caught exception and lets the user send them as an HTML email report on a
 * background thread. Error must be set before the window loads, because Window_Loaded fills the
 * text boxes and creates the BackgroundWorker only when Error is non-null. OK builds the body and
 * subject, shows the progress grid and starts the worker. DoWork sends through
 * Utilities.SendEmailMessage and stores the result in bSendOk, which the completion handler reads
 * to report success or save the report locally.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Pelvotra.M1.Win.Client
{
    public partial class BugReport : Window
    {
        #region Service of the Error

        /// <summary>
        /// When this is null at load, the detail boxes stay empty and no send worker is created.
        /// </summary>
        private Exception m_objError;
        /// <summary>
        /// Built by the OK handler, read by the worker, and written to the local HTML file if the
        /// send fails.
        /// </summary>
        private string sEmailBody = string.Empty;
        private string sSubject = string.Empty;

        public Exception Error
        {
            get { return m_objError; }
            set { m_objError = value; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public BugReport()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Methods

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A siteoforigin pack URI resolves the image from the application's launch folder, not
            // from embedded resources.
            imgError.Source = new BitmapImage(new Uri("pack://siteoforigin:,,," + 
                "/images/delete2.png"));
            Cursor = Cursors.Arrow;

            if (m_objError != null)
            {
                System.Text.StringBuilder strInnerErrors = new System.Text.StringBuilder();

                if (m_objError.Data != null)
                {
                    // Each Data entry is written as "key - value", with no separator between
                    // entries.
                    foreach (DictionaryEntry de in m_objError.Data)
                    {
                        strInnerErrors.Append(string.Format("{0} - {1}", de.Key, de.Value));
                    }
                }

                txtErrorData.Text = strInnerErrors.ToString();
                txtErrorSource.Text = m_objError.Source;
                txtErrorDescription.Text = m_objError.Message;
                // txtErrorSource ends up holding the source followed by the stack trace, and that
                // combined text fills the Stack Trace row of the email.
                if (m_objError.StackTrace != null)
                    txtErrorSource.Text = txtErrorSource.Text + "\r\n" + m_objError.StackTrace;

                // The worker is created here, so OK can start a send only after a load with a
                // non-null Error.
                bwSendEmail = new BackgroundWorker();
                bwSendEmail.DoWork += new DoWorkEventHandler(h_bwSendEmail_DoWork);
                bwSendEmail.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwSendEmail_RunWorkerCompleted);
            }
        }

        /// <summary>
        /// The completion event runs on the UI thread, so it can hide the progress grid, report the
        /// result and then close the window in every case.
        /// </summary>
        private void h_bwSendEmail_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            grdProgress.Visibility = Visibility.Hidden;

            if (!bSendOk)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // On a failed send the body is saved as m1error.html next to the executing
                // assembly, overwriting any earlier file, and is then opened through the shell so
                // the user can pass it on by other means.
                StreamWriter file = new StreamWriter(Path.Combine(
                    Path.GetDirectoryName(assembly.Location),
                    "m1error.html"));
                file.Write(sEmailBody);
                file.Close();

                MessageBox.Show(FindResource("BugReportFailed").ToString(),
                    FindResource("BugReport").ToString(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);

                Process objProcess = new Process();
                objProcess.StartInfo = new ProcessStartInfo(Path.Combine(
                    Path.GetDirectoryName(assembly.Location),
                    "m1error.html"));
                objProcess.Start();
            }
            else
            {
                MessageBox.Show(FindResource("BugReportSent").ToString(),
                    FindResource("BugReport").ToString(),
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }

            this.Close();
        }

        private System.TimeSpan offset;
        private BackgroundWorker bwSendEmail;
        private bool bSendOk;
        private string fileErrorPath;

        private void h_bwSendEmail_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread and touches no controls, only the prepared subject and body.
            // If int.Parse or the send throws, the worker captures the exception and bSendOk keeps
            // its previous value.
            bSendOk = Utilities.SendEmailMessage(
                StaticFields.BugReportTo,
                StaticFields.BugEmail,
                sSubject,
                sEmailBody,
                StaticFields.BugEmail,
                StaticFields.BugPassword,
                StaticFields.BugSmtp,
                int.Parse(StaticFields.BugSmtpPort));
        }

        private void h_btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons are disabled so a report cannot be started twice or cancelled while it
            // is sending.
            btnOk.IsEnabled = false;
            btnCancel.IsEnabled = false;
            // The placeholders are: {0} the name, {1} the contact email used for both the mailto
            // link and its text, {2} the error message, {3} the source and stack trace, and {4}
            // the user's message shown above the table.
            sEmailBody = string.Format(
                "<html>" +
                    "<body>" +
                        "<p>{4}<br/><br/></p>" +
                        "<table border=\"1\">" +
                            "<tr><td>Name</td><td>{0}</td></tr>" +
                            "<tr><td>Contact Email</td><td><a href=\"mailto:{1}\">{1}</a></td></tr>" +
                            "<tr><td>Error</td><td>{2}</td></tr>" +
                            "<tr><td>Stack Trace</td><td>{3}</td></tr>" +
                        "</table>" +
                    "</body>" +
                "</html>", txtName.Text, txtEmail.Text, txtErrorDescription.Text, txtErrorSource.Text, txtMessage.Text);
            offset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            // Only the whole hours of the UTC offset are shown, so an offset of +5:30 appears as
            // "GMT 5"; the version is empty if it could not be read.
            sSubject = string.Format("Bug Report {0} : {1}", DateTime.Now.ToString() + " GMT " + offset.Hours.ToString()
                + " V" + getApplicationVersion(), txtName.Text);
            grdProgress.Visibility = Visibility.Visible;
            bwSendEmail.RunWorkerAsync();
        }

        private void h_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window only when the user answers Yes.
            if (MessageBox.Show(FindResource("QuestionCancelBugReport").ToString(), this.Title,
                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                this.Close();
            }
        }

        private void h_Required_TextChanged(object sender, TextChangedEventArgs e)
        {
            // OK is enabled only while both the email and the name are non-empty, and whitespace
            // counts as text.
            btnOk.IsEnabled = (txtEmail.Text.Length > 0 && txtName.Text.Length > 0);
        }
        #endregion
        /// <summary>
        /// Returns the executing assembly's version as text, or an empty string if reading it
        /// throws.
        /// </summary>
        private string getApplicationVersion()
        {
            string ret = "";
            try
            {
                ret = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception)
            {
            }
            return ret;
        }
    }
}
