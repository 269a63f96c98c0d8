/*
 * Login window: it fills a language list from XAML resource dictionaries in a Languages folder
 * beside the executable, swaps the window's merged dictionary when the selection changes, and sets
 * the flow direction from the loaded resources. Clicking Login or pressing Enter copies the
 * credentials into fields and runs DoLogin on a BackgroundWorker. DoLogin stores the user and a
 * permission token in StaticFields and records the outcome in sLastError. The completion handler,
 * back on the UI thread, reads sLastError to show an error, offer the server settings, or hide the
 * window, save the last user and raise LogonFinished.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Configuration;
using System.IO;
using System.Reflection;

using System.ComponentModel;
using Pelvotra.M1.Configuration;
using System.Windows.Markup;
using System.ServiceModel;
using System.Linq;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : System.Windows.Window
    {
        /// <summary>
        /// Raised with true only after a successful login, and only when a handler is attached.
        /// </summary>
        public event OnLogon LogonFinished;

        private List<Pelvotra.M1.Configuration.Language> langs = new List<Pelvotra.M1.Configuration.Language>();
        /// <summary>
        /// Updated only when a selected language file exists on disk.
        /// </summary>
        private string sSelectedLanguageFile = "lang.English.xaml";

        private string sUsername = string.Empty;
        private string sPassword = string.Empty;
        /// <summary>
        /// Three states read by h_bwLogin_RunWorkerCompleted: a resource key names an error to
        /// show, empty means success, and null means a message was already shown.
        /// </summary>
        private string sLastError = string.Empty;

        public Login()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets all the languages from the xaml files in the language subdir
        /// </summary>
        private void FillLanguageCombo()
        {
            string BaseFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string LanguageFolder = Path.Combine(BaseFolder, "Languages");

            DirectoryInfo source = new DirectoryInfo(LanguageFolder);

            // Each file must load as a ResourceDictionary with LangVersion, LangCode and LangDesc
            // keys; a missing key makes ToString throw and stops the scan.
            foreach (FileInfo fi in source.GetFiles("*.xaml"))
            {
                using (FileStream filestream = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read))
                {
                ResourceDictionary resorce = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(filestream);

                Language language = new Language();
                language.Version = resorce["LangVersion"].ToString();
                language.Code = resorce["LangCode"].ToString();
                language.Description = resorce["LangDesc"].ToString();
                language.ResourceFile = fi.Name;

                langs.Add(language);

                filestream.Close();
                }
            }

            cboLanguageList.DisplayMemberPath = "Description";
            cboLanguageList.SelectedValuePath = "Code";

            cboLanguageList.ItemsSource = langs;

            // The setting holds a file name such as "lang.English.xaml" and is compared with
            // ResourceFile, not with Code. If nothing matches, nothing is selected.
            string sLanguageSelected = ConfigurationManager.AppSettings["language"].ToString();

            Language oLanguageFound = langs.Where(l => l.ResourceFile == sLanguageSelected).FirstOrDefault();

            if (oLanguageFound != null)
            {
                // Setting the selection raises SelectionChanged, which loads that language's
                // dictionary.
                cboLanguageList.SelectedItem = oLanguageFound;
            }
            this.SetFlowDirection();
        }


        private void SetFlowDirection()
        {
            // A resource value of "2" selects right-to-left. The combo box is kept left-to-right
            // either way.
            if (this.FindResource("FlowDirection").ToString() == "2")
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
            else
            {
                this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            }
            this.cboLanguageList.FlowDirection = System.Windows.FlowDirection.LeftToRight;
        }

        private void h_cboLanguage_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string BaseFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string LanguageFolder = Path.Combine(BaseFolder, "Languages");

            // Assumes an item is selected; the cast fails on a null selection.
            string sNewResourceDictName = ((Language)cboLanguageList.SelectedItem).ResourceFile;

            if (File.Exists(Path.Combine(LanguageFolder, sNewResourceDictName)))
            {
                using (FileStream stream = new FileStream(Path.Combine(LanguageFolder, sNewResourceDictName), FileMode.Open, FileAccess.Read))
                {
                    ResourceDictionary resorce = (ResourceDictionary)XamlReader.Load(stream);

                    // This pack prefix is what the removal loop below matches the next time the
                    // language changes.
                    resorce.Source = new Uri(string.Format("pack://siteoforigin:,,,/languages/{0}", sNewResourceDictName));
                    
                    // Removes every earlier language dictionary. After a removal, i-- re-checks
                    // the same index, because the next item shifts into it. For example, with [A,
                    // lang1, lang2], removing lang1 at index 1 moves lang2 to index 1, which is
                    // then checked. Every merged dictionary needs a non-null Source here.
                    for (int i = 0; i < this.Resources.MergedDictionaries.Count; i++)
                    {
                        ResourceDictionary res = this.Resources.MergedDictionaries[i];
                        // Matches both the relative "lang…" source from the window's XAML and pack
                        // URIs added by this method.
                        if (res.Source.ToString().StartsWith("lang") || res.Source.ToString().StartsWith("pack://siteoforigin:,,,/languages/"))
                        {
                            this.Resources.MergedDictionaries.Remove(res);
                            i--;
                        }
                    }

                    sSelectedLanguageFile = sNewResourceDictName;
                    this.Resources.MergedDictionaries.Add(resorce);
                }
            }
            // Runs even when the file is missing, so StaticFields.LanguageSelected still records
            // the requested file name.
            this.SetFlowDirection();
            StaticFields.LanguageSelected = sNewResourceDictName;
        }

        private void h_WindowLogin_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ConfigurationManager.AppSettings["lastknownuser"] != null)
                {
                    txtUsername.Text = ConfigurationManager.AppSettings["lastknownuser"].ToString();
                    // An empty value, which SaveToCookie writes when Remember is unchecked, leaves
                    // the checkbox unchecked.
                    if (ConfigurationManager.AppSettings["lastknownuser"].ToString().Length > 0)
                    {
                        chkRemember.IsChecked = true;
                    }
                }
            }
            catch
            {
                txtUsername.Text = string.Empty;
                txtPwd.Password = string.Empty;
            }

            lblVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString() ?? "";
            FillLanguageCombo();
        }

        private void DoLogin()
        {
            TMSecurityService.UserServiceClient gatewayClient = null;
            try
            {
                // Runs on the worker thread, so it uses only the copied fields, not the controls.
                EndpointAddress add = new EndpointAddress(StaticFields.ServiceSecurityHostAddress);
                //create basicHttpBinding
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.OpenTimeout = new TimeSpan(0, 30, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                //rest of the code, bypass proxy and timeout settings comes here to complete endpoint configuration ...
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = Encoding.UTF8;
                binding.MaxBufferSize = Int32.MaxValue;
                binding.MaxReceivedMessageSize = Int32.MaxValue;

                gatewayClient = new TMSecurityService.UserServiceClient(binding, add);

                // A null result means wrong credentials rather than a failed connection.
                StaticFields.LoggedUser = gatewayClient.Authenticate(this.sUsername, this.sPassword);

                if (StaticFields.LoggedUser != null)
                {
                    var permissions = gatewayClient.GetAvailablePermissions(StaticFields.LoggedUser.User_ID);
                    StaticFields.SecToken = new SecurityToken();
                    this.sLastError = string.Empty;

                    // For each group, this keeps the user's available permissions whose Access_ID
                    // appears in that group's permissions and whose type is AccessOnly, then adds
                    // them to the token without duplicates.
                    var userGroups = gatewayClient.GetGroupOfUser(StaticFields.LoggedUser.User_ID);
                    foreach (var group in userGroups)
                    {
                        var groupPermissions = gatewayClient.GetGroupPermissions((int)group.UserGroup_ID);

                        var access_ids = groupPermissions.Select(d => d.Access_ID);

                        var result = permissions.Where(p => access_ids.Contains(p.Access_ID) && p.Access_Type == (int)Pelvotra.M1.Security.Types.PermissionTypeCode.AccessOnly).ToList();

                        foreach (var permission in result)
                        {
                            if (!StaticFields.SecToken.AccessList.Contains(permission))
                            {
                                StaticFields.SecToken.AccessList.Add(permission);
                            }
                        }
                    }
                }
                else
                {
                    //wrong username/password
                    this.sLastError = "InvalidUsernameOrPwd";
                    // The finally block still runs and closes the client.
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception defaults to the connection error. A message starting with
                // "ATTENTION: " is shown with that prefix removed (e.g. "ATTENTION: X" shows "X"),
                // and sLastError becomes null so the completion handler shows nothing more.
                this.sLastError = "NoConnectionToServer";
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    if (ex.Message.StartsWith("ATTENTION: "))
                    {
                        string ShowErrorMessage = ex.Message.Replace("ATTENTION: ", "");
                        MessageBox.Show(ShowErrorMessage, "Notification", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.sLastError = null;
                    }
                }
            }
            finally
            {
                // Reached on every path, including the early return, and may receive null if the
                // client was never created.
                Utilities.CloseClients(gatewayClient);
            }
        }

        private void h_btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // Control values are read here on the UI thread, because the worker thread cannot read
            // them.
            this.sUsername = txtUsername.Text;
            this.sPassword = txtPwd.Password;

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(h_bwLogin_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwLogin_RunWorkerCompleted);
            bw.RunWorkerAsync();
        }

        void h_bwLogin_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread because the worker was started from it.
            this.SetVisibilityProgress(false);

            if (this.sLastError != null)
            {
                if (this.sLastError.Length > 0)
                {
                    // The error string doubles as the key of the localized message resource.
                    MessageBox.Show(this.FindResource(this.sLastError).ToString(), this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    if (this.sLastError == "NoConnectionToServer")
                    {
                        FirstRunServerConnectionSettings setServerWindow = new FirstRunServerConnectionSettings();
                        bool? resSetServer = setServerWindow.ShowDialog();

                        // A confirmed server change restarts the executable and shuts this
                        // instance down, so the new settings load at startup.
                        if (resSetServer.Value)
                        {
                            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
                            Application.Current.Shutdown();
                        }
                    }
                }
                else if (this.sLastError.Length <= 0 && StaticFields.LoggedUser != null)
                {
                    // Reads the password box again at completion time and shows the
                    // change-password dialog before continuing; its result is not used.
                    if (StaticFields.LoggedUser.Username.ToLower() == "administrator" && this.txtPwd.Password == "administrator")
                    {
                        ChangePassword chgPassword = new ChangePassword();
                        chgPassword.Owner = this;
                        bool? result = chgPassword.ShowDialog();
                    }

                    this.Hide();

                    // SaveToCookie runs only when a handler is attached, so without a subscriber
                    // the last user is not saved.
                    if (this.LogonFinished != null)
                    {
                        this.SaveToCookie();
                        
                        this.LogonFinished(true);
                    }
                }
            }
        }

        void h_bwLogin_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs on a pool thread, so the progress grid is shown through the Dispatcher;
            // Invoke blocks until it is visible.
            this.Dispatcher.Invoke(new Action<bool>(this.SetVisibilityProgress), new object[] { true });
            DoLogin();
        }

        private void SetVisibilityProgress(bool IsVisible)
        {
            this.grdProgress.Visibility = IsVisible ? Visibility.Visible : Visibility.Hidden;
        }

        private void h_lnkServerSetup_Click(object sender, RoutedEventArgs e)
        {
            FirstRunServerConnectionSettings setServerWindow = new FirstRunServerConnectionSettings();
            bool? resSetServer = setServerWindow.ShowDialog();

            if (resSetServer.Value)
            {
                System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
                Application.Current.Shutdown();
            }

        }

        /// <summary>
        /// Writes the remembered user name into the executable's config file; any failure is
        /// ignored and login continues.
        /// </summary>
        private void SaveToCookie()
        {
            try
            {
                string BaseFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string currentExeName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);

                string sLocalConfig = Path.Combine(BaseFolder, currentExeName + ".config");

                // Get the configuration file.
                System.Configuration.Configuration myConfiguration = ConfigurationManager.OpenExeConfiguration(Path.Combine(BaseFolder, currentExeName));

                // Removing first avoids a duplicate key on Add. Storing an empty value when
                // Remember is unchecked clears the remembered user at the next start.
                myConfiguration.AppSettings.Settings.Remove("lastknownuser");	
                if ((bool)chkRemember.IsChecked)
                {
                    myConfiguration.AppSettings.Settings.Add("lastknownuser", txtUsername.Text); 
                }
                else
                {
                    myConfiguration.AppSettings.Settings.Add("lastknownuser", string.Empty);
                }
                myConfiguration.Save();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Enter in the password box starts the same background login as the Login button.
        /// </summary>
        private void h_txtPwd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.sUsername = txtUsername.Text;
                this.sPassword = txtPwd.Password;

                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(h_bwLogin_DoWork);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwLogin_RunWorkerCompleted);
                bw.RunWorkerAsync();
            }
        }

        private void h_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult throws when the window was not opened with ShowDialog, so
                // Close is the fallback.
                this.DialogResult = false;
            }
            catch
            {
                Close();
            }
        }
    }
}
