/*
 * Runs the application's startup checks behind a splash window and reports one outcome to whoever
 * subscribes to SplashScreenWorkCompleted. On load it merges theme and language resources on the
 * UI thread, then starts a BackgroundWorker whose DoWork reads the first-run flag, probes the core
 * service, and, when online, loads release data, component versions and global settings into
 * StaticFields before checking the registration and loading .lf files. The worker writes its
 * verdicts into the bool fields, and the completed handler, back on the UI thread, reads them in a
 * fixed priority order to pick the result it raises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Microsoft.Expression.Media;
using System.IO;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using System.ServiceModel;
using Pelvotra.M1.Win.Client;
using System.Threading;
using System.Reflection;
using System.Windows.Controls;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Core;

using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Win.Client.MelraVex;
using System.Configuration;
using Pelvotra.M1.Communication;
using System.Timers;
using System.Windows.Threading;
using NLog;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Splash screen. When the startup checks are done, raises the SplashScreenWorkCompleted event.
    /// </summary>
    public partial class Splash : Window
    {
        #region "Event Delegates"
        /// <summary>
        /// Raised at most once per worker run, from the completed handler, after the window is
        /// hidden; when nothing is subscribed, no result is delivered.
        /// </summary>
        public event OnSplashScreenWorkCompleted SplashScreenWorkCompleted;
        #endregion

        #region "Fields"
        private NLog.Logger objMainLogging = null; //Maintains the Logging
        /// <summary>
        /// Created and started in h_Splash_Loaded, so the checks begin only once the window has
        /// loaded.
        /// </summary>
        private BackgroundWorker bwStartupChecks = null;

        /// <summary>
        /// These flags are written on the worker thread and read only in
        /// h_bwStartupChecks_RunWorkerCompleted, which runs after DoWork has finished.
        /// </summary>
        private bool bIsServiceOK = false;
        private bool bIsUpdateAvailable = false;
        private bool bIsRegistrationOK = false;
        /// <summary>
        /// Starts true, so if DoWork stops before CheckFirstRun returns and no update was found,
        /// the completed handler reports FirstRunDetected.
        /// </summary>
        private bool bIsFirstRun = true;

        private TMClientSettings objClientSettings = null;

        /// <summary>
        /// Filled by Utilities.InternetGetConnectedState through its ref argument during DoWork.
        /// </summary>
        private Utilities.InternetConnectionState_e ieFlags = 0;

        /// <summary>
        /// Set by CheckServerConnection; it stays false when GPRS is disabled or the socket connect
        /// fails.
        /// </summary>
        private bool bGPRSOK = false;

        Pelvotra.M1.Core.ServerComponent svcMSG = null;
        Pelvotra.M1.Core.ServerComponent svcWEB = null;
        Pelvotra.M1.Core.ServerComponent svcGPRS = null;
        /// <summary>
        /// Holds the component array returned by GetServerComponentStatus; the three fields above
        /// are picked out of it by SystemServerID.
        /// </summary>
        Pelvotra.M1.Core.ServerComponent[] svcs;
        #endregion

        #region "Properties"
        /// <summary>
        /// Meaningful only after the worker has run CheckServerConnection; until then it reads
        /// false.
        /// </summary>
        public bool GPRSConnOK
        {
            get { return bGPRSOK; }
        }
        #endregion

        #region "Functions"

        /// <summary>
        /// Constructor
        /// - Initialize logging.
        /// </summary>
        public Splash()
        {
          try
          {
            // The logger is taken before InitializeComponent so that a failure while building the
            // XAML can still be logged by the catch below.
            objMainLogging = TMClientSettings.Logger;

            InitializeComponent();
          }
          catch (Exception ex)
          {
            objMainLogging.Error("Error on Splash.Splash: " + ex.Message + " " + ex.StackTrace);
          }
        }

        #endregion
        #region "Event Handlers"
        private void h_Splash_Loaded(object sender, RoutedEventArgs e)
        {
          try
          {

            // Any exception from LoadLanguageResource lands in the catch below before the worker
            // is created, so the checks never start and SplashScreenWorkCompleted is never raised.
            LoadLanguageResource();
            bwStartupChecks = new BackgroundWorker();

            // Both handlers are attached before RunWorkerAsync; because the worker is started from
            // the UI thread, RunWorkerCompleted comes back on that thread and may hide the window.
            bwStartupChecks.DoWork += new DoWorkEventHandler(h_bwStartupChecks_DoWork);
            bwStartupChecks.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwStartupChecks_RunWorkerCompleted);

            bwStartupChecks.RunWorkerAsync();
          }
          catch (Exception ex)
          {
            objMainLogging.Error("Error on Splash.h_Splash_Loaded: " + ex.Message + " " + ex.StackTrace);
          }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it must not touch controls directly; anything that
        /// needs the UI goes through CallUpdateStatusString.
        /// </summary>
        void h_bwStartupChecks_DoWork(object sender, DoWorkEventArgs e)
        {

            // If the isfirstrun setting is missing or not a boolean, this throws and ends DoWork
            // here, leaving every later check unrun.
            bIsFirstRun = CheckFirstRun();
            bIsServiceOK = CheckServerConnection();


            // The release, version and settings steps run only when the service probe succeeded;
            // the registration check and LF loading below run either way.
            if (bIsServiceOK)
            {
                // Chooses between the online branch, which queries the server, and the offline
                // else branch, which only reads the local release file.
                bool test = Utilities.InternetGetConnectedState(ref ieFlags, 0);

                if (test)
                {
                    try
                    {
                        // In this branch a missing or unreadable release file is only logged, and
                        // the server queries still go ahead.
                        StreamReader st = new StreamReader(Path.Combine(Utilities.GetCurrentPath(), "m1fleetenteprise_release.xml"));
                        String str = st.ReadToEnd();
                        st.Close();
                        StaticFields.FullRelease = Pelvotra.M1.Core.AppRelease.ArrayFromXML(str);

                        Pelvotra.M1.Core.AppRelease.FromXML(str);
                    }
                    catch (Exception ex)
                    {
                        objMainLogging.Error("Error on Splash.h_bwStartupChecks_DoWork: " + ex.Message + " " + ex.StackTrace);
                    }

                    string strCoreService = StaticFields.ServiceCoreHostAddress;
                    string strBusinessService = StaticFields.ServiceBusinessHostAddress;

                    EndpointAddress epAddress = new EndpointAddress(strCoreService);
                    EndpointAddress epAddressBusiness = new EndpointAddress(strBusinessService);

                    BasicHttpBinding binding = new BasicHttpBinding();
                    binding.MessageEncoding = WSMessageEncoding.Mtom;
                    binding.UseDefaultWebProxy = true;
                    binding.TextEncoding = System.Text.Encoding.UTF8;
                    // 655360 bytes is ten times the 65536-byte default; with the default buffered
                    // transfer, BasicHttpBinding requires MaxBufferSize to equal
                    // MaxReceivedMessageSize, so the two are kept the same.
                    binding.MaxBufferSize = 655360;
                    binding.MaxReceivedMessageSize = 655360;

                    ServerComponentServiceClient client = new ServerComponentServiceClient(binding, epAddress);
                    SystemServiceClient tm = new SystemServiceClient(binding, epAddress);

                    try
                    {
                        // If this call or any Version.Parse below throws, the rest of this block,
                        // including the update check, is skipped, but the global settings are
                        // still fetched.
                        var lst = client.GetServerComponentStatus();


                        svcs = lst;

                        svcMSG = svcs.Where(d => d.SystemServerID == 1001).FirstOrDefault();
                        if (svcMSG != null)
                        {
                            // Version.Parse normalises the text before it is stored, for example
                            // "2.01.3" becomes "2.1.3"; a malformed value throws and is caught
                            // below.
                            Version miMSGVer = Version.Parse(svcMSG.CurrentVersion);
                            StaticFields.sMSGVersion = miMSGVer.ToString();
                        }

                        svcWEB = svcs.Where(w=>w.SystemServerID == 1002).FirstOrDefault();
                        if (svcWEB != null)
                        {
                            Version miWEBVer = Version.Parse(svcWEB.CurrentVersion);
                            StaticFields.sCommVersion = miWEBVer.ToString();
                        }

                        svcGPRS = svcs.Where(w=>w.SystemServerID == 1003).FirstOrDefault();
                        if (svcGPRS != null)
                        {
                            Version miGPRSVer = Version.Parse(svcGPRS.CurrentVersion);
                            StaticFields.sGPRSVersion = miGPRSVer.ToString();
                        }

                        // Only the core address is tested here, unlike the IsLocal rule in
                        // CheckServerConnection, which needs both addresses to be local.
                        if (StaticFields.ServiceCoreHostAddress.Contains("127.0.0.1"))
                        {
                            bIsUpdateAvailable = CheckForSystemUpdate();

                            if (bIsUpdateAvailable)
                            {
                                Utilities.CloseClients(client, tm);
                                // Leaving early skips CheckRegistration and LoadLF; the completed
                                // handler reports UpdatesAvailable ahead of any other result, so
                                // their values do not matter then.
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        objMainLogging.Error("Error on Splash.h_bwStartupChecks_DoWork 2: " + ex.Message + " " + ex.StackTrace);
                    }

                    try
                    {
                        StaticFields.QuickCommandButtonsSettings = tm.GetGlobalSettings(3, DateTime.Now).ToList();
                    }
                    catch (Exception ex)
                    {
                        objMainLogging.Error("Error on Splash.h_bwStartupChecks_DoWork 3: " + ex.Message + " " + ex.StackTrace);
                    }
                    finally
                    {
                        // The clients are closed here whether or not the settings call succeeded.
                        Utilities.CloseClients(client, tm);
                    }
                }
                else
                {
                    // Unlike the online branch, this read is not wrapped, so a missing release
                    // file ends DoWork here and skips the registration check and LF loading.
                    StreamReader st = new StreamReader(Path.Combine(Utilities.GetCurrentPath(), "m1fleetenteprise_release.xml"));
                    String str = st.ReadToEnd();
                    st.Close();
                    StaticFields.FullRelease = Pelvotra.M1.Core.AppRelease.ArrayFromXML(str);
                }
            }
            
            // A failed service probe usually makes this fail too, but its result is used only when
            // the service check passed.
            bIsRegistrationOK = CheckRegistration();

            LoadLF();
        }

        public bool IsServiceSettingsOK()
        {
            bool retVal = false;
            return retVal;
        }

        /// <summary>
        /// Chooses one result by priority: UpdatesAvailable, then FirstRunDetected, then
        /// ErrorOnServiceConnection, then RegistrationNeed, then EverythingOK. For example, with no
        /// update, not a first run, the service reachable and the registration invalid, it raises
        /// RegistrationNeed.
        /// </summary>
        private void h_bwStartupChecks_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ESplashScreenResult result = ESplashScreenResult.None;
            SplashScreenWorkCompleteEventArgs args = new SplashScreenWorkCompleteEventArgs(result);

            // The window is hidden before any result is raised, even when no handler is
            // subscribed.
            this.Hide();


            if (bIsUpdateAvailable && SplashScreenWorkCompleted != null)
            {
                SplashScreenWorkCompleteEventArgs args2 = new SplashScreenWorkCompleteEventArgs(ESplashScreenResult.UpdatesAvailable);
                SplashScreenWorkCompleted(this, args2);
                return;
            }
            else
                if (bIsFirstRun && SplashScreenWorkCompleted != null)
                {
                    SplashScreenWorkCompleteEventArgs args4 = new SplashScreenWorkCompleteEventArgs(ESplashScreenResult.FirstRunDetected);
                    SplashScreenWorkCompleted(this, args4);
                    return;
                }
                else
                    if ((!bIsServiceOK) && SplashScreenWorkCompleted != null)
                    {
                        SplashScreenWorkCompleteEventArgs args3 = new SplashScreenWorkCompleteEventArgs(ESplashScreenResult.ErrorOnServiceConnection);
                        SplashScreenWorkCompleted(this, args3);
                        return;
                    }
                    else
                        if ((!bIsRegistrationOK) && SplashScreenWorkCompleted != null)
                        {
                            SplashScreenWorkCompleteEventArgs args5 = new SplashScreenWorkCompleteEventArgs(ESplashScreenResult.RegistrationNeed);
                            SplashScreenWorkCompleted(this, args5);
                            return;
                        }
                        else
                     if (SplashScreenWorkCompleted != null)
                     {
                         SplashScreenWorkCompleteEventArgs args6 = new SplashScreenWorkCompleteEventArgs(ESplashScreenResult.EverythingOK);
                         SplashScreenWorkCompleted(this, args6);
                         return;
                     }
        }
        #endregion
        #region "Private Functions"
        private void LoadLanguageResource()
        {
            // Paths are built from the executing assembly's folder, not from the process working
            // directory.
            string szFullPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string szLangResourcesPath = Path.Combine(szFullPath,"Languages");
            string szActiveLocale = StaticFields.LanguageSelected;

            string szDefaultThemePath = Path.Combine(szFullPath, "defaulttheme.xaml");
            if (File.Exists(Path.Combine(szDefaultThemePath)))
            {
                // When the theme file exists, every merged dictionary is dropped first, so the
                // theme becomes the only one before the language dictionary is added.
                Application.Current.Resources.MergedDictionaries.Clear();

                ResourceDictionary locale = new ResourceDictionary();
                locale.Source = new Uri("pack://siteoforigin:,,,/defaulttheme.xaml");
                Application.Current.Resources.MergedDictionaries.Add(locale);
            }

            // StaticFields.LanguageSelected is used as a file name inside the Languages folder; if
            // that file does not exist, no language dictionary is loaded and whatever was merged
            // before stays.
            if (File.Exists(Path.Combine(szLangResourcesPath, szActiveLocale)))
            {
                StreamReader str = new StreamReader(File.OpenRead(
                    Path.Combine(szLangResourcesPath, szActiveLocale)));
                using (str)
                {
                    ResourceDictionary locale = (ResourceDictionary)XamlReader.Load(
                    str.BaseStream);
                    // Tagging the dictionary with this Source is what lets the prefix test below
                    // recognise and remove it on a later call.
                    locale.Source = new Uri(String.Format("pack://siteoforigin:,,,/languages/{0}", szActiveLocale));
                    // The loop walks backwards so that removing an entry does not shift entries
                    // that have not been checked yet; every earlier language dictionary is
                    // removed, so only the new one stays merged.
                    for (int i = Application.Current.Resources.MergedDictionaries.Count - 1; i >= 0; i--)
                    {
                        ResourceDictionary loadedRD = Application.Current.Resources.MergedDictionaries[i];
                        if (loadedRD.Source != null && loadedRD.Source.ToString().StartsWith("pack://siteoforigin:,,,/languages/", StringComparison.OrdinalIgnoreCase))
                        {
                            Application.Current.Resources.MergedDictionaries.Remove(loadedRD);
                        }
                    }

                    Application.Current.Resources.MergedDictionaries.Add(locale);
                }
            }
        }

        private void LoadConfigurations()
        {
        }

        private void InitializeLogging()
        {
        }
        #endregion
        #region "Inter-Proc Functions"

        private void CallUpdateStatusString(string sValue)
        {
            // Dispatcher.Invoke blocks the worker until SetStringStatus has run on the UI thread
            // that owns lblLoading.
            this.Dispatcher.Invoke(new Action<string>(SetStringStatus), sValue);
        }

        #endregion
        #region "Invoked Functions"

        /// <summary>
        /// Returns true as long as the core service call does not throw; the values it returns
        /// through out are ignored, and a GPRS connection failure does not change the result.
        /// </summary>
        private bool CheckServerConnection()
        {
            try
            {
                string strCoreService = StaticFields.ServiceCoreHostAddress;

                string strBusinessService = StaticFields.ServiceBusinessHostAddress;

                EndpointAddress epAddress = new EndpointAddress(strCoreService);
                EndpointAddress epAddressBusiness = new EndpointAddress(strBusinessService);

                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;

                LocationReportServiceClient locSvc = new LocationReportServiceClient(binding, epAddress);

                bool retVal = false;
                int ret = 0;

                // Serves only as a reachability probe: any fault or timeout jumps to the outer
                // catch and returns false.
                locSvc.GetFullStringMessage(out retVal, out ret, 0);

                try
                {
                    // When GPRS is enabled, the connected socket is stored in StaticFields for
                    // other code to use; a failure clears bGPRSOK and is logged but is not treated
                    // as a service error.
                    if (StaticFields.GPRSEnabled)
                    {
                        StaticFields.EPGprsServer = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(StaticFields.IPAddressGPRSServer), StaticFields.PortGprs);
                        StaticFields.SocketGprsServer = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                        StaticFields.SocketGprsServer.Connect(StaticFields.EPGprsServer);
                        bGPRSOK = true;
                    }

                }
                catch (Exception ex)
                {
                    objMainLogging.Error("Error on Splash.CheckServerConnectionI: " + ex.Message + " " + ex.StackTrace);
                    bGPRSOK = false;
                }

                if (strCoreService.Contains("127.0.0.1") && strBusinessService.Contains("127.0.0.1"))
                {
                    StaticFields.IsLocal = true;
                }
                else
                {
                    StaticFields.IsLocal = false;
                }

                return true;
            }

            catch (Exception ex)
            {
                objMainLogging.Error("Error on Splash.CheckServerConnection: " + ex.Message + " " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Queries the license service on the business endpoint; any exception, as well as a
        /// missing or invalid key, gives false, which leads to RegistrationNeed unless a
        /// higher-priority result applies.
        /// </summary>
        private bool CheckRegistration()
        {
            try
            {
                string strCoreService = StaticFields.ServiceCoreHostAddress;
                string strBusinessService = StaticFields.ServiceBusinessHostAddress;

                EndpointAddress epAddress = new EndpointAddress(strCoreService);
                EndpointAddress epAddressBusiness = new EndpointAddress(strBusinessService);

                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding businessbinding = new BasicHttpBinding();
                businessbinding.MessageEncoding = WSMessageEncoding.Mtom;
                businessbinding.UseDefaultWebProxy = true;
                businessbinding.TextEncoding = System.Text.Encoding.UTF8;
                businessbinding.MaxBufferSize = 655360;
                businessbinding.MaxReceivedMessageSize = 655360;


                LicenseServiceClient client = new LicenseServiceClient(businessbinding, epAddressBusiness);

                var strReg = client.GetRegistrationKeyOfDb();
                var strLicence = client.GetLicenseCodeOfDB();

                // All three conditions must hold: a non-empty registration key, a non-empty
                // license code, and License.ValidRegistration accepting the pair.
                if (!String.IsNullOrEmpty(strReg) && !String.IsNullOrEmpty(strLicence) && (Pelvotra.M1.Core.License.ValidRegistration(strLicence, strReg)))
                {
                    return true;
                }
                else
                { 
                    return false;
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Error on Splash.CheckRegistration: " + ex.Message + " " + ex.StackTrace);
                return false;
            }
        }

        public bool CheckFirstRun()
        {
            // Boolean.Parse accepts "true" or "false" in any case, with surrounding white space; a
            // missing key makes ToString throw before parsing.
            return Boolean.Parse(ConfigurationManager.AppSettings["isfirstrun"].ToString());
        }

        private void CheckAndRunServiceIfLocallyInstalled()
        {
        }

        /// <summary>
        /// Must run on the UI thread; worker code reaches it through CallUpdateStatusString.
        /// </summary>
        private void SetStringStatus(string sStatusText)
        {
            lblLoading.Text = sStatusText;
        }
        #endregion

        #region "UpdateChecks"

        /// <summary>
        /// Returns true only when the downloaded list text differs from the local
        /// Languages/lang.List.xml and also parses as XML; a read, network or parse failure is
        /// logged and gives false.
        /// </summary>
        private bool CheckForLanguageUpdates()
        {
            try
            {
                string szFullPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string szLangResourcesPath = Path.Combine(szFullPath, "Languages");
                string szRemoteXMLPath = Path.Combine(szLangResourcesPath, "lang.List.xml");
                StreamReader str = new StreamReader(File.OpenRead(szRemoteXMLPath));
                string szLocalXML = str.ReadToEnd();
                str.Close();
                // The remote path includes the executing assembly's full version, so each client
                // build compares against its own list.
                string szDestUrl = Path.Combine(ConfigurationManager.AppSettings["updateserver"].ToString(), "Client/languages/" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "/lang.List.xml");
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(szDestUrl);
                req.Proxy = Utilities.GetProxy(req);
                req.Timeout = 20;

                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                StreamReader sr = new StreamReader(resp.GetResponseStream());
                string fileList = sr.ReadToEnd();
                sr.Close();

                if (szLocalXML != fileList)
                {
                    XmlDocument xdFile = new XmlDocument();
                    xdFile.LoadXml(fileList);

                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Error on Splash.CheckForLanguageUpdates: " + ex.Message + " " + ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Runs on the worker thread and appends to StaticFields.LoadedLFs without clearing it, so
        /// calling it twice adds the files again.
        /// </summary>
        private void LoadLF()
        {
            string szFullPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string szLangResourcesPath = Path.Combine(szFullPath, "LF");

            DirectoryInfo dif = new DirectoryInfo(szLangResourcesPath);
            // A missing LF folder makes GetFiles throw here, outside the per-file catch, which
            // ends DoWork.
            FileInfo[] fia = dif.GetFiles("*.lf");
            for (int i = 0; i < fia.Length; i++)
            {
                // Each file is wrapped on its own, so one bad .lf file is logged and skipped while
                // the rest still load.
                try
                {
                    StaticFields.LoadedLFs.Add(new LanguageFile(fia[i].FullName));
                }
                catch (Exception ex)
                {
                    objMainLogging.Error("Error on Splash.LoadLF: " + ex.Message + " " + ex.StackTrace);
                }
            }
        }

        private void ShowUpdateLabel()
        {
            // FindResource throws when no dictionary supplies "CheckingUpdate"; it touches
            // lblLoading, so it must run on the UI thread.
            lblLoading.Text = this.FindResource("CheckingUpdate").ToString();
        }

        private bool CheckForSystemUpdate()
        {
            return false;
        }
        #endregion

    }
}
