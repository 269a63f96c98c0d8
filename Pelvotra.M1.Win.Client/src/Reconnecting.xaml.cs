/*
 * Shows a reconnect window that probes the server in the background until a probe succeeds or the
 * window closes. On load a BackgroundWorker shows the status text, waits one second and runs
 * CheckServerConnection, and each failed attempt starts it again. A probe passes only when the
 * location report service answers and, with GPRS enabled, a new TCP socket to the GPRS server
 * connects. GPRSDisconnOnly picks the message and whether the window ends through DialogResult or
 * Close.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Net;
using System.Net.Sockets;
using Pelvotra.M1.Win.Client.MiveRio;

namespace Pelvotra.M1.Win.Client
{
    public partial class Reconnecting : Window
    {
        private int nRetry = 60;
        private bool bSuccess;
        private int nRetryCount;
        private BackgroundWorker bwCheck;

        private bool bGPRSDisconn = false;
        private bool bClosed = false;

        public Reconnecting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ShowRetry reads this on every attempt, and the success and close paths read it when they
        /// run, so a change takes effect at the next attempt.
        /// </summary>
        public bool GPRSDisconnOnly
        {
            get
            {
                return bGPRSDisconn;
            }

            set
            {
                bGPRSDisconn = value;
            }
        }
       
        private void h_Reconnect_Loaded(object sender, RoutedEventArgs e)
        {
            // The completed handler checks this flag, so closing the window ends the retry loop
            // once the attempt in progress finishes.
            this.Closed += (s, a) => bClosed = true;
            bwCheck = new BackgroundWorker();
            bwCheck.DoWork += new DoWorkEventHandler(h_bwCheck_DoWork); 
            bwCheck.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwCheck_RunWorkerCompleted);
            bwCheck.RunWorkerAsync();
        }

        void h_bwCheck_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (bClosed)
                return;

            // Restarting the same worker here is allowed because it is no longer busy when
            // RunWorkerCompleted fires.
            if (!bSuccess)
            {
                bwCheck.RunWorkerAsync();
                return;
            }

            try
            {
                if (!bGPRSDisconn)
                {
                    this.DialogResult = true;
                }
                else
                {
                    this.Close();
                }
            }
            catch
            {
                // Setting DialogResult throws when the window was not opened with ShowDialog, so
                // this falls back to a plain Close.
                this.Close();
            }
        }

        void h_bwCheck_DoWork(object sender, DoWorkEventArgs e)
        {
            // Invoke blocks until the text is set on the UI thread, because the worker thread
            // cannot touch txtRetry directly.
            this.Dispatcher.Invoke(new Action(ShowRetry));
            Thread.Sleep(1000);

            bSuccess = CheckServerConnection();
        }

        private void ShowRetry()
        {
            if(!bGPRSDisconn)
                txtRetry.Text = this.FindResource("TryReconnecting").ToString();
            else
                txtRetry.Text = this.FindResource("GPRSDisconnected").ToString();
        }

        private bool CheckServerConnection()
        {            
          
            try
            {
                string sCoreUri;
                string sBusinessUri;

                // Path.Combine joins the parts with a backslash, which is turned into a forward
                // slash to keep the URL valid.
                sCoreUri = System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings["serverservicelocation"].ToString(), "miverio.svc").Replace('\\', '/');
                sBusinessUri = System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings["serverservicelocation"].ToString(), "melravex.svc").Replace('\\', '/');

                EndpointAddress epaCore = new EndpointAddress(sCoreUri);
                EndpointAddress epaBusiness = new EndpointAddress(sBusinessUri);

                //HTTP
                BasicHttpBinding bindingCoreHttp = new BasicHttpBinding();                
                bindingCoreHttp.MessageEncoding = WSMessageEncoding.Mtom;                
                bindingCoreHttp.UseDefaultWebProxy = true;
                bindingCoreHttp.TextEncoding = System.Text.Encoding.UTF8;
                bindingCoreHttp.MaxBufferSize = 655360;
                bindingCoreHttp.MaxReceivedMessageSize = 655360;

                LocationReportServiceClient locC = new LocationReportServiceClient((Binding)bindingCoreHttp, epaCore);

                bool bCore = false;
                int nCores = 0;

                try
                {
                    // The outputs are discarded and the call only tests reachability; on failure
                    // the faulted client is aborted and the rethrow makes the method return false.
                    locC.GetFullStringMessage(out bCore, out nCores, 0);
                    locC.Close();
                }
                catch
                {
                    locC.Abort();
                    throw;
                }

                if (StaticFields.GPRSEnabled)
                {
                    // Each successful service probe closes the previous GPRS socket and opens a
                    // new one, and a bad address or a refused connection fails the whole check.
                    StaticFields.EPGprsServer = new IPEndPoint(IPAddress.Parse(StaticFields.IPAddressGPRSServer), StaticFields.PortGprs);
                    if (StaticFields.SocketGprsServer != null)
                        StaticFields.SocketGprsServer.Close();
                    StaticFields.SocketGprsServer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    StaticFields.SocketGprsServer.Connect(StaticFields.EPGprsServer);
                }                

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void h_btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (!bGPRSDisconn)
            {
                // Closing before any probe succeeds reports false to a ShowDialog caller.
                this.DialogResult = false;
            }
            else
            {
                this.Close();
            }           
           
        }
    }
}
