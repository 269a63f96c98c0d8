/*
 * Formats activity-log entries for display, stops the method timer when the window closes,
 * refreshes device records when a message arrives for the selected device, and queues SMS commands
 * for devices. Every send path asks the core service which modem is assigned to the device and
 * takes the IMEI from the second ':'-separated field of the answer. It then queues an OutboundSMS
 * with that IMEI as sender through Utilities.SendToOutbox. The target comes from the UI:
 * devSelected on the Pelvotra tab, selectedTreeItem on the asset tabs, or the checked items when
 * several are sent. Warnings go through the optional onWarningOrError callback and, unless
 * suppressed, a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Xceed.Wpf.DataGrid;
using Xceed.Wpf.Toolkit;

using System.IO.Packaging;
using System.Diagnostics;
using System.ServiceModel;

using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client.MiveRio;

using System.Data.Linq;
using System.ComponentModel;
using Pelvotra.M1.Communication;
using System.Net.Mail;
using System.Data;
using System.Windows.Documents.Serialization;
using Xceed.Wpf.DataGrid.Views;

using MessageBox = System.Windows.MessageBox;
using DataRow = System.Data.DataRow;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region UtilityMethods
        #region Strings

        /// <summary>
        /// Builds a one-line text for a system log entry from the event time, the numeric event ID
        /// and the resource text found for that ID, plus detail that depends on the event. sDate
        /// holds that resource text.
        /// </summary>
        private string FormatDisplayMsgActivity(SysLog lg)
        {
            try
            {
                // The resource key comes from Utilities.GetResourceKeyStringEventID. FindResource
                // throws when no resource has that key, and the catch below turns this into an
                // empty string.
                string sDate = FindResource(Utilities.GetResourceKeyStringEventID((int)lg.EventID)).ToString();
                var sData = "";

                switch ((SystemLogEventIDs)lg.EventID)
                {
                    // For SMS data events, the trimmed Parameters value is compared with device
                    // mobile numbers, and an assigned device wins over an unassigned one. If no
                    // device matches, or Parameters is empty, the case breaks with sData still
                    // empty, and the method returns an empty string.
                    case SystemLogEventIDs.DeviceSMSDataRcvd:
                        {
                            DeviceDisplay devDisplay = null;
                            DeviceDisplay devUnassigned = null;
                            if (lg.Parameters != null && lg.Parameters.Length > 0)
                            {
                                devDisplay = devAssignedDisplayList.Where(d => d.Mobile_No == lg.Parameters.Trim()).FirstOrDefault();
                                devUnassigned = devUnassignedDisplayList.Where(d => d.Mobile_No == lg.Parameters.Trim()).FirstOrDefault();

                                if (devDisplay != null)
                                {
                                    // For example, a match named Truck 4 gives "<time> - <id>:
                                    // <text> (Truck 4) ", ending with a space.
                                    return lg.EventDateTime.ToString() + " - " + lg.EventID.ToString() + ": " + sDate + " (" + devDisplay.Name + ") ";
                                }
                                else if (devUnassigned != null)
                                {
                                    return lg.EventDateTime.ToString() + " - " + lg.EventID.ToString() + ": " + sDate + " (" + devUnassigned.Name + ") ";
                                }
                            }
                        }
                        break;

                    // Acknowledgements are matched and formatted the same way as received data.
                    case SystemLogEventIDs.DeviceSMSAckRecvd:
                        {
                            DeviceDisplay devDisplay = null;
                            DeviceDisplay devUnassigned = null;
                            if (lg.Parameters != null && lg.Parameters.Length > 0)
                            {
                                devDisplay = devAssignedDisplayList.Where(d => d.Mobile_No == lg.Parameters.Trim()).FirstOrDefault();
                                devUnassigned = devUnassignedDisplayList.Where(d => d.Mobile_No == lg.Parameters.Trim()).FirstOrDefault();

                                if (devDisplay != null)
                                {
                                    return lg.EventDateTime.ToString() + " - " + lg.EventID.ToString() + ": " + sDate + " (" + devDisplay.Name + ") ";
                                }
                                else if (devUnassigned != null)
                                {
                                    return lg.EventDateTime.ToString() + " - " + lg.EventID.ToString() + ": " + sDate + " (" + devUnassigned.Name + ") ";
                                }
                            }
                        }
                        break;

                    // Negative acknowledgements are handled the same way too.
                    case SystemLogEventIDs.DeviceSMSNackRecvd:
                        {
                            DeviceDisplay devDisplay = null;
                            DeviceDisplay devUnassigned = null;
                            if (lg.Parameters != null && lg.Parameters.Length > 0)
                            {
                                devDisplay = devAssignedDisplayList.Where(d => d.Mobile_No == lg.Parameters.Trim()).FirstOrDefault();
                                devUnassigned = devUnassignedDisplayList.Where(d => d.Mobile_No == lg.Parameters.Trim()).FirstOrDefault();

                                if (devDisplay != null)
                                {
                                    return lg.EventDateTime.ToString() + " - " + lg.EventID.ToString() + ": " + sDate + " (" + devDisplay.Name + ") ";
                                }
                                else if (devUnassigned != null)
                                {
                                    return lg.EventDateTime.ToString() + " - " + lg.EventID.ToString() + ": " + sDate + " (" + devUnassigned.Name + ") ";
                                }
                            }
                        }
                        break;

                    case SystemLogEventIDs.DeviceIMEIChanged:
                        {
                            // IMEI change events show Parameters in brackets exactly as it is.
                            sData = lg.EventDateTime.ToString() + " - " + lg.EventID.ToString() + ": " + sDate + " (" + lg.Parameters + ") ";
                        }
                        break;

                    case SystemLogEventIDs.ReportRecvd:
                        // Parameters is split on ':' with empty parts dropped. With two or more
                        // parts the second is shown, otherwise the only part: "A:B:C" shows (B),
                        // "B" shows (B), and null or "" shows () because FirstOrDefault returns
                        // null, which concatenates as nothing. Unlike the other cases, there is no
                        // space before the bracket.
                        var parameters = (lg.Parameters ?? string.Empty).Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parameters.Length > 1)
                        {
                            sData = lg.EventDateTime.ToString() + " - " + lg.EventID.ToString() + ": " + sDate + "(" + parameters[1] + ")";
                        }
                        else
                        {
                            sData = lg.EventDateTime.ToString() + " - " + lg.EventID.ToString() + ": " + sDate + "(" + parameters.FirstOrDefault() + ")";
                        }
                        break;

                    default:
                        // Other events get no detail and have no space after the colon.
                        sData = lg.EventDateTime.ToString() + " - " + lg.EventID.ToString() + ":" + sDate;
                        break;
                }

                return sData;
            }
            catch (Exception ex)
            {
                objMainLogging.Error("An error occurred at MainWindow.FormatDisplayMsgActivity. " + ex.Message);
            }

            return string.Empty;
        }

        #endregion
        #endregion
        #region EventHandlers

        #region Window

        /// <summary>
        /// Stops objMethodTimer and releases it when the window closes, so the timer raises no
        /// further ticks.
        /// </summary>
        private void h_MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (objMethodTimer != null)
            {
                objMethodTimer.Enabled = false;
                objMethodTimer.Dispose();
            }
        }

        #endregion //Window

        #endregion //EventHandling

        #region Reports

        /// <summary>
        /// Refreshes the records display when sNumber belongs to the selected item. It matches when
        /// the item's mobile number ends with sNumber, or when its IMEI is longer than 8 characters
        /// and its last 8 characters equal sNumber; for example, IMEI 123456789012345 matches
        /// 89012345. The Pelvotra tab checks devSelected; the other tabs check selectedTreeItem,
        /// and only when it has a device.
        /// </summary>
        private void CheckAndTriggerReportsDisplayRefresh(string sNumber)
        {
            if (bIsTabPelvotraSelected)
            {
                if (devSelected != null && (devSelected.DeviceCore.Mobile_No.EndsWith(sNumber) ||
                    (devSelected.IMEI.Length > 8 && devSelected.IMEI.Substring(devSelected.IMEI.Length - 8, 8) == sNumber)))
                {
                    // Dispatcher.Invoke runs StartDisplayDeviceRecords on the UI thread and waits
                    // for it, so bMessageReceived is true for the whole of that call and is
                    // cleared right after.
                    bMessageReceived = true;
                    Dispatcher.Invoke(new Action<DeviceDisplay>(StartDisplayDeviceRecords), new object[] { devSelected });
                }
            }
            else if (selectedTreeItem != null && selectedTreeItem.DeviceCore != null)
            {
                if (selectedTreeItem.DeviceCore.Mobile_No.EndsWith(sNumber) ||
                    (selectedTreeItem.DeviceCore.IMEI.Length > 8 && selectedTreeItem.DeviceCore.IMEI.Substring(selectedTreeItem.DeviceCore.IMEI.Length - 8, 8) == sNumber))
                {
                    bMessageReceived = true;
                    Dispatcher.Invoke(new Action<BusinessDisplayObject>(StartDisplayDeviceRecords), new object[] { selectedTreeItem });
                }
            }

            bMessageReceived = false;
        }

        #endregion //Reports

        #region Service Calls

        #region Send

        /// <summary>
        /// This methods prepares a whole number of information about the selected device
        /// available in the Pelvotra device list and passes them to the SMSOutbox object
        /// before passing on the dispatch.
        /// </summary>
        /// <param name="sMessage"></param>
        /// <returns></returns>
        private bool SendCommand(string sMessage, bool bIsMultiple)
        {
            // Forwards with no warning callback, with dialogs shown.
            return SendCommand(sMessage, bIsMultiple, null);
        }


        private bool SendCommand(string sMessage, bool bIsMultiple, Action onWarningOrError)
        {
            // This overload keeps the dialogs enabled.
            return SendCommand(sMessage, bIsMultiple, onWarningOrError, false);
        }

        /// <summary>
        /// Overloaded, suppressDialog = true will suppress warning dialogs that otherwise display when a command
        /// cannot be send due to e.g. missing modem.
        /// </summary>
        /// <param name="sMessage"></param>
        /// <param name="bIsMultiple"></param>
        /// <param name="onWarningOrError"></param>
        /// <param name="suppressDialog"></param>
        /// <returns></returns>
        private bool SendCommand(string sMessage, bool bIsMultiple,
            Action onWarningOrError, bool suppressDialog)
        {
            try
            {
                // Any exception from the send, including a failed service call, is caught here.
                // The user sees a generic warning box even when suppressDialog is true, the error
                // is logged, and false is returned.
                return ExecuteSendCommand(sMessage, bIsMultiple, onWarningOrError, suppressDialog);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Sending command to outbox failed. Please see logs for more info.",
                    "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);

                objMainLogging.Error("An error occurred at " +
                "MainWindow.SendCommand call to ExecuteSendCommand. " +
                ex.Message + " " + ex.StackTrace);
            }

            return false;
        }


        /// <summary>
        /// Does the work for the message-only SendCommand overloads. With bIsMultiple false it
        /// sends to the single selected item; with true it sends to every checked item on the
        /// current tab. It returns false when a warning stops the single send or when the user
        /// declines a firmware update. Otherwise it returns true, including when no item was
        /// selected and nothing was queued.
        /// </summary>
        private bool ExecuteSendCommand(string sMessage, bool bIsMultiple,
            Action onWarningOrError, bool suppressDialog)
        {
            // A blank message is rejected before any service call. A null message makes Trim
            // throw, and the SendCommand wrapper turns that into a warning and false.
            if (string.IsNullOrEmpty(sMessage.Trim()))
            {
                if (onWarningOrError != null)
                {
                    onWarningOrError();
                }
                return false;
            }

            // Any text containing FW,UPDATE in any letter case needs a Yes answer to the
            // over-the-air warning, even when suppressDialog is set.
            if (sMessage.ToUpper().Contains("FW,UPDATE"))
            {
                if (MessageBox.Show(this, FindResource("WarningOTA").ToString(),
                    FindResource("Warning").ToString(),
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    return false;
                }
            }

            var _miveRioEndPointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            var _melraVexEndPointAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

            // The modem-assignment client below uses the core service address, with the same MTOM
            // and size settings as the other service calls.
            var _miveRioBasicHttpBinding = new
                BasicHttpBinding();
            _miveRioBasicHttpBinding.MessageEncoding = WSMessageEncoding.Mtom;
            _miveRioBasicHttpBinding.UseDefaultWebProxy = true;

            _miveRioBasicHttpBinding.TextEncoding = System.Text.Encoding.UTF8;
            _miveRioBasicHttpBinding.MaxBufferSize = Int32.MaxValue;
            _miveRioBasicHttpBinding.MaxReceivedMessageSize = Int32.MaxValue;

            var _melraVexBasicHttpBinding = new
                BasicHttpBinding();
            _melraVexBasicHttpBinding.MessageEncoding = WSMessageEncoding.Mtom;
            _melraVexBasicHttpBinding.UseDefaultWebProxy = true;

            _melraVexBasicHttpBinding.TextEncoding = System.Text.Encoding.UTF8;
            _melraVexBasicHttpBinding.MaxBufferSize = Int32.MaxValue;
            _melraVexBasicHttpBinding.MaxReceivedMessageSize = Int32.MaxValue;

            var client = new MiveRio.RL_Modem_Device_ServiceClient(_miveRioBasicHttpBinding, _miveRioEndPointAddress);

            // The finally block closes the client on every path, including the early returns of
            // false.
            try
            {
            string sAssigned;
            if (!bIsMultiple)
            {
                if (bIsTabPelvotraSelected)
                {
                    if (devSelected != null)
                    {
                        // A device without a mobile number, or with "unknown" in any letter case,
                        // cannot receive an SMS, so the send stops with the InfoDevicePhoneNeed
                        // warning.
                        if (devSelected.DeviceCore.Mobile_No == null || devSelected.DeviceCore.Mobile_No.Trim().Length == 0 ||
                            devSelected.DeviceCore.Mobile_No.Trim().ToLower() == "unknown")
                        {
                            if (onWarningOrError != null)
                            {
                                onWarningOrError(); 
                            }
                            if (!suppressDialog)
                            {
                                MessageBox.Show(FindResource("InfoDevicePhoneNeed").ToString(), FindResource("Warning").ToString(),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                            return false;
                        }
                        // The assignment string is split on ':' and its second field is used as
                        // the modem IMEI, so "5:123456789012345" gives 123456789012345. A null
                        // answer leads to the ModemAssignedReview warning. An answer with fewer
                        // than two fields throws on [1], and the wrapper reports that as a failed
                        // send.
                        sAssigned = client.GetCurrentModemAssignment(devSelected.DeviceCore.ID, StaticFields.LoggedUser.User_ID);

                        if (sAssigned != null)
                        {
                            string sIMEI = sAssigned.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1];
                            bool isModemOrphan = true;
                            // The IMEI must appear in the IMEI column of the drModem rows,
                            // compared case-insensitively. Otherwise the modem counts as orphaned
                            // and nothing is queued.
                            foreach (DataRow row in drModem)
                            {
                                if (sIMEI.ToUpper() == row["IMEI"].ToString().ToUpper())
                                {
                                    isModemOrphan = false;
                                    break;
                                }
                            }
                            if (isModemOrphan)
                            {
                                if (onWarningOrError != null)
                                {
                                    onWarningOrError(); 
                                }
                                if (!suppressDialog)
                                {
                                    MessageBox.Show(FindResource("ModemAssignedNotFound").ToString(),
                                        FindResource("Warning").ToString(),
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                                return false; 
                            }

                            // The message is queued for the device's mobile number with retry
                            // count 0 and status 0, with the assigned modem's IMEI as sender.
                            Utilities.SendToOutbox(new OutboundSMS
                            {
                                DateCreated = DateTime.Now,
                                Sender = sIMEI,
                                MessageText = sMessage,
                                Destination = devSelected.DeviceCore.Mobile_No,
                                RetryNo = 0,
                                Status = 0,
                                User_ID = StaticFields.UserID
                            });

                            // After a send, a GSM-only device is marked as using both media and
                            // saved through UpdateDevice. Only the Pelvotra-tab path does this;
                            // the selectedTreeItem path below does not.
                            if (devSelected.CommMedium == (int)CommMedium.GSM)
                            {
                                devSelected.CommMedium = (int)CommMedium.Both;
                                UpdateDevice(devSelected.DeviceCore);
                            }
                        }
                        else
                        {
                            if (onWarningOrError != null)
                            {
                                onWarningOrError();
                            }
                            if (!suppressDialog)
                            {
                                MessageBox.Show(FindResource("ModemAssignedReview").ToString(),
                                FindResource("Warning").ToString(),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                            return false;
                        }
                    }
                }
                else
                {
                    // On the asset tabs the same checks run against selectedTreeItem's device, so
                    // this path needs selectedTreeItem.DeviceCore to be set.
                    if (selectedTreeItem != null)
                    {
                        if (selectedTreeItem.DeviceCore.Mobile_No == null || selectedTreeItem.DeviceCore.Mobile_No.Trim().Length == 0 ||
                            selectedTreeItem.DeviceCore.Mobile_No.Trim().ToLower() == "unknown")
                        {
                            if (onWarningOrError != null)
                            {
                                onWarningOrError();
                            }
                            if (!suppressDialog)
                            {
                                MessageBox.Show(FindResource("InfoDevicePhoneNeed").ToString(), FindResource("Warning").ToString(),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                            return false;
                        }
                        sAssigned = client.GetCurrentModemAssignment(selectedTreeItem.DeviceCore.ID, StaticFields.LoggedUser.User_ID);

                        if (sAssigned != null)
                        {
                            string sIMEI = sAssigned.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1];
                            bool isModemOrphan = true;
                            foreach (DataRow row in drModem)
                            {
                                if (sIMEI.ToUpper() == row["IMEI"].ToString().ToUpper())
                                {
                                    isModemOrphan = false;
                                    break;
                                }
                            }
                            if (isModemOrphan)
                            {
                                if (onWarningOrError != null)
                                {
                                    onWarningOrError();
                                }
                                if (!suppressDialog)
                                {
                                    MessageBox.Show(FindResource("ModemAssignedNotFound").ToString(),
                                        FindResource("Warning").ToString(),
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                                return false;
                            }

                            Utilities.SendToOutbox(new OutboundSMS
                            {
                                DateCreated = DateTime.Now,
                                Sender = sIMEI,
                                MessageText = sMessage,
                                Destination = selectedTreeItem.DeviceCore.Mobile_No,
                                RetryNo = 0,
                                Status = 0,
                                User_ID = StaticFields.UserID
                            });
                        }
                        else
                        {
                            if (onWarningOrError != null)
                            {
                                onWarningOrError();
                            }
                            if (!suppressDialog)
                            {
                                MessageBox.Show(FindResource("ModemAssignedReview").ToString(),
                                FindResource("Warning").ToString(),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                            return false;
                        }
                    }
                }
            }

            // In a bulk send, the Pelvotra tab uses the checked devices of both device lists, and
            // the other tabs use the checked business objects of the selected tab's asset type.
            // Items without a usable modem assignment are skipped without any warning.
            if (bIsMultiple)
            {
                if (tbPelvotraList.IsSelected)
                {
                    var selctedPelvotrasAssigned = devAssignedDisplayList.Where(d => d.IsChecked);

                    // GetCurrentModemAssignment is called once for each checked device, so a bulk
                    // send makes one service round trip per item.
                    foreach (DeviceDisplay dev in selctedPelvotrasAssigned)
                    {
                        sAssigned = client.GetCurrentModemAssignment(dev.DeviceCore.ID, StaticFields.UserID);

                        // For assigned devices, a null or empty assignment skips the device, but a
                        // non-empty answer without a second field throws on [1].
                        if (sAssigned != null)
                        {
                            if (sAssigned.Length > 0)
                            {
                                string sIMEI = sAssigned.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1];

                                OutboundSMS os = new OutboundSMS();
                                os.DateCreated = DateTime.Now;
                                os.Sender = sIMEI;
                                os.MessageText = sMessage;
                                os.Destination = dev.DeviceCore.Mobile_No;
                                os.User_ID = StaticFields.UserID;
                                os.RetryNo = 0;
                                os.Status = 0;

                                // Tetra devices get no SMS queued but still pass through the GSM
                                // check below; GSM devices are switched to Both and saved.
                                if (dev.CommMedium != (int)CommMedium.Tetra)
                                {
                                    Utilities.SendToOutbox(os);
                                }

                                if (dev.CommMedium == (int)CommMedium.GSM)
                                {
                                    dev.CommMedium = (int)CommMedium.Both;
                                    UpdateDevice(dev.DeviceCore);
                                }
                            }
                        }
                    }

                    var selctedPelvotrasUnassigned = devUnassignedDisplayList.Where(d => d.IsChecked);

                    foreach (DeviceDisplay dev in selctedPelvotrasUnassigned)
                    {
                        sAssigned = client.GetCurrentModemAssignment(
                            dev.DeviceCore.ID, StaticFields.UserID);

                        // Unassigned devices need at least two non-empty ':' fields in the
                        // assignment, so a malformed answer is skipped instead of throwing.
                        if (sAssigned != null && sAssigned.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Length > 1)
                        {
                            string sIMEI = sAssigned.Split(new char[] { ':' },
                                StringSplitOptions.RemoveEmptyEntries)[1];

                            OutboundSMS os = new OutboundSMS();
                            os.DateCreated = DateTime.Now;
                            os.Sender = sIMEI;
                            os.MessageText = sMessage;
                            os.Destination = dev.DeviceCore.Mobile_No;
                            os.User_ID = StaticFields.UserID;
                            os.RetryNo = 0;
                            os.Status = 0;

                            if (dev.CommMedium != (int)CommMedium.Tetra)
                            {
                                Utilities.SendToOutbox(os);
                            }

                            if (dev.CommMedium == (int)CommMedium.GSM)
                            {
                                dev.CommMedium = (int)CommMedium.Both;
                                UpdateDevice(dev.DeviceCore);
                            }
                        }
                    }
                }
                else
                {
                    // The selected asset tab decides the type: the vehicle and personnel tabs pick
                    // their own type, and any other tab picks Equipment.
                    List<BusinessDisplayObject> selctedBusness = new List<BusinessDisplayObject>();
                    if (tbVehicleList.IsSelected)
                    {
                        selctedBusness = bussDisplayList.Where(b => b.IsChecked && 
                            b.AssetCore.Type == (int)AssetType.Vehicle).ToList();
                    }
                    else if (tbPersonnelList.IsSelected)
                    {
                        selctedBusness = bussDisplayList.Where(b => b.IsChecked && 
                            b.AssetCore.Type == (int)AssetType.Personnel).ToList();
                    }
                    else
                    {
                        selctedBusness = bussDisplayList.Where(b => b.IsChecked && 
                            b.AssetCore.Type == (int)AssetType.Equipment).ToList();
                    }

                    foreach (BusinessDisplayObject obj in selctedBusness)
                    {
                        // The tree item that is currently selected is left out of the bulk send.
                        if (selectedTreeItem != obj)
                        {
                            sAssigned = client.GetCurrentModemAssignment(
                                obj.DeviceCore.ID, StaticFields.UserID);

                            if (sAssigned != null && sAssigned.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Length > 1)
                            {
                                string sIMEI = sAssigned.Split(new char[] { ':' },
                                    StringSplitOptions.RemoveEmptyEntries)[1];

                                OutboundSMS os = new OutboundSMS();
                                os.DateCreated = DateTime.Now;
                                os.Sender = sIMEI;
                                os.MessageText = sMessage;
                                os.Destination = obj.DeviceCore.Mobile_No;
                                os.User_ID = StaticFields.UserID;
                                os.RetryNo = 0;
                                os.Status = 0;

                                if (obj.CommMedium != (int)CommMedium.Tetra)
                                {
                                    Utilities.SendToOutbox(os);
                                }

                                if (obj.CommMedium == (int)CommMedium.GSM)
                                {
                                    obj.CommMedium = (int)CommMedium.Both;
                                    UpdateDevice(obj.DeviceCore);
                                }
                            }
                        }
                    }
                }
            }

            return true;
            }
            finally
            {
                // Utilities.CloseClients runs whether the method returns normally or throws.
                Utilities.CloseClients(client);
            }
        }

        /// <summary>
        /// Forwards with no callback, with dialogs shown.
        /// </summary>
        private bool SendCommand(DeviceDisplay dev, string sMessage)
        {
            return SendCommand(dev, sMessage, null, false);
        }

        private bool SendCommand(DeviceDisplay dev, string sMessage, Action onWarningOrError)
        {
            return SendCommand(dev, sMessage, onWarningOrError, false);
        }

        /// <summary>
        /// Sends to one given device or, if that is not possible, to one checked device on the
        /// current Pelvotra sub-tab. When dev has a non-empty modem assignment whose IMEI is in
        /// drModem, the message is queued for it and true is returned. Otherwise the first checked
        /// device other than dev that has a well-formed assignment is queued, and the method
        /// returns true right away, so each call queues at most one message.
        /// </summary>
        private bool SendCommand(DeviceDisplay dev, string sMessage, Action onWarningOrError, bool suppressDialog)
        {
            if (sMessage.ToUpper().Contains("FW,UPDATE"))
            {
                if (MessageBox.Show(this, FindResource("WarningOTA").ToString(),
                    FindResource("Warning").ToString(),
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    return false;
                }
            }

            // The client setup matches ExecuteSendCommand. This overload has no exception wrapper,
            // so a failing service call reaches the caller after the finally block closes the
            // client.
            var _miveRioEndPointAddress = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            var _melraVexEndPointAddress = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

            var _miveRioBasicHttpBinding = new
                BasicHttpBinding();
            _miveRioBasicHttpBinding.MessageEncoding = WSMessageEncoding.Mtom;
            _miveRioBasicHttpBinding.UseDefaultWebProxy = true;

            _miveRioBasicHttpBinding.TextEncoding = System.Text.Encoding.UTF8;
            _miveRioBasicHttpBinding.MaxBufferSize = Int32.MaxValue;
            _miveRioBasicHttpBinding.MaxReceivedMessageSize = Int32.MaxValue;

            var _melraVexBasicHttpBinding = new
                BasicHttpBinding();
            _melraVexBasicHttpBinding.MessageEncoding = WSMessageEncoding.Mtom;
            _melraVexBasicHttpBinding.UseDefaultWebProxy = true;

            _melraVexBasicHttpBinding.TextEncoding = System.Text.Encoding.UTF8;
            _melraVexBasicHttpBinding.MaxBufferSize = Int32.MaxValue;
            _melraVexBasicHttpBinding.MaxReceivedMessageSize = Int32.MaxValue;

            var client = new MiveRio.RL_Modem_Device_ServiceClient(_miveRioBasicHttpBinding, _miveRioEndPointAddress);

            try
            {
            string sAssigned;
            if (dev != null)
            {
                // A null or empty assignment for dev does not warn; it falls through to the
                // checked lists below.
                sAssigned = client.GetCurrentModemAssignment(dev.DeviceCore.ID, StaticFields.UserID);

                if (sAssigned != null)
                {
                    if (sAssigned.Length > 0)
                    {
                        string sIMEI = sAssigned.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1];
                        bool isModemOrphan = true;
                        foreach (DataRow row in drModem)
                        {
                            if (sIMEI.ToUpper() == row["IMEI"].ToString().ToUpper())
                            {
                                isModemOrphan = false;
                                break;
                            }
                        }
                        if (isModemOrphan)
                        {
                            if (onWarningOrError != null)
                            {
                                onWarningOrError();
                            }
                            if (!suppressDialog)
                            {
                                MessageBox.Show(FindResource("ModemAssignedNotFound").ToString(),
                                    FindResource("Warning").ToString(),
                                    MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                            return false;
                        }

                        Utilities.SendToOutbox(new OutboundSMS
                        {
                            DateCreated = DateTime.Now,
                            Sender = sIMEI,
                            MessageText = sMessage,
                            Destination = dev.DeviceCore.Mobile_No,
                            RetryNo = 0,
                            Status = 0,
                            User_ID = StaticFields.LoggedUser.User_ID
                        });

                        return true;
                    }
                }
            }

            // With both device lists empty there is no fallback, so the callback runs and false is
            // returned without a dialog.
            if (devAssignedDisplayList.Count() == 0 && devUnassignedDisplayList.Count() == 0)
            {
                if (onWarningOrError != null)
                {
                    onWarningOrError();
                }
                return false;
            }

            if (tbPelvotraList.IsSelected)
            {
                // Only the sub-tab that is shown, assigned or unassigned, is searched.
                if (tbAssigned.IsSelected)
                {
                    var selctedPelvotrasAssignedList = devAssignedDisplayList.Where(d => d.IsChecked);
                    foreach (DeviceDisplay dd in selctedPelvotrasAssignedList)
                    {
                        if (dev != dd)
                        {
                            sAssigned = client.GetCurrentModemAssignment(dd.DeviceCore.ID, StaticFields.UserID);
                            // Checked devices must pass the same two-field test as in the bulk
                            // send and are then checked against drModem.
                            if (sAssigned != null && sAssigned.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Length > 1)
                            {
                                string sIMEI = sAssigned.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1];
                                bool isModemOrphan = true;
                                foreach (DataRow row in drModem)
                                {
                                    if (sIMEI.ToUpper() == row["IMEI"].ToString().ToUpper())
                                    {
                                        isModemOrphan = false;
                                        break;
                                    }
                                }
                                // An orphaned modem on the first candidate ends the whole call
                                // with false, and later checked devices are not tried.
                                if (isModemOrphan)
                                {
                                    if (onWarningOrError != null)
                                    {
                                        onWarningOrError();
                                    }
                                    if (!suppressDialog)
                                    {
                                        MessageBox.Show(FindResource("ModemAssignedNotFound").ToString(),
                                            FindResource("Warning").ToString(),
                                            MessageBoxButton.OK, MessageBoxImage.Warning);
                                    }
                                    return false;
                                }

                                Utilities.SendToOutbox(new OutboundSMS
                                {
                                    DateCreated = DateTime.Now,
                                    Sender = sIMEI,
                                    MessageText = sMessage,
                                    Destination = dd.DeviceCore.Mobile_No,
                                    User_ID = StaticFields.LoggedUser.User_ID,
                                    RetryNo = 0,
                                    Status = 0,
                                });
                                return true;
                            }
                        }
                    }
                }
                else if (tbUnassigned.IsSelected)
                {
                    var selctedPelvotrasUnassignedList = devUnassignedDisplayList.Where(d => d.IsChecked);

                    foreach (DeviceDisplay dd in selctedPelvotrasUnassignedList)
                    {
                        // dev itself is skipped, since it was already tried above.
                        if (dev != dd)
                        {
                            sAssigned = client.GetCurrentModemAssignment(dd.DeviceCore.ID, StaticFields.UserID);
                            if (sAssigned != null && sAssigned.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Length > 1)
                            {
                                string sIMEI = sAssigned.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1];
                                bool isModemOrphan = true;
                                foreach (DataRow row in drModem)
                                {
                                    if (sIMEI.ToUpper() == row["IMEI"].ToString().ToUpper())
                                    {
                                        isModemOrphan = false;
                                        break;
                                    }
                                }
                                if (isModemOrphan)
                                {
                                    if (onWarningOrError != null)
                                    {
                                        onWarningOrError();
                                    }
                                    if (!suppressDialog)
                                    {
                                        MessageBox.Show(FindResource("ModemAssignedNotFound").ToString(),
                                            FindResource("Warning").ToString(),
                                            MessageBoxButton.OK, MessageBoxImage.Warning);
                                    }
                                    return false;
                                }

                                Utilities.SendToOutbox(new OutboundSMS
                                {
                                    DateCreated = DateTime.Now,
                                    Sender = sIMEI,
                                    MessageText = sMessage,
                                    Destination = dd.DeviceCore.Mobile_No,
                                    User_ID = StaticFields.LoggedUser.User_ID,
                                    RetryNo = 0,
                                    Status = 0
                                });

                                return true;
                            }
                        }
                    }
                }
            }

            // Reached when nothing was queued: on the asset tabs, when no checked device
            // qualifies, or when neither sub-tab is selected. The callback runs and false is
            // returned without a dialog.
            if (onWarningOrError != null)
            {
                onWarningOrError();
            }

            }
            finally
            {
                Utilities.CloseClients(client);
            }

            return false;
        }

        /// <summary>
        /// Forwards to the four-argument BusinessDisplayObject overload with no callback and with
        /// dialogs shown.
        /// </summary>
        private bool SendCommand(BusinessDisplayObject dev, string sMessage)
        {
            return SendCommand(dev, sMessage, null, false);
        }

        /// <summary>
        /// Forwards the same way, passing the callback on.
        /// </summary>
        private bool SendCommand(BusinessDisplayObject dev, string sMessage, Action onWarningOrError)
        {
            return SendCommand(dev, sMessage, onWarningOrError, false);
        }

        #endregion //Send

        #endregion //Service Calls
    }
}
