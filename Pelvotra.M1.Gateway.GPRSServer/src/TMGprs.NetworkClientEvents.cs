/*
 * Handles events raised for GPRS client connections. Send errors and disconnections are only
 * logged. Firmware upload progress is logged and relayed to the fleet connections. A completed
 * send marks the matching queued outbound message as sent in the database. Each handler catches
 * its own exceptions, so logging or database failures do not propagate back to the raiser.
 */
using System;
using System.Configuration;
using System.ServiceProcess;
using System.Timers;
using System.Text;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Security.Cryptography;
using Commons = Pelvotra.M1.Commons;
using Pelvotra.M1.Core;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Network;
using Pelvotra.M1.Communication;
using NLog;
using NLog.Config;
using NLog.Targets;
using System.Resources;

namespace Pelvotra.M1.Gateway.GPRSServer
{
    /// <summary>
    /// Represents the main class of the GPRS service process.
    /// </summary>
    internal partial class TMGprs : ServiceBase
    {
        #region network client events


        /// <summary>
        /// Handles the ClientSendError event, thrown by M1GPRSServer object.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void h_objMainGPRS_GprsClientSendError(object sender, EAGprsClientDataSentEventArgs eds)
        {
            try
            {
                objMainLogging.Info("Error sending data to " + ((M1GprsClientConnection)sender).SessionID.ToString());

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles the ClientFileupload event, thrown by M1GPRSServer object.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void h_objMainGPRS_GprsClientFileUploadProgressChanged(object sender, EAGprsUploadFileProgressChangedEventArgs pea)
        {
            try
            {
                String strPacket = BitConverter.ToString(pea.PacketSent);
                objMainLogging.Info(((M1GprsClientConnection)sender).ConnectedSocket.RemoteEndPoint.ToString() + " - Uploading firmware " + pea.PacketCount.ToString() + "/" + pea.PacketMax.ToString());

                // Reaching the last packet (e.g. 120/120, not 119/120) adds the session ID to
                // arrOTAUnits once.
                if (pea.PacketCount == pea.PacketMax)
                {
                    if (!arrOTAUnits.Contains(((M1GprsClientConnection)sender).SessionID))
                    {
                        arrOTAUnits.Add(((M1GprsClientConnection)sender).SessionID);
                    }
                }

                // Sends each fleet connection ASCII text shaped as upg|session::firmware|count/max
                // with a trailing comma. The session-ID check does not depend on the connection,
                // so either every fleet client gets the message or none does.
                foreach (M1FleetClientConnection c in objM1FleetConnectionList)
                {
                    if (((M1GprsClientConnection)sender).SessionID.Length > 0)
                    {
                        // when uploadig, send progress info to requesting fleet sessions

                        string sFW = "Unknown Firmware";
                        // Only the file name of sMainFW is sent; an empty path keeps the
                        // placeholder text.
                        if (sMainFW.Length > 0)
                            sFW = Path.GetFileName(sMainFW);

                        byte[] arrInfo = System.Text.ASCIIEncoding.Default.GetBytes("upg|" + ((M1GprsClientConnection)sender).SessionID + "::" + sFW + "|" + pea.PacketCount.ToString() + "/" + pea.PacketMax.ToString() + ",");

                        c.StartSend(arrInfo);
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles the DataSent event, thrown by M1GPRSServer object.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void h_objMainGPRS_GprsClientDataSent(object sender, EAGprsClientDataSentEventArgs eds)
        {
            // Finds the OutboundSMS row whose QueueRef equals the event's GuidReference and
            // records DateSent. Its status moves to Sent unless it is already Error or
            // Failed_Permanently. The context is disposed in finally on every path.
            LINQ_SQL_CommunicationDataContext ctx = null;
            OutboundSMS oSMS;

            try
            {
                ctx = new LINQ_SQL_CommunicationDataContext(sDBConnectionString);
                // Look for outbound messages in the database
                oSMS = ctx.OutboundSMS.Where(otb => otb.QueueRef == eds.GuidReference).FirstOrDefault();
                if (oSMS != null)
                {
                    // light check-up in case the status has been updated between the call and processing
                    if (oSMS.Status != (int)ESMSstatus.Error && oSMS.Status != (int)ESMSstatus.Failed_Permanently)
                        oSMS.Status = (int)ESMSstatus.Sent;

                    // populate the date sent and aknowledge timestamp
                    oSMS.DateSent = DateTime.Now;
                    ctx.SubmitChanges();
                }

                // A missing or non-integer logbytes setting throws here and is logged through the
                // same error line as a database failure.
                if (eds.Data != null && Int32.Parse(ConfigurationManager.AppSettings["logbytes"].ToString()) > 0)
                {
                    byte[] arrTmp = new byte[2];
                    Array.Copy(eds.Data, 2, arrTmp, 0, 2);
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Outbound has been sent, but an error occured: " + ex.Message);
            }
            finally
            {
                if (ctx != null)
                    ctx.Dispose();
            }
        }

        #endregion network client events

        /// <summary>
        /// Logs each connection's disconnection once: IsLoggedAsDisconnected is set before logging,
        /// so repeated events for it are ignored. The line carries the server's connection and
        /// disconnection counters, the endpoint and any detected device name. It adds Timeout when
        /// the connection was force-disconnected.
        /// </summary>
        private void h_objMainGPRS_GprsClientDisconnected(object sender)
        {
            try
            {
                if (sender == null) return;
                M1GprsClientConnection s = (M1GprsClientConnection)sender;
                if (!s.IsLoggedAsDisconnected)
                {
                    s.IsLoggedAsDisconnected = true;
                    String sSessionIMEI = s.ConnectedSocket.RemoteEndPoint.ToString();
                    if (s != null && s.DetectedDeviceName.Length > 0)
                        sSessionIMEI = sSessionIMEI + "(" + s.DetectedDeviceName + ")";

                    if (!s.IsForceDisconnected)
                        objMainLogging.Info(FormatCustomMessage(2014, 
                            m_rmMainResxManager.GetString("GPRSClientDisconnection") + 
                            " -- " + 
                            M1.Network.M1GprsServer.GPRSSERVER_CONNECTION_COUNT + 
                            ", " + M1.Network.M1GprsServer.GPRSSERVER_DISCONNECTION_COUNT +
                            " -- " +
                            sSessionIMEI));
                    else
                        objMainLogging.Info(FormatCustomMessage(2014,
                            m_rmMainResxManager.GetString("GPRSClientDisconnection") +
                            " -- Timeout " +
                            M1.Network.M1GprsServer.GPRSSERVER_CONNECTION_COUNT +
                            ", " + M1.Network.M1GprsServer.GPRSSERVER_DISCONNECTION_COUNT +
                            " -- " +
                            sSessionIMEI));

                }
            }
            catch (Exception)
            {
            }
        }
    }
}
