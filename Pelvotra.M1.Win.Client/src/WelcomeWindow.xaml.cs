/*
 * Shows a greeting and lets the user choose whether it appears on start-up. A caller may set
 * MainWin first, making it the owner and naming it in the greeting. The check box starts from
 * StaticFields.ShowWelcome on load and is written back, to memory and the config file, only on
 * close.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Shown on start-up while StaticFields.ShowWelcome (setting "showwelcome") holds, and from the View menu.
    /// Its check box keeps or clears that setting.
    /// </summary>
    public partial class WelcomeWindow : Window
    {
        public WelcomeWindow()
        {
            InitializeComponent();
        }

        public Window MainWin { get; set; }

        private void h_WelcomeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (MainWin != null)
            {
                Owner = MainWin;
                txtWelcome.Text = "Welcome to " + MainWin.Title;
            }
            chkShowOnStartup.IsChecked = StaticFields.ShowWelcome;
        }

        private void h_WelcomeWindow_Closed(object sender, EventArgs e)
        {
            bool bShow = chkShowOnStartup.IsChecked == true;
            // Closing without toggling the box writes nothing, so the config file is left
            // untouched.
            if (bShow == StaticFields.ShowWelcome)
            {
                return;
            }
            StaticFields.ShowWelcome = bShow;
            try
            {
                System.Configuration.Configuration appconfig = ConfigurationManager.OpenExeConfiguration(Path.GetFileName(Assembly.GetExecutingAssembly().Location));
                // Removing the key before adding it leaves exactly one entry, holding the new
                // value.
                appconfig.AppSettings.Settings.Remove("showwelcome");
                appconfig.AppSettings.Settings.Add("showwelcome", bShow.ToString());
                appconfig.Save();
            }
            catch (Exception exc)
            {
                // A failed save is only logged; the in-memory setting has already changed above,
                // so the window still closes normally.
                TMClientSettings.Logger.Error("Error on WelcomeWindow saving showwelcome: " + exc.Message + " " + exc.StackTrace);
            }
        }

        private void h_btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
