/*
 * Backs a settings window that loads the client's language, map, inactivity, measurement, sound,
 * server-connection and SMTP options into its controls from StaticFields and the executable's
 * appSettings, then writes them back when OK is pressed. Several checkbox handlers write to
 * StaticFields at once, while combo and text choices wait in private fields or controls until
 * h_btnOK_Click copies them into StaticFields. SaveOtherSettings then writes StaticFields to the
 * exe configuration file. When the server or GPRS endpoint text differs from the stored values,
 * SaveServerConnection writes the new endpoint and the application restarts. SMTP values are kept
 * as one semicolon-joined global setting, sent through SystemServiceClient.
 */
using System.Collections;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media;
using System.ServiceModel.Channels;
using System.Text;
using System.Windows.Resources;
using System.Xml.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GMap.NET;
using GMap.NET.MapProviders;
using Pelvotra.M1.Core;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for ApplicationSettings.xaml
    /// </summary>
    public partial class ApplicationSettings : Window
    {
        #region Declarations
        /// <summary>
        /// Resource file name of the language picked in cboLanguageList. OK stores it in
        /// StaticFields.LanguageSelected and in the "language" app setting. It stays null until
        /// h_cboLanguage_SelectionChanged runs.
        /// </summary>
        private string sSelectedLanguage;
        /// <summary>
        /// Languages built from the XAML files in the Languages folder and bound as the combo's
        /// item source. FillLanguageCombo appends to this list rather than replacing it.
        /// </summary>
        List<Language> langs = new List<Language>();
        /// <summary>
        /// Map access mode chosen in cboMapModeType, starting as ServerAndCache. OK copies it into
        /// StaticFields.MapAccessMode.
        /// </summary>
        private AccessMode _accessmode = AccessMode.ServerAndCache;
        /// <summary>
        /// Read from StaticFields.MapProvider on load and written back unchanged on OK. No handler
        /// in this class assigns it.
        /// </summary>
        private GMapProvider _mapprovider;
        /// <summary>
        /// Base provider chosen either in cboMapType or, by Id, in the custom map tiles dialog. OK
        /// stores it as StaticFields.MapBaseProvider.
        /// </summary>
        private GMapProvider _mapbaseprovider;

        /// <summary>
        /// The custom tile folder, show-base-map flag and base provider Id are seeded from
        /// StaticFields on load. They are replaced when the custom map tiles dialog returns true,
        /// and the first two are written back on OK.
        /// </summary>
        private string sCustomMapTileLocation = string.Empty;
        private bool bShowBaseMap = true;
        private string sMapBasedID = string.Empty;
        /// <summary>
        /// Address texts restored into the address boxes when the local-connection box is cleared.
        /// sOLDIp starts as the loaded server address.
        /// </summary>
        private string sOLDIp = string.Empty;
        private string sOLDIPGprs = string.Empty;

        /// <summary>
        /// Replaced by a fresh dialog on every custom map settings click, so each dialog starts
        /// from StaticFields rather than from the previous dialog's values.
        /// </summary>
        CustomLocalMapTilesSettings customMapSettings = new CustomLocalMapTilesSettings();
        #endregion

        #region Constructor
        public ApplicationSettings()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        void h_rdbConnectionOptions_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Loads the chosen language's XAML resource dictionary from the Languages folder beside
        /// the assembly and swaps it into this window's merged dictionaries, so resources looked up
        /// from this window resolve against the new strings. Nothing happens if the file is
        /// missing. The application-wide language changes only when OK stores sSelectedLanguage.
        /// </summary>
        void h_cboLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string executablePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string resourcesPath = Path.Combine(executablePath, "Languages");
            sSelectedLanguage = ((Pelvotra.M1.Configuration.Language)cboLanguageList.SelectedItem).ResourceFile;
            if (File.Exists(Path.Combine(resourcesPath, sSelectedLanguage)))
            {
                using (StreamReader reader = new StreamReader(File.OpenRead(Path.Combine(resourcesPath, sSelectedLanguage))))
                {
                    ResourceDictionary selectedLanguageDictionary = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(reader.BaseStream);
                    // Gives the loaded dictionary a site-of-origin pack URI under languages/ so
                    // that its Source can be tested when a later selection replaces it.
                    selectedLanguageDictionary.Source = new Uri(String.Concat(String.Format(@"pack://siteoforigin:,,,/languages/{0}", sSelectedLanguage)));
                    // Drops earlier dictionaries whose Source contains "lang." before adding the
                    // new one. The new dictionary is parsed first, so a malformed file throws
                    // before anything is removed.
                    for (int i = 0; i < this.Resources.MergedDictionaries.Count; i++)
                    {
                        ResourceDictionary tmpDic = this.Resources.MergedDictionaries[i];
                        if (tmpDic.Source.ToString().Contains("lang."))
                        {
                            this.Resources.MergedDictionaries.Remove(tmpDic);
                        }
                    }
                    this.Resources.MergedDictionaries.Add(selectedLanguageDictionary);
                }
            }
        }

        void h_txtRemoteMachine_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Reads every *.xaml file in the Languages folder as a resource dictionary and turns its
        /// LangVersion, LangCode and LangDesc entries into a Language whose ResourceFile is the
        /// bare file name. Each file must define all three keys, since the indexer result is
        /// dereferenced with ToString. The combo shows Description and yields Code as its selected
        /// value. It preselects the entry whose file name equals StaticFields.LanguageSelected;
        /// with no match nothing is selected.
        /// </summary>
        private void FillLanguageCombo()
        {
            string executablePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string resourcesPath = Path.Combine(executablePath, "Languages");

            DirectoryInfo langFolder = new DirectoryInfo(resourcesPath);

            foreach (var lang in langFolder.GetFiles("*.xaml"))
            {
                using (StreamReader reader = new StreamReader(File.OpenRead(lang.FullName)))
                {
                    ResourceDictionary selectedLanguageDictionary = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(reader.BaseStream);
                    Language l = new Language();
                    l.Version = selectedLanguageDictionary["LangVersion"].ToString();
                    l.Code = selectedLanguageDictionary["LangCode"].ToString();
                    l.Description = selectedLanguageDictionary["LangDesc"].ToString();
                    l.ResourceFile = lang.Name;
                    langs.Add(l);
                    reader.Close();
                }
            }
            cboLanguageList.DisplayMemberPath = "Description";
            cboLanguageList.SelectedValuePath = "Code";
            cboLanguageList.ItemsSource = langs;
            string currentLangSelected = StaticFields.LanguageSelected;
            Language _selected = langs.Where(l => l.ResourceFile == currentLangSelected).FirstOrDefault();
            if (_selected != null)
            {
                cboLanguageList.SelectedItem = _selected;
            }
        }

        /// <summary>
        /// Offers two tabs keyed 1 and 2, with localized captions from window resources.
        /// SelectedValuePath Key makes SelectedValue the int key, which OK parses into
        /// StaticFields.TabShown. SaveOtherSettings turns that into showtmtab True only for key 1.
        /// FindResource throws if a caption key is absent.
        /// </summary>
        private void FillTabShown()
        {
            try
            {
                Hashtable viewTabMode = new Hashtable
            {
                {1,this.FindResource("Pelvotra")},
                {2,this.FindResource("Assets")}
            };
                cboTabShown.ItemsSource = viewTabMode;
                cboTabShown.DisplayMemberPath = "Value";
                cboTabShown.SelectedValuePath = "Key";
                cboTabShown.SelectedValue = StaticFields.TabShown;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Uses the keys 0 ServerOnly, 1 ServerAndCache and 2 CacheOnly. The same numbers appear in
        /// h_cboMapMode_SelectionChanged and in the mapmode app setting, so all three must change
        /// together. The switch turns the current StaticFields.MapAccessMode into its key; any
        /// other mode leaves the combo unselected.
        /// </summary>
        private void FillMapMode()
        {
            Hashtable viewTabMode = new Hashtable
            {
                {2,this.FindResource("CacheOnly")},
                {1,this.FindResource("ServerAndCache")},
                {0,this.FindResource("ServerOnly")}
            };
            cboMapModeType.ItemsSource = viewTabMode;
            cboMapModeType.DisplayMemberPath = "Value";
            cboMapModeType.SelectedValuePath = "Key";
            switch (StaticFields.MapAccessMode)
            {
                case AccessMode.CacheOnly:
                    cboMapModeType.SelectedValue = 2;
                    break;
                case AccessMode.ServerOnly:
                    cboMapModeType.SelectedValue = 0;
                    break;
                case AccessMode.ServerAndCache:
                    cboMapModeType.SelectedValue = 1;
                    break;
            }
        }
        #endregion       

        #region Events
        /// <summary>
        /// Copies the current state into fields and controls in this order: custom map fields, the
        /// six combos, SMTP tab visibility, connection texts from appSettings, map options, then
        /// SMTP values. A logged user with an Account_ID gets no SMTP tab.
        /// </summary>
        private void h_ApplicationSettings_Loaded(object sender, RoutedEventArgs e)
        {
            sCustomMapTileLocation = StaticFields.CustomMapLocationFolder;
            _mapprovider = StaticFields.MapProvider;
            bShowBaseMap = StaticFields.WithBaseMap;
            if (StaticFields.MapBaseProvider != null)
            {
                sMapBasedID = StaticFields.MapBaseProvider.Id.ToString();
            }

            FillLanguageCombo();
            FillTabShown();
            FillMapMode();
            FillInactivityType();
            FillMeasurement();
            FillSound();

            if (StaticFields.LoggedUser.Account_ID.HasValue)
                tabSMTP.Visibility = Visibility.Collapsed;
            else
                tabSMTP.Visibility = Visibility.Visible;

            txtInactivityValue.Text = StaticFields.InactivityValue.ToString();

            //Settings of
            string serverLocation = ConfigurationManager.AppSettings["serverservicelocation"].ToString();
            // Shows the raw address text saved earlier, not the resolved ipaddresscomm value, so
            // IsServerConnectionChanged compares like with like. Each of these keys must exist, as
            // ToString is called on the lookup result.
            txtIPAddress.Text = ConfigurationManager.AppSettings["ipaddresscomm_raw"].ToString();
            txtCommPort.Text = ConfigurationManager.AppSettings["commport"].ToString();
            txtGPRSPort.Text = ConfigurationManager.AppSettings["gprsport"].ToString();
            txtGprs_IPAddress.Text = ConfigurationManager.AppSettings["gprsserverip_raw"].ToString();
            //Setting for GPRS Enabled
            chkGprsEnabled.IsChecked = StaticFields.GPRSEnabled;
            //Setting for Idle Time For Ignition And Movement Mode
            chkIdleTimeIgnitionAndMovementMode.IsChecked = (StaticFields.IdleTimeIgnitionAndMovementMode == 1) ? true : false;


            // Seeds the value restored if the local-connection box is cleared without having been
            // checked first.
            sOLDIp = txtIPAddress.Text;

            //Settings for Mapping
            txtCacheLocation.Text = StaticFields.MapCacheLocation;
            // Records the language in effect when the window opened. OK later overwrites
            // LanguageSelected but not this value.
            StaticFields.PreviousLanguageSelected = StaticFields.LanguageSelected;

            // Offers only providers whose exact runtime type is one of these six; subclasses do
            // not match. If StaticFields.MapBaseProvider is not among them, nothing is selected.
            cboMapType.ItemsSource = GMapProviders.List.Where<GMapProvider>(t => t.GetType() == typeof(OpenStreetMapProvider) || t.GetType() == typeof(GoogleMapProvider) ||
                                                                             t.GetType() == typeof(OviMapProvider) || t.GetType() == typeof(GoogleSatelliteMapProvider) ||
                                                                             t.GetType() == typeof(GoogleHybridMapProvider) || t.GetType() == typeof(CustomLocalMapTileProvider));
            cboMapType.SelectedItem = StaticFields.MapBaseProvider;

            chkShowLandmarks.IsChecked = StaticFields.ViewLD;
            chkShowZones.IsChecked = StaticFields.ViewZone;
            chkAutoPanAndZoomMarker.IsChecked = StaticFields.AutoZoomReportMap;
            chkEnableBlink.IsChecked = StaticFields.BlinkSelected;
            chkShowGrid.IsChecked = StaticFields.ShowGridLines;

            // SMTP values come from a single semicolon-joined global setting. Five or more fields
            // are read as address;user;password;port;ssl, the format SaveSMTPSettings writes;
            // fewer are read as address;port;ssl. For example, "mail.host;25;False" fills the
            // address and port 25 with SSL off. With no setting, or more than one, only the port
            // is filled, with 25.
            if (StaticFields.SMTPSettings != null && StaticFields.SMTPSettings.Count == 1)
            {
                string[] sValues = StaticFields.SMTPSettings[0].CurrentValue.Split(new char[] { ';' }, StringSplitOptions.None);
                if (sValues.Length >= 5)
                {
                    txtSMTPAddress.Text = sValues[0];
                    txtSMTPUser.Text = sValues[1];
                    txtSMTPPassword.Password = sValues[2];
                    txtSMTPPort.Text = sValues[3];
                    bool bUses3SL = bool.Parse(sValues[4]);
                    chkUseSSL.IsChecked = bUses3SL;
                }
                else
                {
                    txtSMTPAddress.Text = sValues[0];
                    txtSMTPPort.Text = sValues[1];
                    bool bUses3SL = bool.Parse(sValues[2]);
                    chkUseSSL.IsChecked = bUses3SL;
                }
            }
            else
            {
                txtSMTPPort.Text = "25";
            }
        }

        #region OK Events
        /// <summary>
        /// Copies the window's choices into StaticFields first, because SaveOtherSettings writes
        /// the config file from StaticFields, not from the controls. The tab, inactivity type,
        /// measurement and sound combos each need a selection, since their SelectedValue is
        /// converted directly. When the server or GPRS endpoint changed and SaveServerConnection
        /// succeeds, the application is shut down and Application.ResourceAssembly's file is
        /// started again, so the new endpoint is read at startup.
        /// </summary>
        private void h_btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region Map Settings
                StaticFields.MapCacheLocation = txtCacheLocation.Text;
                StaticFields.TabShown = int.Parse(cboTabShown.SelectedValue.ToString());
                StaticFields.LanguageSelected = sSelectedLanguage;
                StaticFields.MapAccessMode = _accessmode;
                StaticFields.MapProvider = _mapprovider;
                //STATIC
                StaticFields.InactivityType = int.Parse(cboInactivityType.SelectedValue.ToString());
                // Non-numeric or empty text keeps the previous inactivity value instead of
                // failing. For example, "12" stores 12, while "" leaves the value unchanged.
                int iInactivityValue;
                if (int.TryParse(txtInactivityValue.Text, out iInactivityValue))
                    StaticFields.InactivityValue = iInactivityValue;
                StaticFields.MeasurementType = int.Parse(cboMeasurement.SelectedValue.ToString());
                StaticFields.SoundAlarm = cboSound.SelectedValue.ToString();
                StaticFields.CustomMapLocationFolder = sCustomMapTileLocation;
                StaticFields.MapBaseProvider = _mapbaseprovider;
                StaticFields.WithBaseMap = bShowBaseMap;
                SaveOtherSettings();
                #endregion
                if (IsServerConnectionChanged())
                {
                    if (SaveServerConnection())
                    {
                        System.Windows.Application.Current.Shutdown();
                        Process.Start(System.Windows.Application.ResourceAssembly.Location);
                    }
                }
                SaveSMTPSettings();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            this.Close();
        }

        /// <summary>
        /// The custom settings button appears only for CustomLocalMapTileProvider; Hidden keeps its
        /// layout space. The selection becomes the pending base provider. SelectedItem must be
        /// non-null here, as it is cast and dereferenced.
        /// </summary>
        private void h_cboMapType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((GMapProvider)cboMapType.SelectedItem).GetType() != typeof(CustomLocalMapTileProvider))
            {
                btnCustomMapSettings.Visibility = Visibility.Hidden;
            }
            else
            {
                btnCustomMapSettings.Visibility = Visibility.Visible;
            }
            _mapbaseprovider = (GMapProvider)cboMapType.SelectedItem;
        }

        /// <summary>
        /// Maps the int key back to an AccessMode, using the numbering from FillMapMode. A null
        /// selection or an unknown key leaves _accessmode as it was.
        /// </summary>
        private void h_cboMapMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboMapModeType.SelectedValue != null)
            {
                int iNameModeType = (int)cboMapModeType.SelectedValue;
                switch (iNameModeType)
                {
                    case 0:
                        _accessmode = AccessMode.ServerOnly;
                        return;
                    case 1:
                        _accessmode = AccessMode.ServerAndCache;
                        return;
                    case 2:
                        _accessmode = AccessMode.CacheOnly;
                        return;
                }
            }
        }
        #endregion

        /// <summary>
        /// Opens in the stored cache folder, not the folder in the text box. A confirmed path
        /// always ends with a backslash: C:\Tiles becomes C:\Tiles\, while C:\ stays as it is.
        /// </summary>
        private void h_btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog1.SelectedPath = StaticFields.MapCacheLocation;
            System.Windows.Forms.DialogResult result = folderBrowserDialog1.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                if (folderBrowserDialog1.SelectedPath.EndsWith(@"\"))
                {
                    txtCacheLocation.Text = folderBrowserDialog1.SelectedPath;
                }
                else
                {
                    txtCacheLocation.Text = folderBrowserDialog1.SelectedPath + @"\";
                }
            }
        }

        /// <summary>
        /// Deletes each subfolder of the folder in txtCacheLocation recursively, leaving files that
        /// sit directly in that folder. A failure on one subfolder is swallowed so the rest are
        /// still tried. The folder itself must exist, as GetDirectories runs outside the try.
        /// </summary>
        private void h_btnClearCache_Click(object sender, RoutedEventArgs e)
        {
            DirectoryInfo DownloadCachePath = new DirectoryInfo(txtCacheLocation.Text);
            DirectoryInfo[] dirs = DownloadCachePath.GetDirectories();
            for (int i = 0; i < dirs.Length; i++)
            {
                try
                {
                    // delete
                    dirs[i].Delete(true);
                }
                catch (Exception)
                {

                }
            }
        }

        private bool IsServerConnectionChanged()
        {
            string currentLoatiion = String.Format("http://{0}:{1}/", ConfigurationManager.AppSettings["ipaddresscomm_raw"].ToString(), ConfigurationManager.AppSettings["commport"].ToString());
            string newLocation = string.Empty;
            newLocation = String.Format("http://{0}:{1}/", txtIPAddress.Text, txtCommPort.Text); ;
            string currentGprs = String.Format("{0}:{1}", ConfigurationManager.AppSettings["gprsserverip_raw"].ToString(), ConfigurationManager.AppSettings["gprsport"].ToString());
            string newGprs = String.Format("{0}:{1}", txtGprs_IPAddress.Text, txtGPRSPort.Text);
            if (currentLoatiion.ToUpper() != newLocation.ToUpper() || currentGprs.ToUpper() != newGprs.ToUpper())
                return true;
            else
                return false;
        }

        /// <summary>
        /// Opens the executable configuration of the executing assembly, replaces each key with the
        /// current StaticFields value, then saves once. Remove precedes every Add because Add on an
        /// existing key in this collection appends to the value instead of replacing it. Any
        /// failure shows a message and is not rethrown, so OK carries on.
        /// </summary>
        private void SaveOtherSettings()
        {
            try
            {
                string executablePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string parentFolder = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
                string appConfigPath = Path.Combine(executablePath, parentFolder + ".config");
                System.Configuration.Configuration appconfig = ConfigurationManager.OpenExeConfiguration(Path.Combine(executablePath, parentFolder));

                // showtmtab is True only when tab key 1 was chosen.
                appconfig.AppSettings.Settings.Remove("showtmtab");
                appconfig.AppSettings.Settings.Add("showtmtab", (StaticFields.TabShown == 1 ? true.ToString() : false.ToString()));

                // maptype is rewritten only when a base provider exists. mapbaseprovider below
                // becomes an empty string in that case.
                if (StaticFields.MapBaseProvider != null)
                {
                    appconfig.AppSettings.Settings.Remove("maptype");
                    appconfig.AppSettings.Settings.Add("maptype", StaticFields.MapBaseProvider.Id.ToString());
                }
                // Uses the same 0/1/2 numbering as FillMapMode. An unlisted mode leaves mapmode
                // absent after the Remove.
                appconfig.AppSettings.Settings.Remove("mapmode");
                switch (StaticFields.MapAccessMode)
                {
                    case AccessMode.ServerOnly:
                        appconfig.AppSettings.Settings.Add("mapmode", "0");
                        break;
                    case AccessMode.ServerAndCache:
                        appconfig.AppSettings.Settings.Add("mapmode", "1");
                        break;
                    case AccessMode.CacheOnly:
                        appconfig.AppSettings.Settings.Add("mapmode", "2");
                        break;
                }
                appconfig.AppSettings.Settings.Remove("mapbaseprovider");
                if (StaticFields.MapBaseProvider != null)
                {
                    appconfig.AppSettings.Settings.Add("mapbaseprovider", StaticFields.MapBaseProvider.Id.ToString());
                }
                else
                {
                    appconfig.AppSettings.Settings.Add("mapbaseprovider", string.Empty);
                }
                appconfig.AppSettings.Settings.Remove("custommaptilesfolder");
                appconfig.AppSettings.Settings.Add("custommaptilesfolder", StaticFields.CustomMapLocationFolder);
                appconfig.AppSettings.Settings.Remove("showbasemap");
                appconfig.AppSettings.Settings.Add("showbasemap", StaticFields.WithBaseMap.ToString());
                appconfig.AppSettings.Settings.Remove("mapcache");
                appconfig.AppSettings.Settings.Add("mapcache", StaticFields.MapCacheLocation);
                appconfig.AppSettings.Settings.Remove("inactivetype");
                appconfig.AppSettings.Settings.Add("inactivetype", StaticFields.InactivityType.ToString());
                appconfig.AppSettings.Settings.Remove("inactivevalue");
                appconfig.AppSettings.Settings.Add("inactivevalue", StaticFields.InactivityValue.ToString());
                appconfig.AppSettings.Settings.Remove("measuretype");
                appconfig.AppSettings.Settings.Add("measuretype", StaticFields.MeasurementType.ToString());
                appconfig.AppSettings.Settings.Remove("alarmsound");
                appconfig.AppSettings.Settings.Add("alarmsound", StaticFields.SoundAlarm);
                appconfig.AppSettings.Settings.Remove("viewzones");
                appconfig.AppSettings.Settings.Add("viewzones", StaticFields.ViewZone.ToString());
                appconfig.AppSettings.Settings.Remove("viewld");
                appconfig.AppSettings.Settings.Add("viewld", StaticFields.ViewLD.ToString());
                appconfig.AppSettings.Settings.Remove("language");
                appconfig.AppSettings.Settings.Add("language", sSelectedLanguage);

                appconfig.AppSettings.Settings.Remove("gprsenabled");
                appconfig.AppSettings.Settings.Add("gprsenabled", StaticFields.GPRSEnabled ? "1" : "0");

                appconfig.AppSettings.Settings.Remove("autopanandzoom");
                appconfig.AppSettings.Settings.Add("autopanandzoom", StaticFields.AutoZoomReportMap.ToString());
                appconfig.AppSettings.Settings.Remove("mapshowgrid");
                appconfig.AppSettings.Settings.Add("mapshowgrid", StaticFields.ShowGridLines.ToString());
                appconfig.AppSettings.Settings.Remove("blinkselectedreport");
                appconfig.AppSettings.Settings.Add("blinkselectedreport", StaticFields.BlinkSelected.ToString());

                // Both summary modes are stored as "1" or "0". The idle-time checkbox handlers set
                // them together.
                appconfig.AppSettings.Settings.Remove("idletimesummarymode");
                if (StaticFields.IdleTimeIgnitionAndMovementMode == 1)
                {
                    appconfig.AppSettings.Settings.Add("idletimesummarymode", "1");
                }
                else
                {
                    appconfig.AppSettings.Settings.Add("idletimesummarymode", "0");
                }
                appconfig.AppSettings.Settings.Remove("speedsummarymode");
                if (StaticFields.SpeedMovementMode == 1)
                {
                    appconfig.AppSettings.Settings.Add("speedsummarymode", "1");
                }
                else
                {
                    appconfig.AppSettings.Settings.Add("speedsummarymode", "0");
                }
                appconfig.Save();

            }
            catch (Exception)
            {
                MessageBox.Show(string.Format("Unable to save configuration file. Please contact your system administrator."),
                                "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Fills default ports, resolves the typed server address, and writes
        /// serverservicelocation, the raw and resolved addresses and the GPRS settings. It returns
        /// false without writing when resolution yields null, which skips the restart in
        /// h_btnOK_Click. On any exception it shows a message, sets DialogResult to false and
        /// returns false.
        /// </summary>
        private bool SaveServerConnection()
        {

            try
            {
                string serverLocation = @"http://localhost:8080/";
                // An empty port becomes 8080, and an empty visible GPRS port becomes 9566, before
                // the URL is built.
                if (txtCommPort.Text.Length <= 0)
                    txtCommPort.Text = "8080";
                if (txtGPRSPort.IsVisible)
                    if (txtGPRSPort.Text.Length <= 0)
                        txtGPRSPort.Text = "9566";

                IPAddress address = NetUtilities.ResolveIp(txtIPAddress.Text);
                if (address == null)
                {
                    MessageBox.Show(this, this.FindResource("InvalidIP").ToString(), this.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
                if (address.ToString() == IPAddress.Loopback.ToString())
                {
                    serverLocation = String.Format("http://{0}:{1}/",
                                       "localhost", txtCommPort.Text);
                }
                else
                {
                    serverLocation = String.Format("http://{0}:{1}/",
                                    address.ToString(), txtCommPort.Text);
                }

                string executablePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string parentFolder = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
                string appConfigPath = Path.Combine(executablePath, parentFolder + ".config");
                System.Configuration.Configuration appconfig = ConfigurationManager.OpenExeConfiguration(Path.Combine(executablePath, parentFolder));

                appconfig.AppSettings.Settings.Remove("serverservicelocation");
                appconfig.AppSettings.Settings.Add("serverservicelocation", serverLocation);

                appconfig.AppSettings.Settings.Remove("isfirstrun");
                appconfig.AppSettings.Settings.Add("isfirstrun", "false");

                // ipaddresscomm keeps the resolved address and ipaddresscomm_raw keeps the typed
                // text, which the window shows and compares on the next open.
                appconfig.AppSettings.Settings.Remove("ipaddresscomm");
                appconfig.AppSettings.Settings.Remove("ipaddresscomm_raw");
                appconfig.AppSettings.Settings.Add("ipaddresscomm", address.ToString());
                appconfig.AppSettings.Settings.Add("ipaddresscomm_raw", txtIPAddress.Text);

                appconfig.AppSettings.Settings.Remove("gprsserverip_raw");
                // A hidden GPRS address box stores loopback instead of its text. With GPRS
                // disabled, the port is stored as 9566 whatever the box holds.
                if (txtGprs_IPAddress.IsVisible)
                {
                    appconfig.AppSettings.Settings.Add("gprsserverip_raw", txtGprs_IPAddress.Text);
                }
                else
                {
                    appconfig.AppSettings.Settings.Add("gprsserverip_raw", "127.0.0.1");
                }
                appconfig.AppSettings.Settings.Remove("gprsport");
                if (StaticFields.GPRSEnabled)
                {
                    appconfig.AppSettings.Settings.Add("gprsport", txtGPRSPort.Text);
                }
                else
                {
                    appconfig.AppSettings.Settings.Add("gprsport", "9566");
                }

                appconfig.AppSettings.Settings.Remove("isfirstrun");
                appconfig.AppSettings.Settings.Add("isfirstrun", "false");

                appconfig.Save();
            }
            catch (Exception)
            {
                MessageBox.Show(string.Format("Unable to save configuration file. Please contact your system administrator."),
                                "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.DialogResult = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keys are 0 minutes, 1 hours and 2 days. OK parses the chosen key into
        /// StaticFields.InactivityType, which SaveOtherSettings stores as inactivetype.
        /// </summary>
        private void FillInactivityType()
        {
            Hashtable viewTabMode = new Hashtable
            {
                {2,this.FindResource("Days")},
                {1,this.FindResource("Hours")},
                {0,this.FindResource("Minutes")}
            };
            cboInactivityType.ItemsSource = viewTabMode;
            cboInactivityType.DisplayMemberPath = "Value";
            cboInactivityType.SelectedValuePath = "Key";
            cboInactivityType.SelectedValue = StaticFields.InactivityType;
        }

        /// <summary>
        /// Keys 0 meters, 1 kilometers and 2 miles feed StaticFields.MeasurementType and the
        /// measuretype setting in the same way.
        /// </summary>
        private void FillMeasurement()
        {

            Hashtable viewTabMode = new Hashtable
            {
                {2,this.FindResource("miles")},
                {1,this.FindResource("kilometers")},
                {0,this.FindResource("meters")}
            };
            cboMeasurement.ItemsSource = viewTabMode;
            cboMeasurement.DisplayMemberPath = "Value";
            cboMeasurement.SelectedValuePath = "Key";
            cboMeasurement.SelectedValue = StaticFields.MeasurementType;

        }

        /// <summary>
        /// Numbers each file in the Sound folder beside the entry assembly from 0 and adds none
        /// after the last. For example, two files a.wav and b.wav give 0 a.wav, 1 b.wav, 2 none.
        /// Selection is by Value, so StaticFields.SoundAlarm holds a file name or none. A stored
        /// name no longer in the folder leaves nothing selected, and the folder must exist.
        /// </summary>
        private void FillSound()
        {
            Hashtable viewTabMode = new Hashtable();
            string executablePath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            string soundPath = Path.Combine(executablePath, "Sound");
            DirectoryInfo langFolder = new DirectoryInfo(soundPath);
            FileInfo[] soundFiles = langFolder.GetFiles();
            int iCount = 0;
            foreach (FileInfo fileItem in soundFiles)
            {
                viewTabMode.Add(iCount, fileItem.Name);
                iCount += 1;
            }
            viewTabMode.Add(iCount, "none");
            cboSound.ItemsSource = viewTabMode;
            cboSound.DisplayMemberPath = "Value";
            cboSound.SelectedValuePath = "Value";
            cboSound.SelectedValue = StaticFields.SoundAlarm;
        }

        /// <summary>
        /// Closes without running the OK path. The checkbox handlers have already written their
        /// values into StaticFields, and those values stay in memory; they reach the config file
        /// only when a later save runs.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Points the first MediaTimeline of the sbMediaPlay storyboard at the chosen file under
        /// the site-of-origin sound folder. With no selection it falls back to the stored alarm. It
        /// only sets the source and does not begin the storyboard.
        /// </summary>
        private void h_cboSound_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboSound.SelectedValue != null)
            {
                Storyboard sb = (Storyboard)FindName("sbMediaPlay");
                MediaTimeline mt = (MediaTimeline)sb.Children[0];
                mt.Source = new Uri(@"pack://siteoforigin:,,,/sound/" + cboSound.SelectedValue.ToString(), UriKind.RelativeOrAbsolute);
            }
            else
            {
                Storyboard sb = (Storyboard)FindName("sbMediaPlay");
                MediaTimeline mt = (MediaTimeline)sb.Children[0];
                mt.Source = new Uri(@"pack://siteoforigin:,,,/sound/" + StaticFields.SoundAlarm, UriKind.RelativeOrAbsolute);
            }
        }

        /// <summary>
        /// The zone and landmark boxes each have Checked and Unchecked handlers that copy IsChecked
        /// straight into StaticFields, without waiting for OK.
        /// </summary>
        private void h_chkShowZones_Checked(object sender, RoutedEventArgs e)
        {
            StaticFields.ViewZone = (bool)chkShowZones.IsChecked;
        }

        private void h_chkShowZones_Unchecked(object sender, RoutedEventArgs e)
        {
            StaticFields.ViewZone = (bool)chkShowZones.IsChecked;
        }

        private void h_chkShowLD_Unchecked(object sender, RoutedEventArgs e)
        {
            StaticFields.ViewLD = (bool)chkShowLandmarks.IsChecked;
        }

        /// <summary>
        /// Reads IsChecked rather than assuming true, so the stored value always matches the box.
        /// </summary>
        private void h_chkAutoPanAndZoom_Checked(object sender, RoutedEventArgs e)
        {
            StaticFields.AutoZoomReportMap = (bool)chkAutoPanAndZoomMarker.IsChecked;
        }

        /// <summary>
        /// With an address entered, updates the first SMTP global setting or creates a Custom one,
        /// in the five-field address;user;password;port;ssl format that the Loaded handler parses,
        /// where ssl is True or False. It then sends that setting through SystemServiceClient at
        /// StaticFields.ServiceCoreHostAddress and reloads the SMTP list from the service, so
        /// StaticFields reflects what the server stored. With an empty address, the existing
        /// setting is sent unchanged. Errors are shown with their message, not rethrown.
        /// </summary>
        private void SaveSMTPSettings()
        {
            try
            {
                if (txtSMTPAddress.Text.Length > 0)
                {
                    if (StaticFields.SMTPSettings != null && StaticFields.SMTPSettings.Count > 0)
                    {
                        StaticFields.SMTPSettings[0].CurrentValue = txtSMTPAddress.Text + ";" + txtSMTPUser.Text + ";" + txtSMTPPassword.Password + ";" + txtSMTPPort.Text + ";" + chkUseSSL.IsChecked.ToString();
                    }
                    else
                    {
                        GlobalSetting gs = new GlobalSetting();
                        gs.AppSettingsType = (int)SettingsApplicationType.SMTPSettings;
                        gs.AppSettingsValue = (int)SMTPSettings.Custom;
                        gs.CurrentValue = txtSMTPAddress.Text + ";" + txtSMTPUser.Text + ";" + txtSMTPPassword.Password + ";" + txtSMTPPort.Text + ";" + chkUseSSL.IsChecked.ToString();
                        StaticFields.SMTPSettings.Add(gs);

                    }
                }
                EndpointAddress ep = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                var basicHttpbinding = new BasicHttpBinding();
                basicHttpbinding.MessageEncoding = WSMessageEncoding.Mtom;
                basicHttpbinding.UseDefaultWebProxy = true;
                basicHttpbinding.TextEncoding = Encoding.UTF8;
                // In buffered transfer mode, BasicHttpBinding requires MaxBufferSize to equal
                // MaxReceivedMessageSize, so both are set to Int32.MaxValue.
                basicHttpbinding.MaxBufferSize = Int32.MaxValue;
                basicHttpbinding.MaxReceivedMessageSize = 2147483647;

                SystemServiceClient systemService = new SystemServiceClient(basicHttpbinding, ep);
                if (StaticFields.SMTPSettings != null && StaticFields.SMTPSettings.Count > 0)
                    systemService.UpdateGlobalSettings(StaticFields.SMTPSettings[0], DateTime.Now);
                else
                    systemService.InsertGlobalSettings(StaticFields.SMTPSettings[0], DateTime.Now);

                StaticFields.SMTPSettings = systemService.GetGlobalSettings((int)SettingsApplicationType.SMTPSettings, DateTime.Now).ToList();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to save the SMTP settings. " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void h_chkBlinkEnable_Checked(object sender, RoutedEventArgs e)
        {
            StaticFields.BlinkSelected = (bool)chkEnableBlink.IsChecked;
        }

        private void h_chkShowGrid_Checked(object sender, RoutedEventArgs e)
        {
            StaticFields.ShowGridLines = (bool)chkShowGrid.IsChecked;
        }

        private void h_chkShowLD_Checked(object sender, RoutedEventArgs e)
        {
            StaticFields.ViewLD = (bool)chkShowLandmarks.IsChecked;
        }

        /// <summary>
        /// Seeds the dialog from StaticFields, using the main provider's Id as the base map when no
        /// base provider is set. Only a true dialog result copies its values back. The base map Id
        /// is then matched case-insensitively against every GMap provider's Id; no match or an
        /// empty Id leaves the pending base provider unchanged. The new values reach StaticFields
        /// only when OK is pressed in this window.
        /// </summary>
        private void h_btnCustomMapSettings_Click(object sender, RoutedEventArgs e)
        {
            customMapSettings = new CustomLocalMapTilesSettings();
            customMapSettings.MapTilesFolder = StaticFields.CustomMapLocationFolder;
            customMapSettings.ShowBaseMap = StaticFields.WithBaseMap;
            if (StaticFields.MapBaseProvider != null)
            {
                customMapSettings.BaseMap = StaticFields.MapBaseProvider.Id.ToString();
            }
            else
            {
                customMapSettings.BaseMap = StaticFields.MapProvider.Id.ToString();
            }
            customMapSettings.Owner = this;
            if (customMapSettings.ShowDialog().Value)
            {
                sCustomMapTileLocation = customMapSettings.MapTilesFolder;
                bShowBaseMap = customMapSettings.ShowBaseMap;
                sMapBasedID = customMapSettings.BaseMap;
                if (sMapBasedID != string.Empty)
                {
                    foreach (var provider in GMapProviders.List)
                    {
                        if (provider.Id.ToString().ToUpper() == sMapBasedID.ToUpper())
                        {
                            _mapbaseprovider = provider;
                            break;
                        }
                    }
                }
            }
        }

        private void h_chkIsLocal_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void h_txtIPAddress_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Rejects typed input that is not all numeric by marking it handled. OK still uses
        /// TryParse on the text.
        /// </summary>
        private void h_txtInactivityValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Utilities.AreAllValidNumericChars(e.Text);
            base.OnPreviewTextInput(e);
        }

        private void h_chkLocalConn_Checked(object sender, RoutedEventArgs e)
        {
            if (chkLocalConn.IsChecked.Value)
            {
                sOLDIp = txtIPAddress.Text;
                sOLDIPGprs = txtGprs_IPAddress.Text;
                txtIPAddress.Text = "127.0.0.1";
                txtGprs_IPAddress.Text = "127.0.0.1";

            }
            else
            {
                txtIPAddress.Text = sOLDIp;
                txtGprs_IPAddress.Text = sOLDIPGprs;
            }
        }

        /// <summary>
        /// Writes straight to StaticFields, so SaveServerConnection, which runs later on OK, sees
        /// the new GPRS flag when choosing the stored port.
        /// </summary>
        private void h_chkGPRSEnabled_Checked(object sender, RoutedEventArgs e)
        {
            StaticFields.GPRSEnabled = (bool)chkGprsEnabled.IsChecked;
        }

        /// <summary>
        /// Keeps the two summary modes equal. SaveOtherSettings stores them as idletimesummarymode
        /// and speedsummarymode.
        /// </summary>
        private void h_chkIdleTimeIgnitionAndMovementMode_Checked(object sender, RoutedEventArgs e)
        {
            StaticFields.IdleTimeIgnitionAndMovementMode = 1;
            //Keep Speed Movement Mode and Ignition Idle Time modes same
            StaticFields.SpeedMovementMode = 1;
        }

        private void h_chkIdleTimeIgnitionAndMovementMode_Unchecked(object sender, RoutedEventArgs e)
        {
            StaticFields.IdleTimeIgnitionAndMovementMode = 0;
            //Keep Speed Movement Mode and Ignition Idle Time modes same
            StaticFields.SpeedMovementMode = 0;
        }
        #endregion

        #region Struct
        #endregion
    }
}
