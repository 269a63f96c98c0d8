/*
 * Runs a Windows Forms window that controls the TMGateway Windows service, shows its log as it
 * arrives and edits its settings. On load it reads the settings tied to the service executable and
 * fills the fixed combo boxes. It then loads SQL Server names, the existing log file and the saved
 * settings on a worker thread while a modal wait dialog holds the UI thread. After that it opens a
 * loopback TCP listener so the service can push log lines, and starts timers that poll the service
 * state to enable the start and stop buttons. Saving copies every control back into the shared
 * TMServiceSettings object and writes it out; worker, socket and timer threads reach controls only
 * through Invoke.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.Reflection;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Data.SqlClient;
using System.Threading;
using Pelvotra.M1.Utilities;
using Pelvotra.M1.Core;
using Pelvotra.M1.Data;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Security;
using Pelvotra.M1.Win.UI.Controls;
using System.Data.Linq;
using Pelvotra.M1.Communication;
using System.Windows.Forms.DataVisualization.Charting;

namespace Pelvotra.M1.Gateway.Manager
{
    /// <summary>
    /// One form holds both tabs: the live log list and the settings page. Most fields below are
    /// designer controls; the rest is state shared between the UI thread, the loading worker,
    /// socket callbacks and timer callbacks.
    /// </summary>
    public class TMServiceManager : System.Windows.Forms.Form
    {
        /// <summary>
        /// Time mark reset on load, after each save and at the end of every PlotSmsCount run.
        /// </summary>
        private System.DateTime dtBeforeCounter = DateTime.Now;
        private TMTabControl tbcMainServerTab;
        private TMTabPage tbLogs;
        private Button btnStopService;
        private Button btnStartService;
        private TMTabPage tbMessageServerSettings;
        private GroupBox groupBox2;
        private Label label8;
        private NumericUpDown nudArchiveMaxSize;
        private Button btnBrowseArchiveDir;
        private RadioButton rdbArhiveMaxSize;
        private Label label9;
        private TextBox txtArchiveLog;
        private ComboBox cboArchiveEvery;
        private RadioButton rdbArchiveEvery;
        private Label label7;
        private Panel panel3;
        private Button btnBrowseLogDir;
        private Label label6;
        private TextBox txtLogDirectory;
        private Button btnSaveSettings;
        private Panel panel2;
        private GroupBox grbDBSettings;
        private Label lblPassword;
        private Label lblServer;
        private TextBox txtPassword;
        private Button btnTestConnection;
        private Label lblUsername;
        private ComboBox cboServers;
        private TextBox txtUsername;
        private Label lblAuthentication;
        private ComboBox cboAuthentication;
        private Button btnRefreshServer;
        private Panel panel4;
        private GroupBox groupBox4;
        private CheckBox chkModemInactivity;
        private CheckBox chkWarning;
        private CheckBox chkServiceStop;
        private CheckBox chkError;
        private TextBox txtNotifyEmail;
        private CheckBox chkNotifyEmail;
        private GroupBox groupBox3;
        private ListView lvLFs;
        private Label label10;
        private const string cServerNameColumn = "ServerName";
        private const string cInstaneNameColumn = "InstanceName";
        private LinkLabel lnkViewArchives;
        /// <summary>
        /// Message from the last SqlServerConnectionOk attempt that failed. A later success does
        /// not clear it, but CheckConnection shows it only after a failure, so the text shown
        /// always belongs to the attempt just made.
        /// </summary>
        private string m_sErrorCheck = string.Empty;
        /// <summary>
        /// Set in the load handler from the Commons assembly; every string shown to the user is
        /// looked up through it, so nothing may ask for a string before TMServiceManager_Load has
        /// run.
        /// </summary>
        private System.Resources.ResourceManager m_rmResourceManager;
        private ComboBox cboModemInactivity;
        private NumericUpDown nudModemInactivity;
        private Label label11;
        private CheckBox chkServiceStart;
        private ImageList imgIcons;
        private Panel panel5;
        private Label label4;
        private TextBox txtSmtpUser;
        private Label label2;
        private TextBox txtSmtpPwd;
        private Label label3;
        private TextBox txtSmtpServer;
        private Label label1;
        private Panel panel1;
        /// <summary>
        /// Loopback address and the configured broadcast port; only processes on this machine can
        /// reach the listener.
        /// </summary>
        private IPEndPoint epLocalLog;
        /// <summary>
        /// Listening socket that accepts log connections; each accepted connection gets its own
        /// receive chain in DateReadCallBack.
        /// </summary>
        private Socket scLogLocalListener;
        private Panel panel6;
        private PictureBox pictureBox1;
        private Label label5;
        private TextBox txtEmailSubjectPrefix;
        private CheckBox chkUseSSL;
        private Label label12;
        private TextBox txtSmtpPort;
        /// <summary>
        /// The one settings object: filled from the service's configuration at load, read by
        /// ShowSettings and the connection checks, and overwritten part by part when settings are
        /// saved.
        /// </summary>
        private TMServiceSettings tmServConfig;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Modal wait dialog for the current background job; each job creates a new one, and the
        /// worker thread closes it through Invoke when it finishes.
        /// </summary>
        private TMWaitDialog tmWaitDialog;
        private bool bFromCloseMenu;

        /// <summary>
        /// One-shot timer (AutoReset off) whose handler re-arms it, so ticks never overlap;
        /// replaced by a 60-second one after each save.
        /// </summary>
        private System.Timers.Timer aModemPerformanceTimer;
        private int nPerfomanceSecondCounter;
        /// <summary>
        /// One-shot two-second timer re-armed by its own handler; it keeps the start and stop
        /// buttons in line with the service state.
        /// </summary>
        private System.Timers.Timer aStatusTimer;
        private CheckBox chkNotifyMobile;
        private Panel panel7;
        private TextBox txtMobilePhones;
        private ListBox lbLogs;
        private Label lblVersion;
        /// <summary>
        /// Set by DateReadCallBack from the most recent registration-status line pushed by the
        /// service.
        /// </summary>
        private bool isLastModemReportConnected;
        /// <summary>
        /// Last integer parsed from a signal-quality line; it keeps its previous value when a
        /// line's value cannot be parsed.
        /// </summary>
        private int lastModemReportedSignalQuality;

        public TMServiceManager()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Startup order matters: the resource manager must exist before LoadComboItems, the combos
        /// must be filled before ShowSettings selects indexes in them, and the modal wait dialog
        /// holds this handler until the log has loaded. Only after that do the listener and the
        /// timers start.
        /// </summary>
        private void TMServiceManager_Load(object sender, EventArgs e)
        {
            // Shows the executing assembly's four-part version, for example 2.1.0.0.
            lblVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString()??"";
            // Both buttons start disabled; the first status tick, two seconds after the timer
            // starts, sets their real state.
            DisableStartButton();
            DisableStopButton();
            // The Commons assembly is loaded by path from the folder of this executable, so it
            // must be deployed beside it; its Strings resource holds every message and combo
            // caption.
            Assembly asmCommon = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Pelvotra.M1.Commons.dll"));
            m_rmResourceManager = new ResourceManager("Pelvotra.M1.Commons.Strings", asmCommon);
            // Path of the service executable in the same folder; settings are read from it here
            // and saved to it on save, so the manager and the service share one configuration.
            string sBasePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Pelvotra.M1.Gateway.Service.exe");
            try
            {
                // Any failure to read the settings is rethrown and ends the load handler before
                // any control is filled.
                tmServConfig = TMServiceSettings.FromConfig(sBasePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Fills the authentication, archive-period and inactivity-unit combos; ShowSettings
            // later sets SelectedIndex on them, which would fail on empty combos.
            LoadComboItems();

            //Task Load Data is processing if do it at thread then it will not bother the UI
            Thread thLoadingData = new Thread(new ThreadStart(InitializeLoading));
            // The dialog exists before the worker starts, since the worker closes it; ShowDialog
            // returns once LoadLog closes the dialog, after ShowSettings has filled the controls.
            tmWaitDialog = new TMWaitDialog();
            thLoadingData.Start();
            tmWaitDialog.ShowDialog(this);

            //Begin accepting connection 
            epLocalLog = new IPEndPoint(IPAddress.Loopback, tmServConfig.LogPortBroadcast);
            scLogLocalListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // If the port cannot be bound, for example because another process holds it, the
                // exception is rethrown and the rest of the load handler is skipped.
                scLogLocalListener.Bind(epLocalLog);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Up to 100 pending connections may queue; the callback gets the listener as state so
            // it can start the next accept itself.
            scLogLocalListener.Listen(100);
            scLogLocalListener.BeginAccept(new AsyncCallback(AcceptConnectionListenCall), scLogLocalListener);

            try
            {
                // With AutoReset off and Enabled on, the handler runs once after two seconds and
                // re-arms the timer at its end, giving a poll about every two seconds with no
                // overlap.
                aStatusTimer = new System.Timers.Timer(2000);
                aStatusTimer.Elapsed += new System.Timers.ElapsedEventHandler(h_aStatusTimer_Elapsed);
                aStatusTimer.AutoReset = false;
                aStatusTimer.Enabled = true;

                // The database check runs only for SQL authentication; with Windows authentication
                // neither the check nor the chart setup happens at startup.
                if (!tmServConfig.DBConnectionSettings.UseIntegratedSecurity)
                {
                    bool connectionOk = this.SqlServerConnectionOk();
                    if (!connectionOk)
                    {
                        MessageBox.Show(this, m_rmResourceManager.GetString("ConnectionToDBFailed"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // Index 1 is the settings page, the second tab added to the tab control,
                        // so the user lands where the connection can be fixed.
                        tbcMainServerTab.SelectedIndex = 1;
                    }
                    if (connectionOk)
                    {
                        try
                        {
                            InitializeModemChart();
                        }
                        catch
                        {
                        }
                    }
                }

                dtBeforeCounter = DateTime.Now.Subtract(new TimeSpan(0, 5, 0));

                // First modem timer fires after 10 seconds and re-arms itself from then on.
                aModemPerformanceTimer = new System.Timers.Timer(10000);
                aModemPerformanceTimer.Elapsed += new System.Timers.ElapsedEventHandler(h_aModemPerformanceTimer_Elapsed);
                aModemPerformanceTimer.AutoReset = false;
                dtBeforeCounter = DateTime.Now;
                aModemPerformanceTimer.Enabled = true;
            }
            catch (Exception ex)
            {
                // Any failure while starting the timers or checking the database shows the error
                // text and exits the application; the message box is raised on the UI thread
                // through Invoke.
                this.Invoke(new MethodInvoker(() =>
                {
                    MessageBox.Show(this, m_rmResourceManager.GetString("ServiceNotDetected") + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                }
                ));
            }
        }

        /// <summary>
        /// Maps the service state to the buttons: Running disables start and enables stop;
        /// StartPending or StopPending disables both; any other state, such as Stopped or Paused,
        /// enables start and disables stop. It runs on a thread-pool thread, so the button changes
        /// go through Invoke.
        /// </summary>
        private void h_aStatusTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Turned off for the duration of the handler and back on at its end, so a slow status
            // query cannot start a second tick.
            aStatusTimer.Enabled = false;
            // A fresh ServiceController each tick, because a controller caches Status after its
            // first read and would otherwise show a stale state.
            ServiceController sc = new ServiceController("TMGateway");
            if (sc.Status == ServiceControllerStatus.Running)
            {
                if (btnStartService.InvokeRequired)
                {
                    btnStartService.Invoke(new MethodInvoker(DisableStartButton));
                }
                else
                {
                    DisableStartButton();
                }
                if (btnStopService.InvokeRequired)
                {
                    btnStopService.Invoke(new MethodInvoker(EnableStopButton));
                }
                else
                {
                    EnableStopButton();
                }
            }
            else if (sc.Status == ServiceControllerStatus.StartPending || sc.Status == ServiceControllerStatus.StopPending)
            {
                if (btnStartService.InvokeRequired)
                {
                    btnStartService.Invoke(new MethodInvoker(DisableStartButton));
                }
                else
                {
                    DisableStartButton();
                }
                if (btnStopService.InvokeRequired)
                {
                    btnStopService.Invoke(new MethodInvoker(DisableStopButton));
                }
                else
                {
                    DisableStopButton();
                }
            }
            else
            {
                if (btnStartService.InvokeRequired)
                {
                    btnStartService.Invoke(new MethodInvoker(EnableStartButton));
                }
                else
                {
                    EnableStartButton();
                }
                if (btnStopService.InvokeRequired)
                {
                    btnStopService.Invoke(new MethodInvoker(DisableStopButton));
                }
                else
                {
                    DisableStopButton();
                }
            }
            // Re-arms the one-shot timer for the next two-second poll.
            aStatusTimer.Enabled = true;
        }

        private void EnableStartButton()
        {
            btnStartService.Enabled = true;
        }
        private void EnableStopButton()
        {
            btnStopService.Enabled = true;
        }
        private void DisableStartButton()
        {
            btnStartService.Enabled = false;
        }
        private void DisableStopButton()
        {
            btnStopService.Enabled = false;
        }

        /// <summary>
        /// Second poll of the service state: any state other than Running enables start and
        /// disables stop, and Running does the reverse. Button changes are made only when Invoke is
        /// required, which holds on the timer's thread-pool thread.
        /// </summary>
        private void h_aModemPerformanceTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Off while the handler runs and re-armed at its end, the same one-shot pattern as the
            // status timer.
            aModemPerformanceTimer.Enabled = false;
            ServiceController sc = new ServiceController("TMGateway");
            if (sc.Status != ServiceControllerStatus.Running)
            {
                if (btnStartService.InvokeRequired)
                {
                    btnStartService.Invoke(new MethodInvoker(EnableStartButton));
                }
                if (btnStopService.InvokeRequired)
                {
                    btnStopService.Invoke(new MethodInvoker(DisableStopButton));
                }
            }
            else if (sc.Status == ServiceControllerStatus.StartPending || sc.Status == ServiceControllerStatus.StopPending)
            {
                if (btnStartService.InvokeRequired)
                {
                    btnStartService.Invoke(new MethodInvoker(DisableStartButton));
                }
                if (btnStopService.InvokeRequired)
                {
                    btnStopService.Invoke(new MethodInvoker(DisableStopButton));
                }
            }
            else
            {
                if (btnStartService.InvokeRequired)
                {
                    btnStartService.Invoke(new MethodInvoker(DisableStartButton));
                }
                if (btnStopService.InvokeRequired)
                {
                    btnStopService.Invoke(new MethodInvoker(EnableStopButton));
                }
            }
            aModemPerformanceTimer.Enabled = true;
        }

        /// <summary>
        /// Completes one accept, starts reading from the new connection and queues the next accept,
        /// so several service connections can stream log lines at once. Any exception, such as the
        /// listener being closed, ends this accept chain without a message.
        /// </summary>
        private void AcceptConnectionListenCall(IAsyncResult ar)
        {
            try
            {
                Socket listener = (Socket)ar.AsyncState;
                Socket handler = listener.EndAccept(ar);
                // Carries the connection socket and its receive buffer from one read callback to
                // the next.
                StateObject so = new StateObject();
                so.workSocket = handler;
                // Start receiving data.
                handler.BeginReceive(so.buffer, 0, 1024, SocketFlags.None, new AsyncCallback(DateReadCallBack), so);
                //Accept again for new connection
                listener.BeginAccept(new AsyncCallback(AcceptConnectionListenCall), listener);

            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Handles one completed read: decodes it as ASCII, splits it into lines, prepends each
        /// non-empty line to the log list and picks state out of certain lines, then starts the
        /// next read. A read of zero bytes means the peer closed the connection, so no further read
        /// is queued. Each read is handled on its own, so a line cut at a 1024-byte boundary shows
        /// as two entries.
        /// </summary>
        private void DateReadCallBack(IAsyncResult ar)
        {
            try
            {
                string entry = string.Empty;
                int nSizeDataRead = 0;
                // Retrieve the state object and the handler socket
                // from the asynchronous state object.
                StateObject so = (StateObject)ar.AsyncState;
                Socket handler = so.workSocket;
                // Read data from the client socket. 
                nSizeDataRead = handler.EndReceive(ar);

                // Zero bytes means the remote side closed; the connection is then left without
                // another receive.
                if (nSizeDataRead > 0)
                {
                    //Entry
                    entry = Encoding.ASCII.GetString(so.buffer, 0, nSizeDataRead);

                    //Split it by \n
                    string[] entryLines = entry.Split('\n', '\r');

                    //Enter it in the log list
                    for (int i = 0; i < entryLines.Length; i++)
                    {
                        // Splitting on both CR and LF turns "a|b\r\nc" into "a|b", "" and "c"; the
                        // empty piece is skipped below.
                        string tmpStr = entryLines[i];
                        if (tmpStr != string.Empty)
                        {
                            if (lbLogs.InvokeRequired)
                            {
                                lbLogs.Invoke(new MethodInvoker(() =>
                                {
                                    // Newest entries go to the top, with pipes turned into tabs as
                                    // column breaks. TopIndex 0 keeps the top in view only while
                                    // the mouse is outside the list.
                                    lbLogs.Items.Insert(0, tmpStr.Replace("|", "\t"));
                                    if (bIsRBLogsAutoScroll)
                                    {
                                        int numRows = lbLogs.Height / lbLogs.ItemHeight;
                                        lbLogs.TopIndex = 0;
                                    }
                                }
                                ));
                            }
                            else
                            {
                                lbLogs.Items.Insert(0, tmpStr.Replace("|", "\t"));
                                if (bIsRBLogsAutoScroll)
                                {
                                    int numRows = lbLogs.Height / lbLogs.ItemHeight;
                                    lbLogs.TopIndex = 0;
                                }
                            }

                            // A line containing this text re-enables the start button; the check
                            // on InvokeRequired always holds here, since this callback runs off
                            // the UI thread.
                            if (tmpStr.Contains("1002"))
                            {
                                if (btnStopService.InvokeRequired)
                                {
                                    InvokeEnabled(btnStartService, true);
                                }
                            }
                            else if (tmpStr.Contains("Modem Registration Status:"))
                            {
                                // Case-sensitive substring test on the whole line; any line
                                // carrying "Connected" sets the flag, every other registration
                                // line clears it.
                                if (tmpStr.Contains("Connected"))
                                    isLastModemReportConnected = true;
                                else
                                    isLastModemReportConnected = false;
                            }
                            else if (tmpStr.Contains("Modem Signal Quality:"))
                            {
                                // The value is the text after the last colon: "Modem Signal
                                // Quality: 23" gives " 23", and int.TryParse accepts the
                                // surrounding spaces and yields 23.
                                string[] signalQuality = tmpStr.Split(':');
                                if (signalQuality.Length > 0)
                                {
                                    string lastSignalQualityStr = signalQuality[signalQuality.Length - 1];
                                    int lastSignalQuality = 0;
                                    if (int.TryParse(lastSignalQualityStr, out lastSignalQuality))
                                    {
                                        lastModemReportedSignalQuality = lastSignalQuality;
                                    }
                                }
                            }
                        }
                    }
                    // The next read is queued only after the whole chunk has been handled, so
                    // reads on one connection never run at the same time and the shared buffer is
                    // not overwritten mid-use.
                    handler.BeginReceive(so.buffer, 0, 1024, SocketFlags.None, new AsyncCallback(DateReadCallBack), so);
                }
            }
            catch (Exception ex)
            {
                // On any failure, such as the service dropping its connection, another accept is
                // queued so the service can reconnect.
                scLogLocalListener.BeginAccept(new AsyncCallback(AcceptConnectionListenCall), scLogLocalListener);
                return;
            }
        }

        /// <summary>
        /// Runs when the window closes: disposes the modem timer so no further ticks reach controls
        /// being torn down, and disconnects the listener only if it reports itself connected.
        /// </summary>
        private void TMServiceManager_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (aModemPerformanceTimer != null)
            {
                aModemPerformanceTimer.Dispose();
            }
            if (scLogLocalListener != null)
            {
                if (scLogLocalListener.Connected)
                {
                    scLogLocalListener.Disconnect(true);
                }
            }
        }

        #region service control thread fxns


        /// <summary>
        /// Runs on the worker thread started by the start button. It disables the start button
        /// through Invoke, then asks the service controller to start the service; Start returns
        /// once the request is sent, and the status timer later shows the pending and running
        /// states.
        /// </summary>
        private void StartService()
        {

            ServiceController sc;

            //Obtain reference based on name
            sc = new ServiceController("TMGateway");

            //Perform service task here:
            //Need to wrap this in a try-catch block in the event an error occurs
            try
            {
                    //Start the service
                if (btnStartService.InvokeRequired)
                {
                    btnStartService.Invoke(new MethodInvoker(() =>
                    {
                        btnStartService.Enabled = false;
                    }));
                }
                    sc.Start();

            }
            catch (Exception x)
            {
                // Shown on the UI thread, as StopService does; an exception left on this worker
                // thread would end the whole program.
                this.Invoke(new MethodInvoker(() =>
                {
                    MessageBox.Show(this, "Error accessing service. Make sure that you have access to manage services.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }));
            }
        }

        /// <summary>
        /// Runs on the UI thread from the stop button. It returns at once when the service is
        /// already stopped or stopping; otherwise it requests the stop and shows a message if that
        /// request fails, typically for lack of rights to manage services.
        /// </summary>
        private void StopService()
        {

            ServiceController sc;

            //Obtain reference based on name
            sc = new ServiceController("TMGateway");
            if (sc == null)
                return;
            // Stopping a stopped or stopping service would throw, so both states are filtered out
            // first.
            if (sc.Status == ServiceControllerStatus.Stopped || sc.Status == ServiceControllerStatus.StopPending)
                return;
            //Perform service task here:

            //Need to wrap this in a try-catch block in the event an error occurs
            try
            {
                //Stop the service
                if (btnStopService.InvokeRequired)
                {
                    // Only reached when called off the UI thread; from the click handler the
                    // button is left enabled until the next status tick.
                    btnStopService.Invoke(new MethodInvoker(() =>
                    {
                        btnStopService.Enabled = false;
                    }));
                }
                sc.Stop();
            }
            catch (Exception)
            {
                // Invoke works from the UI thread too, so the message shows whichever thread calls
                // StopService.
                this.Invoke(new MethodInvoker(() =>
                {
                    MessageBox.Show(this, "Error accessing service. Make sure that you have access to manage services.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }));
            }

        }

        private void btnStartService_Click(object sender, System.EventArgs e)
        {
            // The start request runs on its own thread so the window stays responsive while the
            // service control manager handles it.
            Thread thStartService = new Thread(new ThreadStart(StartService));
            thStartService.Start();
        }

        #endregion

        /// <summary>
        /// Name: InitializeLoading
        /// 
        /// Purpose: Loads SQL Servers, the gateway log and the settings
        /// 
        /// Remarks: 
        /// </summary>
        private void InitializeLoading()
        {
            try
            {
                // Order: server names first, then the settings, then the log file, which also
                // closes the wait dialog (even when the settings failed). The load handler goes on
                // only then, so its connection check reads the saved server from the combo. Any
                // exception is shown as a bare message box from this worker thread.
                PopulateSqlServers();
                try
                {
                    ShowSettings();
                }
                finally
                {
                    LoadLog();
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        #region Form Routines

        /// <summary>
        /// Name: LoadLog
        /// 
        /// Purpose: loads gateway log
        /// 
        /// Remarks: 
        /// </summary>
        private void LoadLog()
        {
            //Log ----------------------

            string sLogFilePath = Path.Combine(tmServConfig.LogDirectory, "gatewayservice.log");
            // Reads gatewayservice.log from the configured log directory one line at a time. Each
            // line is inserted at index 0, so the file's last line ends up on top, the same order
            // live entries use: a file of lines A, B, C shows as C, B, A. A missing file leaves
            // the list empty.
            if (File.Exists(sLogFilePath))
            {
                using (StreamReader sr = new StreamReader(sLogFilePath))
                {
                    for (string sLogEntryLine; (sLogEntryLine = sr.ReadLine()) != null; )
                    {
                        if (sLogEntryLine != string.Empty)
                        {
                            if (lbLogs.InvokeRequired)
                            {
                                // One synchronous Invoke per line, so the worker waits for the UI
                                // thread on every line and a long file fills the list gradually.
                                lbLogs.Invoke(new MethodInvoker(() =>
                                {
                                    lbLogs.Items.Insert(0, sLogEntryLine.Replace("|", "\t"));
                                    if (bIsRBLogsAutoScroll)
                                    {
                                        int numRows = lbLogs.Height / lbLogs.ItemHeight;
                                        lbLogs.TopIndex = 0;
                                    }
                                }
                                ));
                            }
                            else
                            {
                                lbLogs.Items.Insert(0, sLogEntryLine.Replace("|", "\t"));
                                if (bIsRBLogsAutoScroll)
                                {
                                    int numRows = lbLogs.Height / lbLogs.ItemHeight;
                                    lbLogs.TopIndex = 0;
                                }
                            }
                        }
                    }
                    sr.Close();
                }
            }

            // The wait dialog is closed whether or not the file existed, which releases the
            // ShowDialog call in the load handler.
            if (tmWaitDialog != null)
            {
                if (tmWaitDialog.InvokeRequired)
                {
                    tmWaitDialog.Invoke(new MethodInvoker(() =>
                    {
                        tmWaitDialog.Close();
                    }
                    ));
                }
                else
                {
                    tmWaitDialog.Close();
                }
            }
        }

        /// <summary>
        /// Name: ShowSettings
        /// 
        /// Purpose: loads gateway settings
        /// 
        /// Remarks: 
        /// </summary>
        private void ShowSettings()
        {
            // Copies every saved setting into its control from the loading worker; each write goes
            // through an Invoke helper because the controls belong to the UI thread.
            InvokeSetText(txtLogDirectory, tmServConfig.LogDirectory);

            InvokeSetText(txtArchiveLog, tmServConfig.ArchiveSettings.ArchiveLogDirectory);

            // Size shows the size value; any other method counts as periodic archiving and
            // selects the combo entry for the saved period.
            if (tmServConfig.ArchiveSettings.ArchiveMethod == EArchiveLogType.Size)
            {
                InvokeChecked(rdbArhiveMaxSize, true);
                InvokeValue(nudArchiveMaxSize, (decimal)tmServConfig.ArchiveSettings.ArchiveMaxSize);
            }
            else
            {
                InvokeChecked(rdbArchiveEvery, true);
                // This array's order matches the archive combo filled in LoadComboItems and the
                // switch in the save handler, so an array index is also a combo index. A period
                // not in the array gives IndexOf -1, which leaves the combo with no selection.
                NLog.Targets.FileArchivePeriod[] aArchivePeriods = { NLog.Targets.FileArchivePeriod.None, NLog.Targets.FileArchivePeriod.Minute, NLog.Targets.FileArchivePeriod.Hour, NLog.Targets.FileArchivePeriod.Day, NLog.Targets.FileArchivePeriod.Month, NLog.Targets.FileArchivePeriod.Year };
                InvokeComboSelectedValue(cboArchiveEvery, Array.IndexOf(aArchivePeriods, tmServConfig.ArchiveSettings.ArchivePeriod), false);
            }

            //discover language file from language directory and set items in listview
            DirectoryInfo dirLF = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "LF"));
            FileInfo[] fiLFs = dirLF.GetFiles("*.lf");
            foreach (FileInfo fiLF in fiLFs)
            {
                // Any file whose name contains ENGLISH, in any case, is listed and checked without
                // a load test; lvLFs_ItemChecked keeps it checked afterwards.
                if (fiLF.Name.ToUpper().Contains("ENGLISH"))
                {
                    InvokeLVItemsAddString(lvLFs, fiLF.Name, 0, false);
                    // The add is a synchronous Invoke, so Count already includes the new item and
                    // Count - 1 is its index.
                    InvokeLVItemsChecked(lvLFs, lvLFs.Items.Count - 1, true);
                    continue;//always english
                }

                bool bLoadOk = false;
                try
                {
                    // The LanguageFile is built only as a test: a file is listed only when its
                    // constructor does not throw, and the object is then discarded.
                    LanguageFile lf = new LanguageFile(fiLF.FullName);
                    bLoadOk = true;
                }
                catch
                {
                    bLoadOk = false;
                }

                if (bLoadOk)
                {
                    InvokeLVItemsAddString(lvLFs, fiLF.Name, 0, false);
                    for (int j = 0; j < tmServConfig.ReportLanguages.Length; j++)
                    {
                        // Case-insensitive match on the file name, so a saved "French.lf" checks a
                        // file named "FRENCH.LF".
                        if (fiLF.Name.ToUpper() == tmServConfig.ReportLanguages[j].ToUpper())
                        {
                            InvokeLVItemsChecked(lvLFs, lvLFs.Items.Count - 1, true);
                            break;
                        }
                    }
                }
            }

            //SQL Servers --------------

            InvokeSetText(cboServers, tmServConfig.DBConnectionSettings.Server);

            if (tmServConfig.DBConnectionSettings.UseIntegratedSecurity)
            {
                // Index 0 is Windows authentication and 1 SQL authentication, as filled in
                // LoadComboItems; the change raises cboAuthentication_SelectedIndexChanged, which
                // enables or disables the credential boxes.
                InvokeComboSelectedValue(cboAuthentication, 0,false);
            }
            else
            {
                InvokeComboSelectedValue(cboAuthentication, 1, false);
            }

            InvokeSetText(txtUsername, tmServConfig.DBConnectionSettings.Username);

            // The stored password is encrypted; it is decrypted only when something is stored, and
            // an empty value leaves the box blank.
            if (tmServConfig.DBConnectionSettings.Password.Length > 0)
            {
                InvokeSetText(txtPassword, Utility.DecryptRij(tmServConfig.DBConnectionSettings.Password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256));
            }

            //Notification
            InvokeChecked(chkNotifyEmail, tmServConfig.NotificationSettings.EnableEmailNotification);
            InvokeChecked(chkNotifyMobile, tmServConfig.NotificationSettings.EnableMobileNotification);

            // Joins the addresses with a trailing semicolon each: "a@x" and "b@y" become
            // "a@x;b@y;". Saving splits on ';' and drops empty entries, so the trailing separator
            // round-trips.
            string sEmails = string.Empty;
            foreach (string sEmail in tmServConfig.NotificationSettings.EmailAddressToNotify)
            {
                sEmails += sEmail + ";";
            }
            if (sEmails.Length > 0)
            {
                InvokeSetText(txtNotifyEmail, sEmails);
            }

            string sMobiles = string.Empty;
            foreach (string sMobile in tmServConfig.NotificationSettings.MobileToNotify)
            {
                sMobiles += sMobile + ";";
            }
            if (sMobiles.Length > 0)
            {
                InvokeSetText(txtMobilePhones, sMobiles);
            }

            InvokeSetText(txtEmailSubjectPrefix, tmServConfig.NotificationSettings.EmailSubjectPrefix);

            // StringData holds five pipe-separated fields, the fifth itself being
            // "flag,value,unitIndex"; any other field count leaves these controls at their
            // defaults. For "1|0|1|1|1,30,1" errors are on, warnings off, modem inactivity on with
            // 30 and unit index 1, which is Hour in the inactivity combo.
            string[] stringDataArray = tmServConfig.NotificationSettings.StringData.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (stringDataArray.Length == 5)
            {
                InvokeChecked(chkError, int.Parse(stringDataArray[0]) > 0);
                InvokeChecked(chkWarning, int.Parse(stringDataArray[1]) > 0);
                InvokeChecked(chkServiceStop, int.Parse(stringDataArray[2]) > 0);
                InvokeChecked(chkServiceStart, int.Parse(stringDataArray[3]) > 0);
                string[] modemInaciToNotify = stringDataArray[4].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                InvokeChecked(chkModemInactivity, int.Parse(modemInaciToNotify[0]) > 0);
                // The value must lie inside the control's 1 to 10240 range, otherwise setting
                // NumericUpDown.Value throws.
                InvokeValue(nudModemInactivity, decimal.Parse(modemInaciToNotify[1]));
                InvokeComboSelectedValue(cboModemInactivity, int.Parse(modemInaciToNotify[2]),false);
            }

            InvokeSetText(txtSmtpServer, tmServConfig.NotificationSettings.SmtpServer);
            InvokeSetText(txtSmtpPort, tmServConfig.NotificationSettings.SmtpPort.ToString());
            InvokeSetText(txtSmtpUser, tmServConfig.NotificationSettings.SmtpUser);
            InvokeChecked(chkUseSSL, tmServConfig.NotificationSettings.UseSSL);
            // The SMTP password is decrypted the same way as the database password and only when
            // one is stored.
            if (tmServConfig.NotificationSettings.SmtpPassword.Length > 0)
            {
                InvokeSetText(txtSmtpPwd, Utility.DecryptRij(tmServConfig.NotificationSettings.SmtpPassword, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256));
            }
        }

        /// <summary>
        /// Sets Text on the control's own thread. Invoke is synchronous, so the worker continues
        /// only after the UI thread has applied the value.
        /// </summary>
        private void InvokeSetText(Control ctrl, string sText)
        {
            if (ctrl.InvokeRequired)
            {
                ctrl.Invoke(new MethodInvoker(() => { ctrl.Text = sText; })); return;
            }
            ctrl.Text = sText;
        }

        /// <summary>
        /// Sets Checked on a RadioButton or CheckBox, on the UI thread when needed; any other
        /// control type throws ArgumentException. Checking a radio button unchecks its siblings and
        /// raises their CheckedChanged handlers.
        /// </summary>
        private void InvokeChecked(Control ctrl, bool bChecked)
        {
            bool invokeRequired = ctrl.InvokeRequired;
            if (ctrl is RadioButton)
            {
                if (invokeRequired)
                {
                    ctrl.Invoke(new MethodInvoker(() => { (ctrl as System.Windows.Forms.RadioButton).Checked = bChecked; })); return;
                }
                (ctrl as System.Windows.Forms.RadioButton).Checked = bChecked;
                return;
            }

            if (ctrl is CheckBox)
            {
                if (invokeRequired)
                {
                    ctrl.Invoke(new MethodInvoker(() => { (ctrl as System.Windows.Forms.CheckBox).Checked = bChecked; })); return; 
                }
                (ctrl as System.Windows.Forms.CheckBox).Checked = bChecked;
                return;
            }
            throw new ArgumentException("Unknown control with checked type property");
        }
        /// <summary>
        /// Sets Value on a NumericUpDown and ignores other controls. The object must be a boxed
        /// decimal: unboxing a boxed int with (decimal) throws InvalidCastException, which is why
        /// callers cast to decimal first.
        /// </summary>
        private void InvokeValue(Control ctrl, object value)
        {
            bool invokeRequired = ctrl.InvokeRequired;

            if (ctrl is NumericUpDown)
            {
                if (invokeRequired)
                {
                    ctrl.Invoke(new MethodInvoker(() => { (ctrl as System.Windows.Forms.NumericUpDown).Value = (decimal)value; })); return;
                }
                (ctrl as System.Windows.Forms.NumericUpDown).Value = (decimal)value;
            }
        }

        /// <summary>
        /// With bSelectedValue true it sets SelectedValue; otherwise it sets SelectedIndex, and the
        /// value must then be a boxed int. Every caller in this form passes false and an index.
        /// </summary>
        private void InvokeComboSelectedValue(Control ctrl, object value, bool bSelectedValue)
        {
            bool invokeRequired = ctrl.InvokeRequired;
            if (ctrl is ComboBox)
            {
                if (invokeRequired)
                {
                    if (bSelectedValue)
                    {
                        ctrl.Invoke(new MethodInvoker(() => { (ctrl as System.Windows.Forms.ComboBox).SelectedValue = value; })); return;
                    }
                    else
                    {
                        ctrl.Invoke(new MethodInvoker(() => { (ctrl as System.Windows.Forms.ComboBox).SelectedIndex = (int)value; })); return;
                    }
                }
                if (bSelectedValue)
                {
                    (ctrl as System.Windows.Forms.ComboBox).SelectedValue = value;
                }
                else
                {
                    (ctrl as System.Windows.Forms.ComboBox).SelectedIndex = (int)value;
                }
            }
        }

        /// <summary>
        /// Adds a list item with an image from imgIcons, whose index 0 is the language icon, and
        /// sets its check state. It acts only when called off the UI thread; all its callers run on
        /// the loading worker.
        /// </summary>
        private void InvokeLVItemsAddString(ListView lv, string sName, int nImageIndex, bool bChecked)
        {
            if (lv.InvokeRequired)
            {
                lv.Invoke(new MethodInvoker(() =>
                {
                    lv.Items.Add(sName, nImageIndex); lv.Items[lv.Items.Count - 1].Checked = bChecked;
                }));
            }
        }

        /// <summary>
        /// Sets the check state of the item at nIndex, again only when called off the UI thread.
        /// </summary>
        private void InvokeLVItemsChecked(ListView lv, int nIndex, bool bChecked)
        {
            if (lv.InvokeRequired)
            {
                lv.Invoke(new MethodInvoker(() =>
                {
                    lv.Items[nIndex].Checked = bChecked;
                }));
            }
        }

        /// <summary>
        /// Enables or disables a control through Invoke; it does nothing when called on the UI
        /// thread.
        /// </summary>
        private void InvokeEnabled(Control ctrl, bool bEnabled)
        {
            if (ctrl.InvokeRequired)
            {
                ctrl.Invoke(new MethodInvoker(() =>
                {
                    ctrl.Enabled = bEnabled;
                }));
            }
        }


        /// <summary>
        /// Name: LoadComboItems
        /// 
        /// Purpose: loads items of combo boxes
        /// 
        /// Remarks: 
        /// </summary>
        private void LoadComboItems()
        {
            //Database ---------------
            cboAuthentication.Items.Add(m_rmResourceManager.GetString("WindowsAuthentication"));
            cboAuthentication.Items.Add(m_rmResourceManager.GetString("SqlAuthentication"));
            // Selecting index 0 raises cboAuthentication_SelectedIndexChanged, so the credential
            // boxes start disabled until saved settings choose SQL authentication.
            cboAuthentication.SelectedIndex = 0;

            cboArchiveEvery.Items.Add(m_rmResourceManager.GetString("None"));
            cboArchiveEvery.Items.Add(m_rmResourceManager.GetString("Minute"));
            cboArchiveEvery.Items.Add(m_rmResourceManager.GetString("Hour"));
            cboArchiveEvery.Items.Add(m_rmResourceManager.GetString("Day"));
            cboArchiveEvery.Items.Add(m_rmResourceManager.GetString("Month"));
            cboArchiveEvery.Items.Add(m_rmResourceManager.GetString("Year"));
            cboArchiveEvery.SelectedIndex = 0;

            cboModemInactivity.Items.Add(m_rmResourceManager.GetString("Minute"));
            cboModemInactivity.Items.Add(m_rmResourceManager.GetString("Hour"));
            cboModemInactivity.Items.Add(m_rmResourceManager.GetString("Day"));
            cboModemInactivity.SelectedIndex = 0;
        }

        /// <summary>
        /// The inactivity value and its unit are usable only while inactivity alerts are checked.
        /// </summary>
        private void chkModemInactivity_CheckedChanged(object sender, System.EventArgs e)
        {
            nudModemInactivity.Enabled = chkModemInactivity.Checked;
            cboModemInactivity.Enabled = chkModemInactivity.Checked;
        }

        /// <summary>
        /// Shared by the e-mail and mobile check boxes. The event flags and subject prefix are
        /// enabled if either channel is on, the inactivity value and unit also need their own check
        /// box, the SMTP fields and address list follow e-mail alone, and the phone list follows
        /// mobile alone.
        /// </summary>
        private void notificationCheckBox_CheckChanged(object sender, System.EventArgs e)
        {
            if (chkNotifyEmail.Checked || chkNotifyMobile.Checked)
            {
                chkError.Enabled = true;
                chkWarning.Enabled = true;
                chkServiceStart.Enabled = true;
                chkServiceStop.Enabled = true;
                chkModemInactivity.Enabled = true;
                nudModemInactivity.Enabled = chkModemInactivity.Checked;
                cboModemInactivity.Enabled = chkModemInactivity.Checked;
                txtEmailSubjectPrefix.Enabled = true;
            }
            else
            {
                txtEmailSubjectPrefix.Enabled = false;
                chkError.Enabled = false;
                chkWarning.Enabled = false;
                chkServiceStart.Enabled = false;
                chkServiceStop.Enabled = false;
                chkModemInactivity.Enabled = false;
                chkUseSSL.Enabled = false;
                nudModemInactivity.Enabled = false;
                cboModemInactivity.Enabled = false;
            }
            txtSmtpPort.Enabled = chkNotifyEmail.Checked;
            chkUseSSL.Enabled = chkNotifyEmail.Checked;
            txtSmtpServer.Enabled = chkNotifyEmail.Checked;
            txtSmtpPwd.Enabled = chkNotifyEmail.Checked;
            txtSmtpUser.Enabled = chkNotifyEmail.Checked;
            txtNotifyEmail.Enabled = chkNotifyEmail.Checked;

            txtMobilePhones.Enabled = chkNotifyMobile.Checked;
        }

        /// <summary>
        /// Reruns SQL Server discovery for the refresh button on a worker thread: clears the combo,
        /// adds each found server by its ToString text, then closes and disposes the wait dialog.
        /// Any exception is swallowed.
        /// </summary>
        public void RefreshSqlServers()
        {
            try
            {
                // The clear happens only through Invoke, which holds on the refresh worker thread.
                if (cboServers.InvokeRequired)
                {
                    cboServers.Invoke(new MethodInvoker(() =>
                    {
                        cboServers.Items.Clear();
                    }));
                }
                SqlServerInfo[] asSqlServerInfo = SqlServerInfo.Seek();

                foreach (SqlServerInfo asqlSrvrInfo in asSqlServerInfo)
                {
                    string sServerName = asqlSrvrInfo.ToString();
                    if (cboServers.InvokeRequired)
                    {
                        cboServers.Invoke(new MethodInvoker(() =>
                        {
                            cboServers.Items.Add(sServerName);
                        }));
                    }
                    else
                    {
                        cboServers.Items.Add(sServerName);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // A failed discovery closes the wait dialog too, so the window is not left blocked.
                if (tmWaitDialog != null)
                {
                    if (tmWaitDialog.InvokeRequired)
                    {
                        tmWaitDialog.Invoke(new MethodInvoker(() =>
                        {
                            tmWaitDialog.Close();
                            tmWaitDialog.Dispose();
                        }
                        ));
                    }
                    else
                    {
                        tmWaitDialog.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Appends discovered servers to the combo without clearing it and swallows any failure, so
        /// a failed discovery does not stop the rest of the loading sequence.
        /// </summary>
        public void PopulateSqlServers()
        {
            try
            {
                SqlServerInfo[] asSqlServerInfo = SqlServerInfo.Seek();

                foreach (SqlServerInfo asqlSrvrInfo in asSqlServerInfo)
                {
                    string sServerName = asqlSrvrInfo.ToString();
                    if (cboServers.InvokeRequired)
                    {
                        cboServers.Invoke(new MethodInvoker(() =>
                        {
                            cboServers.Items.Add(sServerName);
                        }));
                    }
                    else
                    {
                        cboServers.Items.Add(sServerName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region UI Events

        private void btnTestConnection_Click(object sender, System.EventArgs e)
        {
            // The check runs on a worker thread while the modal wait dialog blocks input;
            // CheckConnection closes the dialog when the test ends.
            Thread thCheckConn = new Thread(new ThreadStart(CheckConnection));
            tmWaitDialog = new TMWaitDialog();
            thCheckConn.Start();
            tmWaitDialog.LabelString = m_rmResourceManager.GetString("StatusDbConnecting");
            tmWaitDialog.ShowDialog(this.Owner);
        }

        private void btnRefreshServer_Click(object sender, System.EventArgs e)
        {
            // Discovery runs on a worker; RefreshSqlServers closes the dialog when it finishes.
            Thread thRefreshServer = new Thread(new ThreadStart(RefreshSqlServers));
            tmWaitDialog = new TMWaitDialog();
            thRefreshServer.Start();
            tmWaitDialog.LabelString = m_rmResourceManager.GetString("PleaseWait");
            tmWaitDialog.ShowDialog(this.Owner);
        }

        /// <summary>
        /// Opens and closes one connection to test access. The server comes from the server combo's
        /// current text, but the database, authentication mode and credentials come from the saved
        /// settings, not from the boxes. For server "SRV\SQLEXPRESS" with Windows authentication
        /// the string is Data Source=SRV\SQLEXPRESS, the saved Initial Catalog and Integrated
        /// Security=True.
        /// </summary>
        public bool SqlServerConnectionOk()
        {
            bool ok = false;
            //Connection String ------------
            string sServerName = cboServers.Text;

            SqlConnectionStringBuilder scsbConnectionString = new SqlConnectionStringBuilder();

            scsbConnectionString.DataSource = sServerName;
            scsbConnectionString.InitialCatalog = tmServConfig.DBConnectionSettings.DatabaseName;
            if (tmServConfig.DBConnectionSettings.UseIntegratedSecurity)
            {
                scsbConnectionString.IntegratedSecurity = true;
            }
            else
            {
                scsbConnectionString.UserID = tmServConfig.DBConnectionSettings.Username;
                // Saved passwords are stored encrypted, so they are decrypted before going into
                // the connection string.
                scsbConnectionString.Password = Utility.DecryptRij(tmServConfig.DBConnectionSettings.Password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);
            }
            SqlConnection sqlConn = new SqlConnection(scsbConnectionString.ConnectionString);
            try
            {
                sqlConn.Open();
                ok = true;
            }
            catch (Exception exSQLConn)
            {
                // The message is kept so the caller can show why the attempt failed.
                m_sErrorCheck = exSQLConn.Message;
                ok = false;
            }
            finally
            {
                // Close runs whether or not Open succeeded.
                sqlConn.Close();
            }
            return ok;
        }

        /// <summary>
        /// Runs the connection test on a worker thread, closes and disposes the wait dialog first
        /// so the result box is not hidden behind it, then shows success or the saved failure
        /// message on the UI thread.
        /// </summary>
        private void CheckConnection()
        {
            bool ok = SqlServerConnectionOk() ;
            if (tmWaitDialog != null)
            {
                if (tmWaitDialog.InvokeRequired)
                {
                    tmWaitDialog.Invoke(new MethodInvoker(() =>
                    {
                        tmWaitDialog.Close(); tmWaitDialog.Dispose();
                    }
                    ));
                }
                else
                {
                    tmWaitDialog.Close();
                }
            }
            if (ok)
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        MessageBox.Show(this, m_rmResourceManager.GetString("DBConnOk"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }));
                }
                else
                {
                    MessageBox.Show(this, m_rmResourceManager.GetString("DBConnOk"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                if (InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        MessageBox.Show(this, m_rmResourceManager.GetString("DBConnFailed") + " : " + m_sErrorCheck, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }));
                }
                else
                {
                    MessageBox.Show(this, m_rmResourceManager.GetString("DBConnFailed") + " : " + m_sErrorCheck, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // The dialog was already disposed above, so the IsDisposed check skips this second
            // close.
            if (tmWaitDialog != null)
            {
                if (!tmWaitDialog.IsDisposed)
                {
                    if (tmWaitDialog.InvokeRequired)
                    {
                        tmWaitDialog.Invoke(new MethodInvoker(() =>
                        {
                            tmWaitDialog.Close(); tmWaitDialog.Dispose();
                        }
                        ));
                    }
                    else
                    {
                        tmWaitDialog.Close();
                    }
                }
            }
        }


        //Log Tab Controls ----------------------------
        private void btnBrowseLogDirc_Click(object sender, System.EventArgs e)
        {
            // Handles both browse buttons; the sender chooses which text box receives the folder.
            // The dialog opens at the current path of that box, and the box changes only when the
            // user confirms with OK.
            FolderBrowserDialog fbDialog = new FolderBrowserDialog();
            fbDialog.ShowNewFolderButton = true;
            if (sender == btnBrowseLogDir)
            {
                if (txtLogDirectory.Text != string.Empty)
                {
                    fbDialog.Description = m_rmResourceManager.GetString("SelectServiceLogDirectory");
                    fbDialog.SelectedPath = txtLogDirectory.Text;
                    if (fbDialog.ShowDialog() == DialogResult.OK)
                    {
                        txtLogDirectory.Text = fbDialog.SelectedPath;
                    }
                }
            }
            else if (sender == btnBrowseArchiveDir)
            {
                if (txtLogDirectory.Text != string.Empty)
                {
                    fbDialog.Description = m_rmResourceManager.GetString("SelectServiceArchiveLogDirectory");
                    fbDialog.SelectedPath = txtArchiveLog.Text;
                    if (fbDialog.ShowDialog() == DialogResult.OK)
                    {
                        txtArchiveLog.Text = fbDialog.SelectedPath;
                    }
                }
            }
        }


        private void InitializeModemChart()
        {
        }

        /// <summary>
        /// Plots six points of received-SMS counts for the recipient named by the series. The query
        /// groups rows since dtBefore by minute of the hour, newest minute first; the loop then
        /// walks six minutes back from that minute and plots x = 0..5. Rows for minute 42 = 3 and
        /// minute 40 = 1 give points 3, 0, 1, 0, 0, 0. With no rows the start minute is 0 and all
        /// six points are 0.
        /// </summary>
        private void PlotSmsCount(Series chartSeries, DateTime dtBefore)
        {
            // Connection string from the saved settings with the password decrypted.
            SqlConnection scnx = new SqlConnection(tmServConfig.DBConnectionSettings.GetConnString(Utility.DecryptRij(tmServConfig.DBConnectionSettings.Password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256)));
            string sSql = "SELECT  COUNT(*) as mxtotal,datepart(minute,DateTimeReceived) as mxsec FROM inboundsms  where receipient = @receipient and DateTimeReceived between @dtBefore and getdate()  group by datepart(minute,DateTimeReceived) order by mxsec desc";
            DataTable dtbl = new DataTable();
            try
            {
                scnx.Open();
                SqlCommand sqlcmd = new SqlCommand(sSql, scnx);
                // The recipient and start time are passed as parameters rather than joined into
                // the SQL text.
                sqlcmd.Parameters.AddWithValue("@receipient", chartSeries.Name);
                sqlcmd.Parameters.AddWithValue("@dtBefore", dtBefore);
                SqlDataAdapter sqladp = new SqlDataAdapter(sqlcmd);
                sqladp.Fill(dtbl);
                int nxSecond = 0;
                if (dtbl.Rows.Count > 0)
                {
                    nxSecond = int.Parse(dtbl.Rows[0]["mxsec"].ToString());
                }
                int nXValue = 0;
                for (int i = 0; i <= 5; i++)
                {
                    // The filter text is built only from an integer, so the DataTable.Select
                    // expression is always well-formed.
                    DataRow[] aDrInbSms = dtbl.Select("mxsec = " + nxSecond);
                    if (aDrInbSms != null)
                    {
                        if (aDrInbSms.Length > 0)
                        {
                            chartSeries.Points.AddXY(nXValue, double.Parse(aDrInbSms[0]["mxtotal"].ToString()));
                        }
                        else
                        {
                            chartSeries.Points.AddXY(nXValue, 0);
                        }
                    }
                    nxSecond--;
                    nXValue++;
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // Runs even after an error; any query failure is swallowed and simply leaves the
                // series without points.
                scnx.Close();
            }
            dtBeforeCounter = DateTime.Now;
        }

        private void h_tbTraffic_Resize(object sender, EventArgs e)
        {
        }


        private void button1_Click(object sender, EventArgs e)
        {
            LINQ_SQL_CommunicationDataContext cmddc = new LINQ_SQL_CommunicationDataContext(tmServConfig.DBConnectionSettings.GetConnString(Utility.DecryptRij(tmServConfig.DBConnectionSettings.Password, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256)));
            OutboundSMS obSms = new OutboundSMS();
            obSms.Destination = "+15550100123";
            obSms.MessageText = "test";

            obSms.Sender = "Q89KAA1042608306";
            obSms.Status = (int)TMOutboundSMSStatus.WaitingForSend;

            cmddc.OutboundSMS.InsertOnSubmit(obSms);
            cmddc.SubmitChanges();
        }

        /// <summary>
        /// Builds fresh database, archive and notification objects from the controls, replaces the
        /// old ones on the shared settings and writes the settings next to the service executable.
        /// Any exception shows a generic failure message; members assigned before the failure stay
        /// changed in memory even though nothing was written.
        /// </summary>
        private void btnSaveSettings_Click(object sender, System.EventArgs e)
        {
            try
            {
                string sBasePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Pelvotra.M1.Gateway.Service.exe");
                tmServConfig.LogDirectory = txtLogDirectory.Text;

                //Database
                TMDBConnectionSettings dbSettings = new TMDBConnectionSettings();
                // The database name is not editable on this form, so it is carried over from the
                // current settings.
                dbSettings.DatabaseName = tmServConfig.DBConnectionSettings.DatabaseName;
                dbSettings.Server = cboServers.Text;
                // Index 0 of the authentication combo means Windows authentication.
                dbSettings.UseIntegratedSecurity = (cboAuthentication.SelectedIndex == 0);
                dbSettings.Username = txtUsername.Text;
                // The password is encrypted before storing, even when the box is empty.
                dbSettings.Password = Utility.EncryptRij(txtPassword.Text, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);

                tmServConfig.DBConnectionSettings = dbSettings;

                //Archiving
                TMArchiveSettings archSettings = new TMArchiveSettings();
                archSettings.ArchiveLogDirectory = txtArchiveLog.Text;
                // The control has no decimal places, so 512 becomes "512" and parses to 512.
                archSettings.ArchiveMaxSize = int.Parse(nudArchiveMaxSize.Value.ToString());
                if (rdbArchiveEvery.Checked)
                {
                    archSettings.ArchiveMethod = EArchiveLogType.Time;
                }
                else
                {
                    archSettings.ArchiveMethod = EArchiveLogType.Size;
                }
                // Indexes follow the order filled in LoadComboItems; with no selection (-1) the
                // default case leaves ArchivePeriod unset by this method.
                switch (cboArchiveEvery.SelectedIndex)
                {
                    case 0:
                        archSettings.ArchivePeriod = NLog.Targets.FileArchivePeriod.None;
                        break;
                    case 1:
                        archSettings.ArchivePeriod = NLog.Targets.FileArchivePeriod.Minute;
                        break;
                    case 2:
                        archSettings.ArchivePeriod = NLog.Targets.FileArchivePeriod.Hour;
                        break;
                    case 3:
                        archSettings.ArchivePeriod = NLog.Targets.FileArchivePeriod.Day;
                        break;
                    case 4:
                        archSettings.ArchivePeriod = NLog.Targets.FileArchivePeriod.Month;
                        break;
                    case 5:
                        archSettings.ArchivePeriod = NLog.Targets.FileArchivePeriod.Year;
                        break;
                    default: break;
                }
                tmServConfig.ArchiveSettings = archSettings;

                // Checked items by file name become the report languages; English is always among
                // them because its item cannot be unchecked.
                ArrayList alSelectedLangs = new ArrayList();
                foreach (ListViewItem lvi in lvLFs.Items)
                {
                    if (lvi.Checked)
                    {
                        alSelectedLangs.Add(lvi.Text);
                    }
                }
                tmServConfig.ReportLanguages = (string[])alSelectedLangs.ToArray(typeof(string));
                //Notification
                TMNotificationSettings notifSettings = new TMNotificationSettings();
                notifSettings.SmtpServer = txtSmtpServer.Text;
                notifSettings.SmtpUser = txtSmtpUser.Text;
                // The key filter only blocks non-digit typing, so an empty or pasted non-numeric
                // port makes int.Parse throw here and the save stops with the failure message.
                notifSettings.SmtpPort = int.Parse(txtSmtpPort.Text);
                notifSettings.UseSSL = chkUseSSL.Checked;
                notifSettings.SmtpPassword = Utility.EncryptRij(txtSmtpPwd.Text, Pelvotra.M1.Configuration.Constants.RijPassPhrase, Pelvotra.M1.Configuration.Constants.RijSaltPhrase, Pelvotra.M1.Configuration.Constants.RijAlgo, 2, Pelvotra.M1.Configuration.Constants.RijInitVector, 256);
                notifSettings.EnableMobileNotification = chkNotifyMobile.Checked;
                notifSettings.EnableEmailNotification = chkNotifyEmail.Checked;
                notifSettings.EmailSubjectPrefix = txtEmailSubjectPrefix.Text;
                // Splitting on ';' drops empty parts: "a@x;;b@y;" gives "a@x" and "b@y".
                notifSettings.EmailAddressToNotify = txtNotifyEmail.Text.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                notifSettings.MobileToNotify = txtMobilePhones.Text.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                
                //Error|Warning|ServiceStop|ServiceStart|ModemInactivity,ModemInactivityValue,ModemInactivityUnitIndex
                string sFlagStrings = string.Format("{0}|{1}|{2}|{3}|{4},{5},{6}", chkError.Checked ? "1" : "0", chkWarning.Checked ? "1" : "0", chkServiceStop.Checked ? "1" : "0", chkServiceStart.Checked ? "1" : "0", chkModemInactivity.Checked ? "1" : "0", nudModemInactivity.Value.ToString(), cboModemInactivity.SelectedIndex.ToString());
                notifSettings.StringData = sFlagStrings;

                tmServConfig.NotificationSettings = notifSettings;

                // Written only after every field is set; a failure here lands in the catch and is
                // reported as a failed save.
                tmServConfig.Save(sBasePath);

                // After saving with SQL authentication the new settings are tested at once and the
                // user is warned if the connection fails.
                if (!tmServConfig.DBConnectionSettings.UseIntegratedSecurity)
                {
                    bool connectionOk = this.SqlServerConnectionOk();
                    if (!connectionOk)
                    {
                        MessageBox.Show(this, m_rmResourceManager.GetString("ConnectionToDBFailed"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    if (connectionOk && tmServConfig.DBConnectionSettings.Server.Length > 0)
                    {
                        InitializeModemChart();
                    }
                }
                dtBeforeCounter = DateTime.Now.Subtract(new TimeSpan(0, 5, 0));

                // A fresh one-shot 60-second modem timer is created and wired to the same handler,
                // which re-arms it on each tick.
                aModemPerformanceTimer = new System.Timers.Timer(60000);
                aModemPerformanceTimer.Elapsed += new System.Timers.ElapsedEventHandler(h_aModemPerformanceTimer_Elapsed);

                aModemPerformanceTimer.AutoReset = false;
                dtBeforeCounter = DateTime.Now;
                aModemPerformanceTimer.Enabled = true;

                MessageBox.Show(this, m_rmResourceManager.GetString("ServiceSettingsSaved"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception)
            {
                MessageBox.Show(this, m_rmResourceManager.GetString("UnableToSaveServiceSettings"),
                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The settings page is disabled while the service is running, so settings are edited only
        /// while it is stopped. The state is read only when that tab is selected, so a service
        /// started while the page is open leaves it enabled.
        /// </summary>
        private void tmMainServerTab_TabChanged(object sender, System.EventArgs e)
        {
            if (tbcMainServerTab.SelectedIndex == tbMessageServerSettings.TabIndex)//settings tab
            {
                ServiceController serviceController = new ServiceController("TMGateway");
                if (serviceController.Status == ServiceControllerStatus.Running)
                {
                    tbMessageServerSettings.Enabled = false;
                    return;
                }
                tbMessageServerSettings.Enabled = true;
            }
        }

        #region Buttons
        private void btnStopService_Click(object sender, System.EventArgs e)
        {
            // Runs on the UI thread; ServiceController.Stop only sends the request, so the call
            // returns quickly.
            StopService();
        }

        private void lnkViewArchives_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // The viewer opens the saved archive directory, not a path typed in the box and not
            // yet saved.
            TMViewArchive tmViewArchiveDlg = new TMViewArchive();
            tmViewArchiveDlg.ArchiveDirectory = tmServConfig.ArchiveSettings.ArchiveLogDirectory;
            tmViewArchiveDlg.ShowDialog(this);
        }
        #endregion

        #region Control Reaction
        private void txtSmtpPort_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // A single typed digit matches the pattern and control keys such as Backspace pass
            // through; every other key is swallowed. Pasted text is not filtered.
            if (Regex.IsMatch(e.KeyChar.ToString(), "\\d+") == false)
                if (!char.IsControl(e.KeyChar))
                    e.Handled = true;
        }

        private void lvLFs_ItemChecked(object sender, System.Windows.Forms.ItemCheckedEventArgs e)
        {
            //English always stays checked
            if (e.Item.Text.ToUpper().Contains("ENGLISH"))
            {
                // Setting Checked back to true raises ItemChecked again; that second call sees the
                // item checked and does nothing, so there is no loop.
                if (e.Item.Checked == false)
                {
                    e.Item.Checked = true;
                    return;
                }
            }
        }

        private void cboAuthentication_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Index 0, Windows authentication, needs no user name or password, so both boxes are
            // disabled.
            if (cboAuthentication.SelectedIndex == 0)
            {
                txtUsername.Enabled = false;
                txtPassword.Enabled = false;
            }
            else
            {
                txtUsername.Enabled = true;
                txtPassword.Enabled = true;
            }
        }

        /// <summary>
        /// Both radio buttons share this handler, so it runs for the one being unchecked as well as
        /// the one being checked; either way the state ends up matching the checked button.
        /// </summary>
        private void rdbArchiveType_CheckedChanged(object sender, System.EventArgs e)
        {
            if (rdbArchiveEvery.Checked)
            {
                nudArchiveMaxSize.Enabled = false;
                cboArchiveEvery.Enabled = true;
                return;
            }
            if (rdbArhiveMaxSize.Checked)
            {
                nudArchiveMaxSize.Enabled = true;
                cboArchiveEvery.Enabled = false;
            }
        }

        private void chkNotifyMobile_CheckedChanged(object sender, EventArgs e)
        {
            txtMobilePhones.Enabled = chkNotifyMobile.Checked;
        }

        /// <summary>
        /// Auto-scroll flag: true snaps the log list to its newest entry at the top after each
        /// insert. The mouse entering the list turns it off so reading is not disturbed, and
        /// leaving turns it back on; it is written on the UI thread and read inside the Invoke
        /// calls.
        /// </summary>
        private bool bIsRBLogsAutoScroll = true;
        private void h_rtbLogs_MouseEnter(object sender, EventArgs e)
        {
            bIsRBLogsAutoScroll = false;
        }

        private void h_rtbLogs_MouseLeave(object sender, EventArgs e)
        {
            bIsRBLogsAutoScroll = true;
        }
        #endregion
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the designer components such as the image list;
            // when called with disposing false, managed objects are left alone.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // The base Form releases the window and its child controls.
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// This method is required for Windows Form Designer support.
        /// Do not change the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TMServiceManager));
            
            this.imgIcons = new System.Windows.Forms.ImageList(this.components);

            this.panel5 = new System.Windows.Forms.Panel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.lblVersion = new System.Windows.Forms.Label();
            this.tbcMainServerTab = new Pelvotra.M1.Win.UI.Controls.TMTabControl();
            this.tbLogs = new Pelvotra.M1.Win.UI.Controls.TMTabPage();
            this.lbLogs = new System.Windows.Forms.ListBox();
            this.tbMessageServerSettings = new Pelvotra.M1.Win.UI.Controls.TMTabPage();
            this.panel4 = new System.Windows.Forms.Panel();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.chkNotifyMobile = new System.Windows.Forms.CheckBox();
            this.panel7 = new System.Windows.Forms.Panel();
            this.txtMobilePhones = new System.Windows.Forms.TextBox();
            this.chkUseSSL = new System.Windows.Forms.CheckBox();
            this.label12 = new System.Windows.Forms.Label();
            this.txtSmtpPort = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtEmailSubjectPrefix = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtSmtpUser = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtSmtpPwd = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtSmtpServer = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cboModemInactivity = new System.Windows.Forms.ComboBox();
            this.nudModemInactivity = new System.Windows.Forms.NumericUpDown();
            this.label11 = new System.Windows.Forms.Label();
            this.chkServiceStart = new System.Windows.Forms.CheckBox();
            this.chkModemInactivity = new System.Windows.Forms.CheckBox();
            this.chkWarning = new System.Windows.Forms.CheckBox();
            this.chkServiceStop = new System.Windows.Forms.CheckBox();
            this.chkError = new System.Windows.Forms.CheckBox();
            this.txtNotifyEmail = new System.Windows.Forms.TextBox();
            this.chkNotifyEmail = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.lvLFs = new System.Windows.Forms.ListView();
            this.label10 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lnkViewArchives = new System.Windows.Forms.LinkLabel();
            this.label8 = new System.Windows.Forms.Label();
            this.nudArchiveMaxSize = new System.Windows.Forms.NumericUpDown();
            this.btnBrowseArchiveDir = new System.Windows.Forms.Button();
            this.rdbArhiveMaxSize = new System.Windows.Forms.RadioButton();
            this.label9 = new System.Windows.Forms.Label();
            this.txtArchiveLog = new System.Windows.Forms.TextBox();
            this.cboArchiveEvery = new System.Windows.Forms.ComboBox();
            this.rdbArchiveEvery = new System.Windows.Forms.RadioButton();
            this.label7 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.btnBrowseLogDir = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.txtLogDirectory = new System.Windows.Forms.TextBox();
            this.btnSaveSettings = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.grbDBSettings = new System.Windows.Forms.GroupBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.lblServer = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnTestConnection = new System.Windows.Forms.Button();
            this.lblUsername = new System.Windows.Forms.Label();
            this.cboServers = new System.Windows.Forms.ComboBox();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.lblAuthentication = new System.Windows.Forms.Label();
            this.cboAuthentication = new System.Windows.Forms.ComboBox();
            this.btnRefreshServer = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnStartService = new System.Windows.Forms.Button();
            this.btnStopService = new System.Windows.Forms.Button();
            this.panel6.SuspendLayout();
            this.tbcMainServerTab.SuspendLayout();
            this.tbLogs.SuspendLayout();
            this.tbMessageServerSettings.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudModemInactivity)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudArchiveMaxSize)).BeginInit();
            this.grbDBSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();

			this.imgIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgIcons.ImageStream")));

			this.imgIcons.TransparentColor = System.Drawing.Color.Transparent;
			this.imgIcons.Images.SetKeyName(0, "lf_32.png");

			resources.ApplyResources(this.panel5, "panel5");
			this.panel5.Name = "panel5";

			this.panel6.Controls.Add(this.lblVersion);
			this.panel6.Controls.Add(this.pictureBox1);
			this.panel6.Controls.Add(this.btnStartService);
			this.panel6.Controls.Add(this.btnStopService);
			resources.ApplyResources(this.panel6, "panel6");
			this.panel6.Name = "panel6";

			resources.ApplyResources(this.lblVersion, "lblVersion");
			this.lblVersion.Name = "lblVersion";

			this.tbcMainServerTab.ActiveColor = System.Drawing.Color.White;
			this.tbcMainServerTab.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(57)))), ((int)(((byte)(85)))));
			this.tbcMainServerTab.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(31)))), ((int)(((byte)(36)))));
			this.tbcMainServerTab.Controls.Add(this.tbLogs);
			this.tbcMainServerTab.Controls.Add(this.tbMessageServerSettings);
			resources.ApplyResources(this.tbcMainServerTab, "tbcMainServerTab");
			this.tbcMainServerTab.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(31)))), ((int)(((byte)(36)))));
			this.tbcMainServerTab.ImageIndex = -1;
			this.tbcMainServerTab.ImageList = null;
			this.tbcMainServerTab.InactiveColor = System.Drawing.SystemColors.Window;
			this.tbcMainServerTab.Name = "tbcMainServerTab";
			this.tbcMainServerTab.ScrollButtonStyle = Pelvotra.M1.Win.UI.Controls.TMScrollButtonStyle.Both;
			this.tbcMainServerTab.SelectedIndex = 0;
			this.tbcMainServerTab.SelectedTab = this.tbLogs;
			this.tbcMainServerTab.TabDock = System.Windows.Forms.DockStyle.Top;
			this.tbcMainServerTab.TabDrawer = null;
			this.tbcMainServerTab.TabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbcMainServerTab.TabChanged += new System.EventHandler(this.tmMainServerTab_TabChanged);

			this.tbLogs.BackColor = System.Drawing.Color.White;
			this.tbLogs.Controls.Add(this.lbLogs);
			resources.ApplyResources(this.tbLogs, "tbLogs");
			this.tbLogs.ImageIndex = -1;
			this.tbLogs.Name = "tbLogs";

			resources.ApplyResources(this.lbLogs, "lbLogs");
			this.lbLogs.FormattingEnabled = true;
			this.lbLogs.Name = "lbLogs";
			this.lbLogs.MouseEnter += new System.EventHandler(this.h_rtbLogs_MouseEnter);
			this.lbLogs.MouseLeave += new System.EventHandler(this.h_rtbLogs_MouseLeave);

			resources.ApplyResources(this.tbMessageServerSettings, "tbMessageServerSettings");
			this.tbMessageServerSettings.BackColor = System.Drawing.Color.White;
			this.tbMessageServerSettings.Controls.Add(this.panel4);
			this.tbMessageServerSettings.Controls.Add(this.groupBox4);
			this.tbMessageServerSettings.Controls.Add(this.groupBox3);
			this.tbMessageServerSettings.Controls.Add(this.groupBox2);
			this.tbMessageServerSettings.Controls.Add(this.btnSaveSettings);
			this.tbMessageServerSettings.Controls.Add(this.panel2);
			this.tbMessageServerSettings.Controls.Add(this.grbDBSettings);
			this.tbMessageServerSettings.ImageIndex = -1;
			this.tbMessageServerSettings.Name = "tbMessageServerSettings";

			resources.ApplyResources(this.panel4, "panel4");
			this.panel4.Name = "panel4";

			resources.ApplyResources(this.groupBox4, "groupBox4");
			this.groupBox4.Controls.Add(this.chkNotifyMobile);
			this.groupBox4.Controls.Add(this.panel7);
			this.groupBox4.Controls.Add(this.txtMobilePhones);
			this.groupBox4.Controls.Add(this.chkUseSSL);
			this.groupBox4.Controls.Add(this.label12);
			this.groupBox4.Controls.Add(this.txtSmtpPort);
			this.groupBox4.Controls.Add(this.label5);
			this.groupBox4.Controls.Add(this.txtEmailSubjectPrefix);
			this.groupBox4.Controls.Add(this.label4);
			this.groupBox4.Controls.Add(this.txtSmtpUser);
			this.groupBox4.Controls.Add(this.label2);
			this.groupBox4.Controls.Add(this.txtSmtpPwd);
			this.groupBox4.Controls.Add(this.label3);
			this.groupBox4.Controls.Add(this.txtSmtpServer);
			this.groupBox4.Controls.Add(this.label1);
			this.groupBox4.Controls.Add(this.panel1);
			this.groupBox4.Controls.Add(this.cboModemInactivity);
			this.groupBox4.Controls.Add(this.nudModemInactivity);
			this.groupBox4.Controls.Add(this.label11);
			this.groupBox4.Controls.Add(this.chkServiceStart);
			this.groupBox4.Controls.Add(this.chkModemInactivity);
			this.groupBox4.Controls.Add(this.chkWarning);
			this.groupBox4.Controls.Add(this.chkServiceStop);
			this.groupBox4.Controls.Add(this.chkError);
			this.groupBox4.Controls.Add(this.txtNotifyEmail);
			this.groupBox4.Controls.Add(this.chkNotifyEmail);
			this.groupBox4.ForeColor = System.Drawing.SystemColors.ControlText;
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.TabStop = false;
			
			resources.ApplyResources(this.chkNotifyMobile, "chkNotifyMobile");
			this.chkNotifyMobile.ForeColor = System.Drawing.SystemColors.ControlText;
			this.chkNotifyMobile.Name = "chkNotifyMobile";
			this.chkNotifyMobile.UseVisualStyleBackColor = true;
			this.chkNotifyMobile.CheckedChanged += new System.EventHandler(this.notificationCheckBox_CheckChanged);

			resources.ApplyResources(this.panel7, "panel7");
			this.panel7.BackColor = System.Drawing.Color.Gainsboro;
			this.panel7.ForeColor = System.Drawing.Color.Black;
			this.panel7.Name = "panel7";
			
			resources.ApplyResources(this.txtMobilePhones, "txtMobilePhones");
			this.txtMobilePhones.ForeColor = System.Drawing.SystemColors.ControlText;
			this.txtMobilePhones.Name = "txtMobilePhones";
			
			resources.ApplyResources(this.chkUseSSL, "chkUseSSL");
			this.chkUseSSL.Name = "chkUseSSL";
			this.chkUseSSL.UseVisualStyleBackColor = true;

			resources.ApplyResources(this.label12, "label12");
			this.label12.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label12.Name = "label12";

			resources.ApplyResources(this.txtSmtpPort, "txtSmtpPort");
			this.txtSmtpPort.ForeColor = System.Drawing.SystemColors.ControlText;
			this.txtSmtpPort.Name = "txtSmtpPort";
			this.txtSmtpPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSmtpPort_KeyPress);

			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";

			resources.ApplyResources(this.txtEmailSubjectPrefix, "txtEmailSubjectPrefix");
			this.txtEmailSubjectPrefix.Name = "txtEmailSubjectPrefix";

			resources.ApplyResources(this.label4, "label4");
			this.label4.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label4.Name = "label4";

			resources.ApplyResources(this.txtSmtpUser, "txtSmtpUser");
			this.txtSmtpUser.ForeColor = System.Drawing.SystemColors.ControlText;
			this.txtSmtpUser.Name = "txtSmtpUser";
			
			resources.ApplyResources(this.label2, "label2");
			this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label2.Name = "label2";

			resources.ApplyResources(this.txtSmtpPwd, "txtSmtpPwd");
			this.txtSmtpPwd.ForeColor = System.Drawing.SystemColors.ControlText;
			this.txtSmtpPwd.Name = "txtSmtpPwd";
			this.txtSmtpPwd.UseSystemPasswordChar = true;

			resources.ApplyResources(this.label3, "label3");
			this.label3.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label3.Name = "label3";

			resources.ApplyResources(this.txtSmtpServer, "txtSmtpServer");
			this.txtSmtpServer.ForeColor = System.Drawing.SystemColors.ControlText;
			this.txtSmtpServer.Name = "txtSmtpServer";

			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";

			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.BackColor = System.Drawing.Color.Gainsboro;
			this.panel1.ForeColor = System.Drawing.Color.Black;
			this.panel1.Name = "panel1";
			
			this.cboModemInactivity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cboModemInactivity, "cboModemInactivity");
			this.cboModemInactivity.FormattingEnabled = true;
			this.cboModemInactivity.Name = "cboModemInactivity";
			
			resources.ApplyResources(this.nudModemInactivity, "nudModemInactivity");
			this.nudModemInactivity.Maximum = new decimal(new int[] { 10240, 0, 0, 0 });
			this.nudModemInactivity.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.nudModemInactivity.Name = "nudModemInactivity";
			this.nudModemInactivity.Value = new decimal(new int[] { 1, 0, 0, 0 });

			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			
			resources.ApplyResources(this.chkServiceStart, "chkServiceStart");
			this.chkServiceStart.Name = "chkServiceStart";
			this.chkServiceStart.UseVisualStyleBackColor = true;

			resources.ApplyResources(this.chkModemInactivity, "chkModemInactivity");
			this.chkModemInactivity.Name = "chkModemInactivity";
			this.chkModemInactivity.UseVisualStyleBackColor = true;
			this.chkModemInactivity.CheckedChanged += new System.EventHandler(this.chkModemInactivity_CheckedChanged);

			resources.ApplyResources(this.chkWarning, "chkWarning");
			this.chkWarning.Name = "chkWarning";
			this.chkWarning.UseVisualStyleBackColor = true;

			resources.ApplyResources(this.chkServiceStop, "chkServiceStop");
			this.chkServiceStop.Name = "chkServiceStop";
			this.chkServiceStop.UseVisualStyleBackColor = true;

			resources.ApplyResources(this.chkError, "chkError");
			this.chkError.Name = "chkError";
			this.chkError.UseVisualStyleBackColor = true;

			resources.ApplyResources(this.txtNotifyEmail, "txtNotifyEmail");
			this.txtNotifyEmail.ForeColor = System.Drawing.SystemColors.ControlText;
			this.txtNotifyEmail.Name = "txtNotifyEmail";

			resources.ApplyResources(this.chkNotifyEmail, "chkNotifyEmail");
			this.chkNotifyEmail.ForeColor = System.Drawing.SystemColors.ControlText;
			this.chkNotifyEmail.Name = "chkNotifyEmail";
			this.chkNotifyEmail.UseVisualStyleBackColor = true;
			this.chkNotifyEmail.CheckedChanged += new System.EventHandler(this.notificationCheckBox_CheckChanged);

			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Controls.Add(this.lvLFs);
			this.groupBox3.Controls.Add(this.label10);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			
			resources.ApplyResources(this.lvLFs, "lvLFs");
			this.lvLFs.CheckBoxes = true;
			this.lvLFs.LargeImageList = this.imgIcons;
			this.lvLFs.Name = "lvLFs";
			this.lvLFs.UseCompatibleStateImageBehavior = false;
			this.lvLFs.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvLFs_ItemChecked);

			resources.ApplyResources(this.label10, "label10");
			this.label10.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label10.Name = "label10";

			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Controls.Add(this.lnkViewArchives);
			this.groupBox2.Controls.Add(this.label8);
			this.groupBox2.Controls.Add(this.nudArchiveMaxSize);
			this.groupBox2.Controls.Add(this.btnBrowseArchiveDir);
			this.groupBox2.Controls.Add(this.rdbArhiveMaxSize);
			this.groupBox2.Controls.Add(this.label9);
			this.groupBox2.Controls.Add(this.txtArchiveLog);
			this.groupBox2.Controls.Add(this.cboArchiveEvery);
			this.groupBox2.Controls.Add(this.rdbArchiveEvery);
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Controls.Add(this.panel3);
			this.groupBox2.Controls.Add(this.btnBrowseLogDir);
			this.groupBox2.Controls.Add(this.label6);
			this.groupBox2.Controls.Add(this.txtLogDirectory);
			this.groupBox2.ForeColor = System.Drawing.SystemColors.ControlText;
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;

			resources.ApplyResources(this.lnkViewArchives, "lnkViewArchives");
			this.lnkViewArchives.Name = "lnkViewArchives";
			this.lnkViewArchives.TabStop = true;
			this.lnkViewArchives.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkViewArchives_LinkClicked);

			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			
			resources.ApplyResources(this.nudArchiveMaxSize, "nudArchiveMaxSize");
			this.nudArchiveMaxSize.Maximum = new decimal(new int[] { 10240, 0, 0, 0 });
			this.nudArchiveMaxSize.Name = "nudArchiveMaxSize";

			resources.ApplyResources(this.btnBrowseArchiveDir, "btnBrowseArchiveDir");
			this.btnBrowseArchiveDir.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnBrowseArchiveDir.Name = "btnBrowseArchiveDir";
			this.btnBrowseArchiveDir.UseVisualStyleBackColor = true;
			this.btnBrowseArchiveDir.Click += new System.EventHandler(this.btnBrowseLogDirc_Click);
			
			resources.ApplyResources(this.rdbArhiveMaxSize, "rdbArhiveMaxSize");
			this.rdbArhiveMaxSize.Name = "rdbArhiveMaxSize";
			this.rdbArhiveMaxSize.TabStop = true;
			this.rdbArhiveMaxSize.UseVisualStyleBackColor = true;
			this.rdbArhiveMaxSize.CheckedChanged += new System.EventHandler(this.rdbArchiveType_CheckedChanged);

			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			
			resources.ApplyResources(this.txtArchiveLog, "txtArchiveLog");
			this.txtArchiveLog.Name = "txtArchiveLog";
			
			this.cboArchiveEvery.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboArchiveEvery.FormattingEnabled = true;
			resources.ApplyResources(this.cboArchiveEvery, "cboArchiveEvery");
			this.cboArchiveEvery.Name = "cboArchiveEvery";

			resources.ApplyResources(this.rdbArchiveEvery, "rdbArchiveEvery");
			this.rdbArchiveEvery.Name = "rdbArchiveEvery";
			this.rdbArchiveEvery.TabStop = true;
			this.rdbArchiveEvery.UseVisualStyleBackColor = true;
			this.rdbArchiveEvery.CheckedChanged += new System.EventHandler(this.rdbArchiveType_CheckedChanged);

			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.BackColor = System.Drawing.Color.Gainsboro;
			this.panel3.ForeColor = System.Drawing.Color.Black;
			this.panel3.Name = "panel3";
			
			resources.ApplyResources(this.btnBrowseLogDir, "btnBrowseLogDir");
			this.btnBrowseLogDir.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnBrowseLogDir.Name = "btnBrowseLogDir";
			this.btnBrowseLogDir.UseVisualStyleBackColor = true;
			this.btnBrowseLogDir.Click += new System.EventHandler(this.btnBrowseLogDirc_Click);
			
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			
			resources.ApplyResources(this.txtLogDirectory, "txtLogDirectory");
			this.txtLogDirectory.Name = "txtLogDirectory";

			resources.ApplyResources(this.btnSaveSettings, "btnSaveSettings");
			this.btnSaveSettings.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnSaveSettings.Name = "btnSaveSettings";
			this.btnSaveSettings.UseVisualStyleBackColor = true;
			this.btnSaveSettings.Click += new System.EventHandler(this.btnSaveSettings_Click);
			
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel2.ForeColor = System.Drawing.Color.Black;
			this.panel2.Name = "panel2";

			this.grbDBSettings.Controls.Add(this.lblPassword);
			this.grbDBSettings.Controls.Add(this.lblServer);
			this.grbDBSettings.Controls.Add(this.txtPassword);
			this.grbDBSettings.Controls.Add(this.btnTestConnection);
			this.grbDBSettings.Controls.Add(this.lblUsername);
			this.grbDBSettings.Controls.Add(this.cboServers);
			this.grbDBSettings.Controls.Add(this.txtUsername);
			this.grbDBSettings.Controls.Add(this.lblAuthentication);
			this.grbDBSettings.Controls.Add(this.cboAuthentication);
			this.grbDBSettings.Controls.Add(this.btnRefreshServer);
			resources.ApplyResources(this.grbDBSettings, "grbDBSettings");
			this.grbDBSettings.Name = "grbDBSettings";
			this.grbDBSettings.TabStop = false;

			resources.ApplyResources(this.lblPassword, "lblPassword");
			this.lblPassword.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblPassword.Name = "lblPassword";

			resources.ApplyResources(this.lblServer, "lblServer");
			this.lblServer.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblServer.Name = "lblServer";

			this.txtPassword.ForeColor = System.Drawing.SystemColors.ControlText;
			resources.ApplyResources(this.txtPassword, "txtPassword");
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.UseSystemPasswordChar = true;

			resources.ApplyResources(this.btnTestConnection, "btnTestConnection");
			this.btnTestConnection.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnTestConnection.Name = "btnTestConnection";
			this.btnTestConnection.UseVisualStyleBackColor = true;
			this.btnTestConnection.Click += new System.EventHandler(this.btnTestConnection_Click);
			
			resources.ApplyResources(this.lblUsername, "lblUsername");
			this.lblUsername.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblUsername.Name = "lblUsername";

			this.cboServers.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cboServers.FormattingEnabled = true;
			resources.ApplyResources(this.cboServers, "cboServers");
			this.cboServers.Name = "cboServers";

			this.txtUsername.ForeColor = System.Drawing.SystemColors.ControlText;
			resources.ApplyResources(this.txtUsername, "txtUsername");
			this.txtUsername.Name = "txtUsername";
			
			resources.ApplyResources(this.lblAuthentication, "lblAuthentication");
			this.lblAuthentication.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblAuthentication.Name = "lblAuthentication";

			this.cboAuthentication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboAuthentication.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cboAuthentication.FormattingEnabled = true;
			resources.ApplyResources(this.cboAuthentication, "cboAuthentication");
			this.cboAuthentication.Name = "cboAuthentication";
			this.cboAuthentication.SelectedIndexChanged += new System.EventHandler(this.cboAuthentication_SelectedIndexChanged);

			resources.ApplyResources(this.btnRefreshServer, "btnRefreshServer");
			this.btnRefreshServer.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnRefreshServer.Name = "btnRefreshServer";
			this.btnRefreshServer.UseVisualStyleBackColor = true;
			this.btnRefreshServer.Click += new System.EventHandler(this.btnRefreshServer_Click);

			this.pictureBox1.Image = global::Pelvotra.M1.Gateway.Manager.Properties.Resources.M1_Fleet21;
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.InitialImage = global::Pelvotra.M1.Gateway.Manager.Properties.Resources.M1_Fleet21;
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;

			resources.ApplyResources(this.btnStartService, "btnStartService");
			this.btnStartService.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(31)))), ((int)(((byte)(36)))));
			this.btnStartService.Image = global::Pelvotra.M1.Gateway.Manager.Properties.Resources.Play_Normal_icon;
			this.btnStartService.Name = "btnStartService";
			this.btnStartService.UseVisualStyleBackColor = true;
			this.btnStartService.Click += new System.EventHandler(this.btnStartService_Click);
			
			resources.ApplyResources(this.btnStopService, "btnStopService");
			this.btnStopService.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(31)))), ((int)(((byte)(36)))));
			this.btnStopService.Image = global::Pelvotra.M1.Gateway.Manager.Properties.Resources.Stop_Normal_Red_icon;
			this.btnStopService.Name = "btnStopService";
			this.btnStopService.UseVisualStyleBackColor = true;
			this.btnStopService.Click += new System.EventHandler(this.btnStopService_Click);
		
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(31)))), ((int)(((byte)(36)))));
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.tbcMainServerTab);
			this.Controls.Add(this.panel5);
			this.Controls.Add(this.panel6);
			this.ForeColor = System.Drawing.Color.White;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.HelpButton = true;
			this.Name = "TMServiceManager";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TMServiceManager_FormClosing);
			this.Load += new System.EventHandler(this.TMServiceManager_Load);
			this.panel6.ResumeLayout(false);
			this.tbcMainServerTab.ResumeLayout(false);
			this.tbLogs.ResumeLayout(false);
			this.tbMessageServerSettings.ResumeLayout(false);
			this.tbMessageServerSettings.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudModemInactivity)).EndInit();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudArchiveMaxSize)).EndInit();
			this.grbDBSettings.ResumeLayout(false);
			this.grbDBSettings.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
        }
        #endregion
    }
}
