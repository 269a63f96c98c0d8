/*
 * Lets the user set the root address the services are hosted under. On load the box shows
 * StaticFields.HostAddress. OK trims the text, makes it end in "/", and checks that it parses as
 * an absolute URI. It then writes the address, plus isfirstrun=False, into the running
 * executable's appSettings and closes the dialog with a true result.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Server connection settings asked on the first run (and from the log-in window when the server can't be
    /// reached): saves "serverservicelocation", the root the services are hosted under, and clears "isfirstrun".
    /// </summary>
    public partial class FirstRunServerConnectionSettings : Window
    {
        public FirstRunServerConnectionSettings()
        {
            InitializeComponent();
        }

        private void h_Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtServerLocation.Text = StaticFields.HostAddress;
        }

        private void h_btnOK_Click(object sender, RoutedEventArgs e)
        {
            Uri uri;
            string sLocation = txtServerLocation.Text.Trim();
            if (!sLocation.EndsWith("/"))
            {
                sLocation += "/";
            }

            // A relative or malformed address shows an error box, saves nothing and leaves the
            // dialog open for another try.
            if (!Uri.TryCreate(sLocation, UriKind.Absolute, out uri))
            {
                MessageBox.Show(this.Title, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string assemblyName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(assemblyName);
            // Each key is removed before it is added, because Add on a key that already exists
            // would not replace its value; removing a missing key does nothing.
            config.AppSettings.Settings.Remove("serverservicelocation");
            config.AppSettings.Settings.Add("serverservicelocation", sLocation);
            config.AppSettings.Settings.Remove("isfirstrun");
            config.AppSettings.Settings.Add("isfirstrun", "False");
            config.Save();
            // Refreshing the section makes later ConfigurationManager.AppSettings reads in this
            // process see the saved values instead of the cached ones.
            ConfigurationManager.RefreshSection("appSettings");

            this.DialogResult = true;
        }
    }
}
