/*
 * Downloads language files into the application's Languages folder while showing a label and
 * progress bar. On load, the window starts a BackgroundWorker whose DoWork sets bUpdated, builds
 * the file list with GetLanguageUpdates, and passes it to DownloadUpdates through sFileUpdates.
 * GetLanguageUpdates compares the local lang.List.xml with the server's list for the running
 * assembly's version. Progress and label changes are sent to the UI thread through the Dispatcher.
 * The window closes when the worker completes, and callers read IsUpdateOk afterwards to learn
 * whether an error cleared bUpdated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Xml;
using Path = System.IO.Path;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for DownloadProgress.xaml
    /// </summary>
    public partial class DownloadProgress : Window
    {
        /// <summary>
        /// URLs to fetch, written on the worker thread by GetLanguageUpdates and read by
        /// DownloadUpdates; null when the list step fails or finds no server list root.
        /// </summary>
        string[] sFileUpdates;
        BackgroundWorker bwDownloadWorker;
        /// <summary>
        /// Set true at the start of each run and cleared by any caught error in listing or
        /// downloading, or by a worker error.
        /// </summary>
        bool bUpdated;


        public DownloadProgress()
        {
            InitializeComponent();
        }

        public bool IsUpdateOk { get { return bUpdated; } }

        private void DownloadUpdates()
        {
            try
            {
                double nCount = 0;

                // Each URL is saved under Languages with its last path segment as file name,
                // overwriting any existing file. The first failure stops the remaining downloads,
                // shows one message and clears bUpdated, and files already written stay.
                foreach (string s in sFileUpdates)
                {
                    // Controls belong to the UI thread, so label and progress changes go through
                    // Invoke, which blocks the worker until the UI applies them.
                    this.Dispatcher.Invoke(new Action<string>(SetLabel), string.Format("Downloading file: {0}", s));

                    #region Server

                    string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    string sLanguages = Path.Combine(sPath, "Languages");
                    HttpWebRequest hwrReqServer = (HttpWebRequest)HttpWebRequest.Create(s);
                    // Download Proxy information
                    hwrReqServer.Proxy = Utilities.GetProxy(hwrReqServer);

                    using (HttpWebResponse hwrResServer = (HttpWebResponse)hwrReqServer.GetResponse())
                    using (StreamReader srResponseServer = new StreamReader(hwrResServer.GetResponseStream()))
                    using (StreamWriter swLocalWriter = new StreamWriter(Path.Combine(sLanguages, Path.GetFileName(s)), false))
                    {
                        // Content is decoded as text and rewritten with the writer's default
                        // encoding rather than copied byte for byte.
                        swLocalWriter.Write(srResponseServer.ReadToEnd());
                        swLocalWriter.Close();
                        srResponseServer.Close();
                    }

                    nCount++;

                    // Progress is the share of files done: with 4 files, after the third one it is
                    // 3 / 4 * 100 = 75.
                    double nProc = (double)(nCount / (double)sFileUpdates.Length) * 100;

                    this.Dispatcher.Invoke(new Action<double>(SetProgress), nProc);

                    #endregion                    
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error getting updates.", Title, MessageBoxButton.OK, MessageBoxImage.Error);
                bUpdated = false;
            }
        }

        /// <summary>
        /// Reads the current version of the current assembly [version]
        /// Reads the version list files for this [version] from the [http-server] and the [local-application] if exist
        /// lists files that are listed on the server but does not exist in the local folders.
        /// Lists old version files that are newer from the server
        /// </summary>
        /// <returns>the server paths of the new and changed files, or null</returns>
        public string[] GetLanguageUpdates()
        {
            try
            {
                ArrayList arrFilesList = new ArrayList();

                #region Local
                // Read Local version list file
                string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string sLanguages = Path.Combine(sPath, "Languages");
                string sLocalListFile = Path.Combine(sLanguages, "lang.List.xml");
                // The local list must exist; FileMode.Open throws if it is missing, which lands in
                // the catch below and makes the method return null with bUpdated false.
                StreamReader srLocal = new StreamReader(new FileStream(sLocalListFile,FileMode.Open));
                string result = srLocal.ReadToEnd();
                srLocal.Close();
                #endregion

                #region Server
                // Read Server version list file
                string sServerListFile = Path.Combine(System.Configuration.ConfigurationManager.AppSettings["updateserver"].ToString(), @"Client/languages/" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "/lang.List.xml");
                HttpWebRequest hwrReqServer = (HttpWebRequest)HttpWebRequest.Create(sServerListFile);
                // Download Proxy information
                hwrReqServer.Proxy = Utilities.GetProxy(hwrReqServer);

                HttpWebResponse hwrResServer = (HttpWebResponse)hwrReqServer.GetResponse();
                StreamReader srResponseServer = new StreamReader(hwrResServer.GetResponseStream());
                string resultServer = srResponseServer.ReadToEnd();
                srResponseServer.Close();
                #endregion

                #region Compare Files XML
                // parse xml with local and server versions
                XmlDocument xmlDocLocal = new XmlDocument();
                // With no resolver, neither list pulls in external DTDs or entities while loading.
                xmlDocLocal.XmlResolver = null;
                xmlDocLocal.LoadXml(result);
                XmlDocument xmlDocServer = new XmlDocument();
                xmlDocServer.XmlResolver = null;
                xmlDocServer.LoadXml(resultServer);

                // Both lists need a lang_list root whose children carry name and version
                // attributes; a missing attribute throws and ends in the catch.
                XmlNode xnServerList = xmlDocServer.SelectSingleNode("lang_list");
                XmlNode xnLocalList = xmlDocLocal.SelectSingleNode("lang_list");

                string sServer = Path.Combine(System.Configuration.ConfigurationManager.AppSettings["updateserver"].ToString(), @"Client/languages/");

                // Without a server root nothing is queued and null is returned; a missing local
                // root with a server root present throws in the loop below.
                if (xnServerList != null)
                {
                    // First pass: any server file sharing a local name but with a different
                    // version string is queued, so an older server version is also fetched.
                    foreach (XmlNode xnLF in xnLocalList)
                    {
                        string sLF_Name = xnLF.Attributes["name"].Value;
                        string sLF_Version = xnLF.Attributes["version"].Value;
                        XmlNodeList list = xnServerList.SelectNodes("file[@name='" + sLF_Name + "']");

                        if (list.Count > 0)
                        {
                            foreach (XmlNode chNode in list)
                            {
                                string name = chNode.Attributes["name"].Value;
                                string version = chNode.Attributes["version"].Value;
                                
                                // server file has a newer version than the local
                                if (name == sLF_Name && version != sLF_Version)
                                {
                                    arrFilesList.Add(Path.Combine(sServer, Assembly.GetExecutingAssembly().GetName().Version.ToString() + "/" + name));
                                }
                            }

                        }
                    }

                    // Second pass: server files with no local entry of the same name are queued.
                    foreach (XmlNode chNode in xnServerList.ChildNodes)
                    {
                        string name = chNode.Attributes["name"].Value;
                        string version = chNode.Attributes["version"].Value;

                        XmlNodeList listServer = xnLocalList.SelectNodes("file[@name='" + name + "']");

                        // file on server does not exist localy
                        if (listServer.Count <= 0)
                        {
                            arrFilesList.Add(Path.Combine(Path.Combine(sServer, Assembly.GetExecutingAssembly().GetName().Version.ToString() + "/" + name)));
                        }
                    }
                    // The server list is queued last, so the local list is replaced only after
                    // every earlier file downloads. Because it is added whenever the server root
                    // exists, the result is non-null even when no file changed.
                    arrFilesList.Add(sServerListFile);
                }
                #endregion

                if (arrFilesList.Count > 0)
                {
                    return ((string[])arrFilesList.ToArray(typeof(string)));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error getting updates.", Title, MessageBoxButton.OK, MessageBoxImage.Error);
                bUpdated = false;
            }

            return null;
        }

        private void h_DownloadProgress_Loaded(object sender, RoutedEventArgs e)
        {
            // Localizes the window's text before the worker starts.
            Utilities.SetLanguageResource(this, string.Empty);

            bwDownloadWorker = new BackgroundWorker();
            bwDownloadWorker.DoWork += new DoWorkEventHandler(h_bwDownloadWorker_DoWork);
            bwDownloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwDownloadWorker_RunWorkerCompleted);
            // Starting from Loaded means the label and progress bar exist before the worker's
            // first Invoke.
            bwDownloadWorker.RunWorkerAsync();
        }

        private void h_bwDownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Both helpers catch their own errors, so e.Error is set only by exceptions raised
            // elsewhere in DoWork, such as the first Invoke.
            if (e.Error != null)
            {
                bUpdated = false;
            }
            // The window closes after every run, successful or not.
            this.Close();
        }

        private void h_bwDownloadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {              
                // Success is assumed up front; the helpers clear it on failure.
                bUpdated = true;
                this.Dispatcher.Invoke(new Action<string>(SetLabel), "Getting updates list...");

                sFileUpdates = GetLanguageUpdates();

                // Download runs only when a list came back.
                if (sFileUpdates != null && sFileUpdates.Length > 0)
                {
                    DownloadUpdates();
                }
            }
            catch (Exception ex)
            {
                
                throw ex;
            }
        }

        private void SetProgress(double nValue)
        {
            // Called only through Dispatcher.Invoke with values from 0 to 100 computed in
            // DownloadUpdates.
            pbDownloadProgress.Value = nValue;
        }

        private void SetLabel(string sLabel)
        {
            lblDownload.Text = sLabel;
        }
    }
}
