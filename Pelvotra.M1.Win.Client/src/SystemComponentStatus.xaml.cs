/*
 * Shows the installed versions of the client, web communication server and message server, and
 * when opened for an update it lists each pending upgrade and lets the user run it. Run Update
 * starts a BackgroundWorker that executes RunUpdate off the UI thread. RunUpdate asks the core
 * service to update each server component in turn and polls until that component finishes, with
 * status text marshalled back through the Dispatcher. It then downloads the client installer with
 * a WebClient, starts it through a generated launch.bat and shuts the application down. The flag
 * fields carry the outcome between the worker thread, the download callbacks and the close button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.IO;
using System.Windows.Documents;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.ServiceModel;
using Microsoft.Win32;
using System.Linq;
using System.ComponentModel;
using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client
{
  /// <summary>
  /// Interaction logic for SystemComponentStatus.xaml
  /// </summary>
  public partial class SystemComponentStatus : Window
  {
    /// <summary>
    /// Set by the caller through ForUpdate; when false, Loaded shows only the current versions and
    /// leaves the upgrade text untouched.
    /// </summary>
    bool bForUpdate = false;
    string sDownloadUpdate = string.Empty;
    /// <summary>
    /// Supplied through UpdateStatusComponents before the window loads; Loaded, RunUpdate and the
    /// installer-launch branches all read it.
    /// </summary>
    UpdateStatus objUpdateStatus;
    /// <summary>
    /// Created only by DownloadClient, so it stays null when no client update ran;
    /// RunWorkerCompleted checks IsBusy to tell whether a download is still in flight.
    /// </summary>
    WebClient webDownloader;

    /// <summary>
    /// Becomes true once launch.bat has been started, just before the application shutdown is
    /// queued.
    /// </summary>
    bool bIsShutDown = false;
    int nCounter = 0;
    /// <summary>
    /// One-shot guards: the installer flags stop the same MSI from being started again on later
    /// polls, and the error flags keep the failure box from repeating every five seconds.
    /// </summary>
    bool bCommInstallerLaunched = false;
    bool bmsgInstallerLaunched = false;
    bool bCommLaunchErrorShown = false;
    bool bMsgLaunchErrorShown = false;

    /// <summary>
    /// Set as soon as RunUpdate starts, even if the update later fails; the cancel button uses it
    /// to pick DialogResult.
    /// </summary>
    bool bUpdateTriggered = false;
    /// <summary>
    /// Shared result of the server updates; written on the worker thread by WaitWhileWebCommUpdate
    /// and RunUpdate, and read on the UI thread after the worker finishes.
    /// </summary>
    bool bUpdateSuccess = false;

    /// <summary>
    /// Must be set before the window is shown, since Loaded reads it only once.
    /// </summary>
    public bool ForUpdate
    {
      get { return bForUpdate; }
      set { bForUpdate = value; }
    }

    /// <summary>
    /// Must be set before the window is shown; without it Loaded skips both the version display and
    /// the upgrade list.
    /// </summary>
    public UpdateStatus UpdateStatusComponents
    {
      set { objUpdateStatus = value; }
      get { return objUpdateStatus; }
    }

    /// <summary>
    /// Lets the caller see that the client installer was launched and the application is shutting
    /// down.
    /// </summary>
    public bool IsShutDownRestart
    {
      get { return bIsShutDown; }
    }

    /// <summary>
    /// True only after a server component reported the expected new version; a client-only update
    /// never sets it.
    /// </summary>
    public bool UpdatedFinished
    {
      get { return bUpdateSuccess; }
    }

    public bool UpdateTriggered
    {
      get { return bUpdateTriggered; }
    }

    public SystemComponentStatus()
    {
      InitializeComponent();
    }


    /// <summary>
    /// Fills the three version fields, leaving the XAML defaults when the status or its component
    /// list is null, or when a server has no matching entry.
    /// </summary>
    private void ShowCurrentVersion()
    {

      if (objUpdateStatus != null && objUpdateStatus.CurrentComponents != null)
      {
        // The client version comes from this executable's assembly version rather than from the
        // server list.
        this.txtClientVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        // FirstOrDefault returns null when no component carries the web communication server ID,
        // which the next check guards.
        ServerComponent CommComp = objUpdateStatus.CurrentComponents.Where
                                                      (c => c.SystemServerID == (int)TMConstants.SystemServers
                                                        .WebCommunicationServer).
                                                        FirstOrDefault();
        if (CommComp != null)
        {
          this.txtCommVersion.Text = CommComp.CurrentVersion;
        }

        ServerComponent MsgComp = objUpdateStatus.CurrentComponents.Where
                                                      (m => m.SystemServerID == (int)TMConstants.SystemServers
                                                        .MessageServer).
                                                        FirstOrDefault();
        if (MsgComp != null)
        {
          this.txtMsgVersion.Text = MsgComp.CurrentVersion;
        }

      }
    }

    /// <summary>
    /// Loaded runs after the caller set ForUpdate and UpdateStatusComponents, so it can render the
    /// upgrade list from them.
    /// </summary>
    private void h_SystemComponentStatus_Loaded(object sender, RoutedEventArgs e)
    {
      this.Title = this.FindResource("SystemInfo").ToString();
      // A siteoforigin pack URI resolves relative to the application's launch folder, so
      // images/sysinfo.png must sit beside the executable.
      BitmapImage bi = new BitmapImage(new Uri("pack://siteoforigin:,,," + "/images/sysinfo.png"));
      imgInfo.Source = bi;


      ShowCurrentVersion();
      // Only the update variant replaces the status texts; otherwise the window just shows
      // versions.
      if (bForUpdate)
      {
        this.txtInformation.Text = this.FindResource("UpdatesAvailableInfo").ToString();

        if (objUpdateStatus != null)
        {

          // Clearing first makes the three status blocks hold exactly one entry each.
          this.txtStatusMsgServer.Inlines.Clear();
          this.txtStatusComm.Inlines.Clear();
          this.txtStatusClient.Inlines.Clear();


          if (objUpdateStatus.MsgServerUpdate)
          {
            Run msgServerUpdateInfo = new Run(this.FindResource("UpgradeTo").ToString() + " " + objUpdateStatus.MsgServerUpdateVersion);
            TextBlock txtMsgServerInfo = new TextBlock(msgServerUpdateInfo);
            txtStatusMsgServer.Inlines.Add(txtMsgServerInfo);
          }
          else
          {
            Run msgServerUpdateInfo = new Run(this.FindResource("Ok").ToString());
            TextBlock txtMsgServerInfo = new TextBlock(msgServerUpdateInfo);
            txtStatusMsgServer.Inlines.Add(txtMsgServerInfo);
          }


          if (objUpdateStatus.WebCommUpdate)
          {
            Run commServerUpdateInfo = new Run(this.FindResource("UpgradeTo").ToString() + " " + objUpdateStatus.CommServerUpdateVersion);
            TextBlock txtCommServerInfo = new TextBlock(commServerUpdateInfo);
            txtStatusComm.Inlines.Add(txtCommServerInfo);
          }
          else
          {
            Run commServerUpdateInfo = new Run(this.FindResource("Ok").ToString());
            TextBlock txtCommServerInfo = new TextBlock(commServerUpdateInfo);
            txtStatusComm.Inlines.Add(txtCommServerInfo);
          }

          if (objUpdateStatus.ClientUpdate)
          {
            // The client line also appends the "ReleaseNotes" resource in parentheses after the
            // version.
            Run clientUpdateInfo = new Run(this.FindResource("UpgradeTo").ToString() + " " + objUpdateStatus.ClientUpdateVesion + " (" + this.FindResource("ReleaseNotes").ToString() + ")");
            TextBlock txtClientInfo = new TextBlock(clientUpdateInfo);
            txtStatusClient.Inlines.Add(txtClientInfo);
          }
          else
          {
            Run clientUpdateInfo = new Run(this.FindResource("Ok").ToString());
            TextBlock txtClientInfo = new TextBlock(clientUpdateInfo);
            txtStatusClient.Inlines.Add(txtClientInfo);
          }
        }
      }
    }

    /// <summary>
    /// Turns the client download URL into a local file path under an updates folder beside the
    /// executable, creating folders as needed and ignoring any errors while doing so.
    /// </summary>
    private string ProcessUpdatesDownloadLocation(string sPath)
    {

      string sBasePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      string sUpdatePath = "updates";

      if (!Directory.Exists(System.IO.Path.Combine(sBasePath, sUpdatePath)))
      {

        try
        {
          Directory.CreateDirectory(System.IO.Path.Combine(sBasePath, sUpdatePath));
        }
        catch { }

      }

      string[] sPathInfo = sPath.Split('/');

      // Fallback folder name with a timestamp, used when that segment is empty or does not parse
      // as a Version, so separate downloads do not share a folder.
      string sDownLoadVersion = "unknown version " + System.DateTime.Now.ToString("MMddyyyyHHmmss");

      if (sPathInfo != null && sPathInfo[sPathInfo.Length - 2].Length > 0)
      {
        System.Version version = new System.Version();

        if (System.Version.TryParse(sPathInfo[sPathInfo.Length - 2], out version))
        {
          sDownLoadVersion = version.ToString();
          try
          {
            Directory.CreateDirectory(System.IO.Path.Combine(sBasePath, sUpdatePath, version.ToString()));
          }
          catch { }
        }
      }

      try
      {
        // Creating a directory that already exists succeeds, so the folder is ensured for both the
        // parsed and the fallback name.
        Directory.CreateDirectory(System.IO.Path.Combine(sBasePath, sUpdatePath, sDownLoadVersion));
      }
      catch { }

      // GetFileName takes the text after the last slash, so a URL ending in "/" gives an empty
      // name and an empty return value.
      string sFileName = System.IO.Path.GetFileName(sPath);

      if (sFileName.Length > 0)
      {
        return System.IO.Path.Combine(sBasePath, sUpdatePath, sDownLoadVersion, sFileName);
      }

      return string.Empty;
    }

    /// <summary>
    /// WebClient raises this event off the UI thread, so the percentage is passed through
    /// Dispatcher.Invoke to ShowClientCurrentStatus.
    /// </summary>
    private void h_webDownloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
      try
      {
        // The status code comes first and the inner object array becomes the params argument, so
        // otherParams[0] holds the percentage.
        this.Dispatcher.Invoke(new Action<int, object[]>(ShowClientCurrentStatus),
                                 new object[] { (int)pelvotra_m1_win_client_UpdateCheck.MSForms.UpdateStatus.DOWNLOADING, new object[] { e.ProgressPercentage } });
      }
      catch (Exception)
      {
        // If the UI update fails, for example because the window is closing, the download is
        // cancelled instead of continuing unseen.
        if (webDownloader != null)
        {
          webDownloader.CancelAsync();
        }
      }
    }

    /// <summary>
    /// Runs when the client download ends; a cancelled or failed download, or any error while
    /// launching, ends in the failure message.
    /// </summary>
    private void h_webDownloader_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
      try
      {
        if (e.Cancelled || e.Error != null)
        {
          ShowClientDownloadFailed();
          return;
        }

        string sBasePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        string sLaunchFile = System.IO.Path.Combine(sBasePath, "launch.bat");

        // launch.bat is written beside the executable and overwritten on each update.
        StreamWriter objSW = new StreamWriter(sLaunchFile);

        // The path is quoted for spaces, and each percent sign is doubled because cmd expands
        // %name% in batch files; "a%20b.exe" becomes "a%%20b.exe".
        objSW.WriteLine("\"" + sDownloadUpdate.Replace("%", "%%") + "\"");
        objSW.Close();

        // Running the batch file starts the downloaded installer as a separate process that can
        // outlive this application.
        Process.Start(sLaunchFile);

        // Set before shutdown is queued so IsShutDownRestart is already true when the caller
        // inspects it.
        this.bIsShutDown = true;

        // BeginInvoke queues the shutdown on the UI thread, since this callback may run on another
        // thread.
        this.Dispatcher.BeginInvoke((Action)(() =>
        {
          Application.Current.Shutdown();
        }));
      }
      catch (Exception)
      {
        ShowClientDownloadFailed();
      }
    }

    /// <summary>
    /// Uses BeginInvoke so it can be called from download callbacks on any thread without blocking
    /// them.
    /// </summary>
    private void ShowClientDownloadFailed()
    {
      this.Dispatcher.BeginInvoke((Action)(() =>
      {
        MessageBox.Show(this.FindResource("UpdateFailed").ToString() + " " + this.FindResource("ContactSupport").ToString(),
                        this.FindResource("Error").ToString(),
                        MessageBoxButton.OK, MessageBoxImage.Error);
      }));
    }

    /// <summary>
    /// Maps a status code to text for the communication server row; an unmatched code falls through
    /// to the "PleaseWait" branch that launches the server installer.
    /// </summary>
    private void ShowCommCurrentStatus(int stat)
    {
      string status = string.Empty;

      switch (stat)
      {
        // On completion the core service is queried again so the displayed version reflects what
        // is now installed.
        case (int)pelvotra_m1_win_client_UpdateCheck.MSForms.UpdateStatus.COMMUPDATECOMPLETE:

          EndpointAddress coreAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);

          BasicHttpBinding binding = new BasicHttpBinding();
          binding.MessageEncoding = WSMessageEncoding.Mtom;
          binding.UseDefaultWebProxy = true;
          binding.TextEncoding = System.Text.Encoding.UTF8;
          binding.MaxBufferSize = 655360;
          binding.MaxReceivedMessageSize = 655360;

          ServerComponentServiceClient svc = new ServerComponentServiceClient(binding, coreAddress);

          // GetServerComponentStatus is a synchronous call made here on the UI thread, since this
          // method is invoked through the Dispatcher.
          var ServerComponents = svc.GetServerComponentStatus();

          if (ServerComponents != null)
          {
            var CommComp = ServerComponents.Where
                                                  (c => c.SystemServerID == (int)TMConstants.SystemServers
                                                    .WebCommunicationServer).
                                                    FirstOrDefault();
            if (CommComp != null)
            {
              this.txtCommVersion.Text = CommComp.CurrentVersion;
            }
          }
          status = this.FindResource("Ok").ToString();

          break;
        // Both site-file updating and installer downloading show the same "downloading" text.
        case (int)pelvotra_m1_win_client_UpdateCheck.MSForms.UpdateStatus.COMMUPDATINGSITEFILES:
        case (int)pelvotra_m1_win_client_UpdateCheck.MSForms.UpdateStatus.COMMINSTALLERDOWNLOADING:

          status = this.FindResource("ServerCommponentDownloading").ToString();
          break;
        case (int)pelvotra_m1_win_client_UpdateCheck.MSForms.UpdateStatus.UPDATECOMPONENTFAILED:
          status = this.FindResource("UpdateFailed").ToString();
          break;
      }


      // An empty status means no case matched; the row then shows "PleaseWait" and the local
      // installer is tried.
      if (status.Length <= 0)
      {
        status = this.FindResource("PleaseWait").ToString();

        // Runs at most once per window, because the flag is set before Process.Start and never
        // cleared.
        if (!bCommInstallerLaunched)
        {


          try
          {

            string MSIRegKeyPath = "SOFTWARE\\" + Utilities.AssemblyCompanyName + "\\CommunicationServer";

            string sPath;

            // The install path comes from HKLM\SOFTWARE\<company>\CommunicationServer; the value
            // name is matched case-insensitively by upper-casing each name against "INSTALLPATH".
            using (RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(MSIRegKeyPath))
            {
              string[] RegValues = rk.GetValueNames();

              string targetKey = RegValues.Where(o => o.ToUpper() == "INSTALLPATH").FirstOrDefault();

              sPath = rk.GetValue(targetKey).ToString();
            }

            string sUpdateMSIPath = Path.Combine(sPath, "updates", objUpdateStatus.CommServerUpdateVersion.ToString(), "Pelvotra.M1.Installers.CommunicationServer.msi");

            if (File.Exists(sUpdateMSIPath))
            {
              // Set before starting the MSI so a failing Process.Start still counts as launched
              // and is not retried.
              bCommInstallerLaunched = true;
              System.Diagnostics.Process.Start(sUpdateMSIPath);
            }
            else
            {
              throw new Exception("Update file does not exists");
            }
          }
          catch (Exception)
          {
            // Any failure here, including a missing file, shows its error box only once.
            if (!bCommLaunchErrorShown)
            {
              bCommLaunchErrorShown = true;
              MessageBox.Show(this.FindResource("UnableToLaunchUpdateInstallerCommunication").ToString(),
                              this.FindResource("Updates").ToString(),
                              MessageBoxButton.OK, MessageBoxImage.Error);
            }
          }
        }
      }

      // The row is cleared and refilled so only the latest status is visible.
      Run txtRunStatus = new Run(status);
      TextBlock txtStatus = new TextBlock(txtRunStatus);
      this.txtStatusComm.Inlines.Clear();
      this.txtStatusComm.Inlines.Add(txtStatus);
    }

    /// <summary>
    /// Renders the client row; otherParams carries the download percentage when called from the
    /// progress handler.
    /// </summary>
    private void ShowClientCurrentStatus(int stat, params object[] otherParams)
    {
      string status = string.Empty;
      this.txtStatusClient.Inlines.Clear();

      switch (stat)
      {
        case (int)pelvotra_m1_win_client_UpdateCheck.MSForms.UpdateStatus.DOWNLOADING:

          if (otherParams == null)
          {
            status = this.FindResource("Downloading").ToString();
          }
          else
          {
            // For a 42 percent progress event the text reads "Downloading 42%".
            status = this.FindResource("Downloading").ToString() + " " + otherParams[0] + "%";
          }
          break;
        // Download completion leaves the status empty, so the row is cleared to an empty
        // TextBlock.
        case (int)pelvotra_m1_win_client_UpdateCheck.MSForms.UpdateStatus.CLIENTDOWNLOADCOMPLETE:
          break;

      }
      Run txtRunStatus = new Run(status);
      TextBlock txtStatus = new TextBlock(txtRunStatus);
      this.txtStatusClient.Inlines.Add(txtStatus);

    }

    /// <summary>
    /// Same flow as ShowCommCurrentStatus for the message server row, adding an "installing" text
    /// and using the MessageServer registry key and MSI name.
    /// </summary>
    private void ShowMsgCurrentStatus(int stat)
    {
      string status = string.Empty;

      switch (stat)
      {
        // Re-queries the core service so the displayed message server version is current after the
        // update.
        case (int)pelvotra_m1_win_client_UpdateCheck.MSForms.UpdateStatus.MSGUPDATECOMPLETE:

          EndpointAddress coreAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);

          BasicHttpBinding binding = new BasicHttpBinding();
          binding.MessageEncoding = WSMessageEncoding.Mtom;
          binding.UseDefaultWebProxy = true;
          binding.TextEncoding = System.Text.Encoding.UTF8;
          binding.MaxBufferSize = 655360;
          binding.MaxReceivedMessageSize = 655360;

          ServerComponentServiceClient svc = new ServerComponentServiceClient(binding, coreAddress);

          var ServerComponents = svc.GetServerComponentStatus();

          if (ServerComponents != null)
          {
            var MsgComp = ServerComponents.Where
                                                    (c => c.SystemServerID == (int)TMConstants.SystemServers
                                                      .MessageServer).
                                                      FirstOrDefault();
            if (MsgComp != null)
            {
              this.txtMsgVersion.Text = MsgComp.CurrentVersion;
            }
          }

          status = this.FindResource("Ok").ToString();
          break;
        case (int)pelvotra_m1_win_client_UpdateCheck.MSForms.UpdateStatus.MSGINSTALLERDOWNLOADING:

          status = this.FindResource("ServerCommponentDownloading").ToString();
          break;
        case (int)pelvotra_m1_win_client_UpdateCheck.MSForms.UpdateStatus.MSGUPDATINGSITEFILES:

          status = this.FindResource("ServerCommponentDownloading").ToString();
          break;
        // Only the message server row has a separate text for the installer-installing stage.
        case (int)pelvotra_m1_win_client_UpdateCheck.MSForms.UpdateStatus.MSGINSTALLINGINSTALLER:
          status = this.FindResource("ServerCommponentInstalling").ToString();
          break;
      }


      // No matching case: show "PleaseWait" and try the local message server installer once.
      if (status.Length <= 0)
      {
        status = this.FindResource("PleaseWait").ToString();

        // The launch flag and error flag work as in the communication server branch, keeping
        // repeated polls from reopening the MSI or the error box.
        if (!bmsgInstallerLaunched)
        {

          try
          {

            string MSIRegKeyPath = "SOFTWARE\\" + Utilities.AssemblyCompanyName + "\\MessageServer";

            string sPath;

            using (RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(MSIRegKeyPath))
            {
              string[] RegValues = rk.GetValueNames();

              string targetKey = RegValues.Where(o => o.ToUpper() == "INSTALLPATH").FirstOrDefault();

              sPath = rk.GetValue(targetKey).ToString();
            }

            string sUpdateMSIPath = Path.Combine(sPath, "updates", objUpdateStatus.MsgServerUpdateVersion.ToString(), "Pelvotra.M1.Installers.MessageServer.msi");

            if (File.Exists(sUpdateMSIPath))
            {
              bmsgInstallerLaunched = true;
              System.Diagnostics.Process.Start(sUpdateMSIPath);
            }
            else
            {
              throw new Exception("Update file does not exists");
            }
          }
          catch (Exception)
          {
            if (!bMsgLaunchErrorShown)
            {
              bMsgLaunchErrorShown = true;
              MessageBox.Show(this.FindResource("UnableToLaunchUpdateInstallerMsg").ToString(),
                               this.FindResource("Updates").ToString(),
                               MessageBoxButton.OK, MessageBoxImage.Error);
            }
          }
        }
      }

      Run txtRunStatus = new Run(status);
      TextBlock txtStatus = new TextBlock(txtRunStatus);
      this.txtStatusMsgServer.Inlines.Clear();
      this.txtStatusMsgServer.Inlines.Add(txtStatus);
    }


    /// <summary>
    /// Runs on the BackgroundWorker thread and updates the communication server, then the message
    /// server, then the client, stopping at the first server that does not report success.
    /// </summary>
    private void RunUpdate()
    {

      // Set first so the cancel button treats the window as having started an update even if a
      // step fails.
      bUpdateTriggered = true;

      EndpointAddress CoreAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
      EndpointAddress BusAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

      BasicHttpBinding binding = new BasicHttpBinding();
      binding.MessageEncoding = WSMessageEncoding.Mtom;
      binding.UseDefaultWebProxy = true;
      binding.TextEncoding = System.Text.Encoding.UTF8;
      binding.MaxBufferSize = 655360;
      binding.MaxReceivedMessageSize = 655360;

      ServerComponentServiceClient svc = new ServerComponentServiceClient(binding, CoreAddress);

      // nCounter is reset before each component's wait and incremented on each
      // WaitWhileWebCommUpdate call.
      nCounter = 0;

      // Only components flagged in the status are updated; a skipped server leaves bUpdateSuccess
      // untouched.
      if (objUpdateStatus.WebCommUpdate)
      {
        ServerComponent compStatus = new ServerComponent();

        compStatus.SystemServerID = (int)TMConstants.SystemServers.WebCommunicationServer;
        compStatus.CurrentStatus = (int)TMConstants.ComponentStatus.DOWNLOADING;
        // CurrentVersion carries the download location in this request, while in polled replies it
        // holds the installed version.
        compStatus.CurrentVersion = objUpdateStatus.COMServerUpdateDownloadLoc;

        // Setting the status to DOWNLOADING asks the server side to start its update; the wait
        // below polls until that status moves on.
        svc.UpdateServerComponentStatus(compStatus);

        try
        {
          // Blocks this worker thread, sleeping between polls, until the server reports a final
          // state or the poll fails.
          WaitWhileWebCommUpdate((int)TMConstants.SystemServers.WebCommunicationServer);

          // Stopping here skips the message server and client, and RunWorkerCompleted then reports
          // the failure.
          if (!bUpdateSuccess)
          {
            return;
          }
        }
        catch (System.Exception)
        {
          this.bUpdateSuccess = false;
          return;
        }
      }

      nCounter = 0;

      if (objUpdateStatus.MsgServerUpdate)
      {
        ServerComponent compStatus = new ServerComponent();

        compStatus.SystemServerID = (int)TMConstants.SystemServers.MessageServer;
        compStatus.CurrentStatus = (int)TMConstants.ComponentStatus.DOWNLOADING;
        compStatus.CurrentVersion = objUpdateStatus.MsgServerUpdateDownloadLoc;

        svc.UpdateServerComponentStatus(compStatus);
        try
        {
          // Reset so the result reflects only the message server, not a success left over from the
          // communication server.
          this.bUpdateSuccess = false;
          WaitWhileWebCommUpdate((int)TMConstants.SystemServers.MessageServer);

          if (!bUpdateSuccess)
          {
            return;
          }
        }
        catch
        {
          this.bUpdateSuccess = false;
          return;
        }
      }


      // The client download is asynchronous, so RunUpdate returns while it is still running and
      // its completion handler finishes the job.
      if (objUpdateStatus.ClientUpdate)
      {
        try
        {
          DownloadClient();
        }
        catch
        {
          bUpdateSuccess = false;
        }
      }

    }

    /// <summary>
    /// Starts the asynchronous client download; progress and completion arrive through the two
    /// handlers registered here.
    /// </summary>
    private void DownloadClient()
    {

      webDownloader = new WebClient();
      webDownloader.DownloadFileCompleted += new AsyncCompletedEventHandler(h_webDownloader_DownloadFileCompleted);
      webDownloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(h_webDownloader_DownloadProgressChanged);

      // The local target path is computed, and its folders created, before the download begins.
      sDownloadUpdate = ProcessUpdatesDownloadLocation(objUpdateStatus.ClientUpdateDownloadLoc);

      Uri downloadLoc = new Uri(objUpdateStatus.ClientUpdateDownloadLoc);

      // DownloadFileAsync returns immediately, so the BackgroundWorker can complete while IsBusy
      // is still true.
      webDownloader.DownloadFileAsync(downloadLoc, sDownloadUpdate);
    }

    /// <summary>
    /// Starts the update off the UI thread so the window stays responsive while the server status
    /// is polled.
    /// </summary>
    private void h_btnRunUpdate_Click(object sender, RoutedEventArgs e)
    {
      // Disabled so a second click cannot start another update; it is not re-enabled afterwards.
      btnRunUpdate.IsEnabled = false;

      BackgroundWorker h_Updater = new BackgroundWorker();
      h_Updater.DoWork += new DoWorkEventHandler(h_bwUpdate_DoWork);
      h_Updater.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwUpdate_RunWorkerCompleted);
      h_Updater.RunWorkerAsync();
    }

    /// <summary>
    /// Runs on the UI thread after RunUpdate returns.
    /// </summary>
    private void h_bwUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // A client download still running suppresses the message, since its completion handler
      // reports its own outcome; otherwise a missing server success shows the error and closes the
      // window.
      if (!bUpdateSuccess && (webDownloader == null || !webDownloader.IsBusy))
      {
        MessageBox.Show(this.FindResource("UpdateFailed").ToString() + " " + this.FindResource("ContactSupport").ToString(),
                        this.FindResource("Error").ToString(),
                        MessageBoxButton.OK, MessageBoxImage.Error);

        this.Close();
      }
    }

    private void h_bwUpdate_DoWork(object sender, DoWorkEventArgs e)
    {
      RunUpdate();
    }

    /// <summary>
    /// Polls the core service for the component with ID nID until it leaves the in-progress range,
    /// then sets bUpdateSuccess when its reported version equals the expected update version. Any
    /// exception is swallowed, leaving bUpdateSuccess as it was.
    /// </summary>
    private void WaitWhileWebCommUpdate(int nID)
    {
      try
      {
        nCounter++;

        EndpointAddress CoreAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
        EndpointAddress BusAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

        BasicHttpBinding binding = new BasicHttpBinding();
        binding.MessageEncoding = WSMessageEncoding.Mtom;
        binding.UseDefaultWebProxy = true;
        binding.TextEncoding = System.Text.Encoding.UTF8;
        binding.MaxBufferSize = 655360;
        binding.MaxReceivedMessageSize = 655360;

        ServerComponentServiceClient svc = new ServerComponentServiceClient(binding, CoreAddress);

        // A null reply skips the wait entirely, leaving bUpdateSuccess unchanged.
        var ServerComponents = svc.GetServerComponentStatus();

        if (ServerComponents != null)
        {

          ServerComponent CommComp = ServerComponents.Where(com => com.SystemServerID == nID).
                                                                  FirstOrDefault();


          // Statuses at or above DOWNLOADING count as in progress; each pass re-reads the list and
          // pushes the new status to the matching row.
          while (CommComp.CurrentStatus >= (int)TMConstants.ComponentStatus.DOWNLOADING)
          {

            ServerComponents = svc.GetServerComponentStatus();

            CommComp = ServerComponents.Where(com => com.SystemServerID == nID).
                                                                FirstOrDefault();

            // A failure status ends the wait at once with bUpdateSuccess false.
            if (CommComp.CurrentStatus == (int)TMConstants.ComponentStatus.UPDATEFAILED)
            {
              this.bUpdateSuccess = false;
              return;
            }

            // Communication server statuses go to the communication row; every other ID goes to
            // the message server row.
            if (nID == (int)TMConstants.SystemServers.WebCommunicationServer)
            {
              this.Dispatcher.Invoke(new Action<int>(ShowCommCurrentStatus), CommComp.CurrentStatus);
            }
            else
            {
              this.Dispatcher.Invoke(new Action<int>(ShowMsgCurrentStatus), CommComp.CurrentStatus);
            }

            // Waits five seconds between polls; this sleep runs on the worker thread, not the UI
            // thread.
            Thread.Sleep(5000);
          }

          // Only statuses at or below COMPLETE are checked for a finished version.
          if (CommComp.CurrentStatus <= (int)TMConstants.ComponentStatus.COMPLETE)
          {
            // WEBUPDATECOMPLETE marks an intermediate stage: the row is updated, the thread waits
            // ten seconds and a fresh recursive wait starts, polling the component again.
            if (CommComp.CurrentStatus == (int)TMConstants.ComponentStatus.WEBUPDATECOMPLETE
                         && CommComp.SystemServerID == (int)TMConstants.SystemServers.WebCommunicationServer)
            {
              this.Dispatcher.Invoke(new Action<int>(ShowCommCurrentStatus), CommComp.CurrentStatus);
              Thread.Sleep(10000);

              // After the recursive call returns, the version check below still runs against this
              // call's earlier snapshot of the component.
              WaitWhileWebCommUpdate(nID);

            }
            else if (CommComp.CurrentStatus == (int)TMConstants.ComponentStatus.WEBUPDATECOMPLETE
                         && CommComp.SystemServerID == (int)TMConstants.SystemServers.MessageServer)
            {
              this.Dispatcher.Invoke(new Action<int>(ShowMsgCurrentStatus), CommComp.CurrentStatus);
              Thread.Sleep(10000);

              WaitWhileWebCommUpdate(nID);

            }

            if (objUpdateStatus.CommServerUpdateVersion != null && CommComp.CurrentVersion == objUpdateStatus.CommServerUpdateVersion.ToString()
                    && CommComp.SystemServerID == (int)TMConstants.SystemServers.WebCommunicationServer)
            {
              this.Dispatcher.Invoke(new Action<int>(ShowCommCurrentStatus), CommComp.CurrentStatus);
              this.bUpdateSuccess = true;
            }

            else if (objUpdateStatus.MsgServerUpdateVersion != null && CommComp.CurrentVersion == objUpdateStatus.MsgServerUpdateVersion.ToString()
                     && CommComp.SystemServerID == (int)TMConstants.SystemServers.MessageServer)
            {
              this.Dispatcher.Invoke(new Action<int>(ShowMsgCurrentStatus), CommComp.CurrentStatus);
              this.bUpdateSuccess = true;
            }
          }

        }
      }
      catch (Exception)
      {
        //Do nothing
      }
    }

    /// <summary>
    /// DialogResult is true when no update was started, or when one was started and succeeded.
    /// </summary>
    private void h_btnCancel_Click(object sender, RoutedEventArgs e)
    {

      if (this.bUpdateTriggered && this.bUpdateSuccess)
      {
        this.DialogResult = true;
        return;
      }
      else if (!this.bUpdateTriggered)
      {
        this.DialogResult = true;
        return;
      }

      // An update that was triggered but not confirmed closes the dialog with false.
      this.DialogResult = false;
    }
  }
}
