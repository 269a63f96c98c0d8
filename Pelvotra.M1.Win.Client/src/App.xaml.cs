/*
 * Drives the windows of a session. The splash screen runs its checks, and its result decides
 * whether the log-in window opens or the program ends. A successful log-on replaces the log-in
 * window with the main window. The three fields hold the current window of each kind. A null
 * objMainWindow tells the log-in's Closed handler that no session started, so closing the log-in
 * then shuts the program down. Closing the main window returns to the log-in after a log-out and
 * otherwise ends the program.
 */
using System;
using System.Windows;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// The client's start: Splash (start-up checks) -> Login -> MainWindow; a log-out from the main window
    /// brings the log-in back, closing it ends the program.
    /// </summary>
    public partial class App : Application
    {
        private Splash objSplash = null;
        private Login objLogin = null;
        private MainWindow objMainWindow = null;

        private void h_App_Startup(object sender, StartupEventArgs e)
        {
            objSplash = new Splash();
            objSplash.SplashScreenWorkCompleted += new OnSplashScreenWorkCompleted(h_Splash_SplashScreenWorkCompleted);
            objSplash.Show();
        }

        private void h_Splash_SplashScreenWorkCompleted(object sender, SplashScreenWorkCompleteEventArgs sea)
        {
            // The splash is closed before any window or message box for its result is shown.
            objSplash.Close();

            switch (sea.Result)
            {
                case ESplashScreenResult.EverythingOK:
                    ShowLogin();
                    break;

                case ESplashScreenResult.FirstRunDetected:
                case ESplashScreenResult.ErrorOnServiceConnection:
                    // First run and a failed connection share the server settings dialog; only the
                    // connection failure shows an error first.
                    if (sea.Result == ESplashScreenResult.ErrorOnServiceConnection)
                    {
                        MessageBox.Show(FindText("NoConnectionToServer"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    FirstRunServerConnectionSettings setServerWindow = new FirstRunServerConnectionSettings();
                    bool? resSetServer = setServerWindow.ShowDialog();
                    // When the settings are confirmed, a new process of this executable is
                    // started; this one shuts down whatever the dialog returned.
                    if (resSetServer.HasValue && resSetServer.Value)
                    {
                        System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
                    }
                    Shutdown();
                    break;

                case ESplashScreenResult.RegistrationNeed:
                    MessageBox.Show(FindText("RegistrationNeed"), "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Shutdown();
                    break;

                case ESplashScreenResult.UpdatesAvailable:
                    MessageBox.Show(FindText("UpdatesAvailable"), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    Shutdown();
                    break;

                // Any other result ends the program without a message.
                default:
                    Shutdown();
                    break;
            }
        }

        private void ShowLogin()
        {
            objLogin = new Login();
            objLogin.LogonFinished += new OnLogon(h_Login_LogonFinished);
            objLogin.Closed += new EventHandler(h_Login_Closed);
            objLogin.Show();
        }

        private void h_Login_Closed(object sender, EventArgs e)
        {
            if (objMainWindow == null)
            {
                Shutdown();
            }
        }

        private void h_Login_LogonFinished(bool bOK)
        {
            // A failed log-on leaves the log-in window open for another try.
            if (!bOK)
            {
                return;
            }

            // objMainWindow is set before objLogin.Close, so h_Login_Closed sees a started session
            // and does not shut the program down.
            objMainWindow = new MainWindow();
            objMainWindow.Closed += new EventHandler(h_MainWindow_Closed);
            this.MainWindow = objMainWindow;
            objLogin.Close();
            objMainWindow.Show();
        }

        private void h_MainWindow_Closed(object sender, EventArgs e)
        {
            // IsLogOut is read before the field is cleared.
            bool bLogOut = objMainWindow.IsLogOut;
            // With the field null again, a log-in window that is closed without logging on shuts
            // the program down.
            objMainWindow = null;

            if (bLogOut)
            {
                // The logged user is cleared before the log-in window is created again.
                StaticFields.LoggedUser = null;
                // Queued: a reconnect that fails shuts the program down (and restarts it) instead.
                Dispatcher.BeginInvoke(new Action(ShowLogin));
            }
            else
            {
                Shutdown();
            }
        }

        private string FindText(string sKey)
        {
            object res = TryFindResource(sKey);
            // A missing resource key falls back to the key itself as the message text.
            return res != null ? res.ToString() : sKey;
        }
    }
}
