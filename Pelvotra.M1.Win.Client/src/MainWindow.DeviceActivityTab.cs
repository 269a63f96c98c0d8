/*
 * Handles the main window's device activity list, report paging and deletion, live-tracking
 * centring, map provider choice and the alert blink and sound. SendCommand queues an SMS through
 * the modem assigned to a device. GetDeviceActivity builds or updates one DeviceActivity per
 * cached device from last reports and last zone transitions fetched over MTOM service calls, and
 * adds new entries on the UI thread. RecomputeActivity later applies the inactivity settings and
 * copies each device's active state onto the device display lists. Deleting a report reloads the
 * report list and starts a live-tracking refresh, and the two map-type combo boxes are kept in
 * step so both maps share one provider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Resources;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes; 
using Microsoft.Win32;
using System.Web; 

using Pelvotra.M1.Core;
using Pelvotra.M1.Communication;
using Pelvotra.M1.Configuration;
using GMap.NET;
using GMap.NET.WindowsPresentation; 
using NLog;
using System.Data.Linq;
using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Win.Client.TMReportService;
using Newtonsoft.Json;



namespace Pelvotra.M1.Win.Client
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		#region Command Sending

		/// <summary>
		/// Queues sMessage as an outbound SMS to the device's mobile number, sent from the modem
		/// the service reports as assigned to that device. Returns false when the user declines the
		/// firmware-update warning or the assigned modem is not in drModem. Otherwise returns true,
		/// including when dev is null or no modem is assigned, in which case nothing is queued.
		/// </summary>
		private bool SendCommand(BusinessDisplayObject dev, string sMessage, System.Action onWarningOrError, bool suppressDialog)
		{
			bool bResult = true;

			// Any message containing FW,UPDATE, in any letter case, needs an explicit Yes before
			// anything else happens.
			if (sMessage.ToUpper().Contains("FW,UPDATE"))
				if (System.Windows.MessageBox.Show(this, (this.FindResource("WarningOTA").ToString()), this.FindResource("Warning").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
					return false;

			EndpointAddress endpointCore = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
			EndpointAddress endpointBusiness = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
			BasicHttpBinding bindingWithMtom = new BasicHttpBinding();
			bindingWithMtom.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
			bindingWithMtom.UseDefaultWebProxy = true;
			bindingWithMtom.TextEncoding = Encoding.UTF8;
			bindingWithMtom.MaxBufferSize = Int32.MaxValue;
			bindingWithMtom.MaxReceivedMessageSize = 2147483647;

			BasicHttpBinding bindingMtomMessage = new BasicHttpBinding();
			bindingMtomMessage.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
			bindingMtomMessage.UseDefaultWebProxy = true;
			bindingMtomMessage.TextEncoding = Encoding.UTF8;
			bindingMtomMessage.MaxBufferSize = Int32.MaxValue;
			bindingMtomMessage.MaxReceivedMessageSize = 2147483647;

			MiveRio.RL_Modem_Device_ServiceClient proxyModemDevice = new MiveRio.RL_Modem_Device_ServiceClient(bindingWithMtom, endpointCore);

			if (dev != null)
			{
				// A null assignment means no modem is assigned; the method then returns true
				// without queuing anything.
				string smsModem = proxyModemDevice.GetCurrentModemAssignment(dev.DeviceCore.ID, StaticFields.UserID);
				proxyModemDevice.Close();

				if (smsModem != null)
				{
					// Takes the second non-empty colon-separated field as the IMEI; for example
					// "M:12345" gives "12345", and so does "M::12345" because empty fields are
					// dropped first.
					string modemIMEI = smsModem.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1];

					bool bModemExists = false;

					// Case-insensitive lookup of the IMEI among the known modem rows; the send is
					// refused when the assigned modem is not among them.
					foreach (DataRow dr in this.drModem)
					{
						if (modemIMEI.ToUpper() == dr["IMEI"].ToString().ToUpper())
						{
							bModemExists = true;
							break;
						}
					}

					if (!bModemExists)
					{
						// The callback runs even when the dialog is suppressed, so callers that
						// show no UI can still react.
						if (onWarningOrError != null)
							onWarningOrError.Invoke();

						if (!suppressDialog)
							MessageBox.Show(this.FindResource("ModemAssignedNotFound").ToString(), this.FindResource("Warning").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);

						return false;
					}

					// The message is only handed to the outbox here, with the modem IMEI as sender
					// and Status and RetryNo both 0; nothing in this method waits for delivery.
					OutboundSMS objOutboundSMS = new OutboundSMS()
					{
						DateCreated = DateTime.Now,
						Sender = modemIMEI,
						MessageText = sMessage,
						Destination = dev.DeviceCore.Mobile_No,
						RetryNo = 0,
						Status = 0,
						User_ID = StaticFields.LoggedUser.User_ID
					};

					Utilities.SendToOutbox(objOutboundSMS);
				}
			}

			return bResult;
		}

		#endregion

		#region TM Listing 

		private void h_btnMainSearch_Click(object sender, RoutedEventArgs e)
		{
			SearchTMAsset();
		}

		#endregion

		#region Live Tracking Listing

		#endregion

		#region locations


		private void h_btnCopySmsToClipboard_Click(object sender, RoutedEventArgs e)
		{
			if (lbMainReports.SelectedValue != null)
			{
				try
				{
					// Copies the selected report's ToString text. Clipboard access can fail while
					// another process holds the clipboard, so failures are logged and shown as a
					// warning instead of being thrown.
					System.Windows.Clipboard.SetText(((LocationReportDisplay)lbMainReports.SelectedValue).ToString(), System.Windows.TextDataFormat.Text);
				}
				catch (Exception ex)
				{
					objMainLogging.Error("An error occurred at MainWindow.h_btnCopySmsToClipboard_Click. " + ex.Message);

					MessageBox.Show(this, FindResource("ClipboardCopyNotAllowed").ToString(), "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
				}
			}
		}

		#region Reports Listing

		#region ReportsListingEvents

		private void h_Pages_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Marks the input handled, and so blocks it, when any typed character is not numeric;
			// this keeps the page boxes digit-only.
			e.Handled = !e.Text.All(Char.IsNumber);

			base.OnPreviewTextInput(e);
		}

		private void h_Page_KeyUp(object sender, KeyEventArgs e)
		{
			// Up increments the page until its text equals txtMaxPage, so "3" with max "5" becomes
			// "4" and "5" stays. Down decrements but leaves "1" and "0" unchanged; "0" is the
			// value h_txtMaxPage_TextChanged sets when there are no pages.
			if (e.Key == Key.Up)
			{ 
				if (txtCurrentPage.Text.Length > 0 && txtCurrentPage.Text.All(Char.IsNumber) && txtCurrentPage.Text != txtMaxPage.Text)
				{
					txtCurrentPage.Text = (int.Parse(txtCurrentPage.Text) + 1).ToString();
				}
			}
			else if (e.Key == Key.Down)
			{
				if (txtCurrentPage.Text.Length > 0 && txtCurrentPage.Text.All(Char.IsNumber) && txtCurrentPage.Text != "1" && txtCurrentPage.Text != "0")
				{
					txtCurrentPage.Text = (int.Parse(txtCurrentPage.Text) - 1).ToString();
				}
			}
		}

		#endregion

		#region LiveTracking Tracking

		private void h_cboLiveTrackingAutoZoomOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Option 1 switches to auto-zoom over all markers, and any other option centres on the
			// selected device. The mode flags are set even when auto pan and zoom is off, but the
			// map moves only when bAutoPanAnzoom is true.
			if ((int)cboLiveTrackingAutoZoomOptions.SelectedValue == 1)
			{
				bAutoZoom = true;
				bCenterSelectedDevice = false;
				if (bAutoPanAnzoom)
					MainMap_LiveTrack.ZoomAndCenterMarkers(null);
			}
			else
			{
				bCenterSelectedDevice = true;
				bAutoZoom = false;
				if (!bAutoPanAnzoom)
					return;

				// On the device list tab the target is devSelected; on the other tab it is the
				// selected tree item's asset ID. Either is compared with each marker's
				// DeviceIdOwner.
				if (tbPelvotraList.IsSelected)
				{
					if (devSelected != null && bCenterSelectedDevice)
					{
						// Find the device with the following ID
						for (int i = 0; i < MainMap_LiveTrack.Markers.Count; i++)
						{
							// Only markers whose shape is exactly CustomMarker are checked. The
							// loop does not stop at a match, so the last matching marker decides
							// the map position.
							if (MainMap_LiveTrack.Markers[i].Shape != null)
								if ((MainMap_LiveTrack.Markers[i].Shape).GetType() == typeof(CustomMarker))
									if (((CustomMarker)(MainMap_LiveTrack.Markers[i].Shape)).DeviceIdOwner == devSelected.DeviceCore.ID)
									{
										MainMap_LiveTrack.Position = MainMap_LiveTrack.Markers[i].Position;
									}
						}
					}
				}
				else
				{
					if (selectedTreeItem != null && bCenterSelectedDevice)
					{
						for (int i = 0; i < MainMap_LiveTrack.Markers.Count; i++)
						{
							if (MainMap_LiveTrack.Markers[i].Shape != null)
							if ((MainMap_LiveTrack.Markers[i].Shape).GetType() == typeof(CustomMarker))
								if (((CustomMarker)(MainMap_LiveTrack.Markers[i].Shape)).DeviceIdOwner == selectedTreeItem.AssetCore.ID)
								{
									MainMap_LiveTrack.Position = MainMap_LiveTrack.Markers[i].Position;
								}
						}
					}
				}
			}
		}

		private void h_chkAutoPanAndZoom_Unchecked(object sender, RoutedEventArgs e)
		{
			// Only clears the flag; the map keeps its current position, and later changes of zoom
			// option no longer move it.
			bAutoPanAnzoom = false;
		}

		#endregion

		#region Menu Pelvotra List

		#endregion

		#region Reports Listing

		/// <summary>
		/// Deletes the report on the core service, reloads the location report list through the
		/// refresh button handler with bIsAutoRefresh set, then requests a live-tracking refresh.
		/// Any failure is logged and rethrown to the caller.
		/// </summary>
		private void DeleteReport(int nReportID)
		{
			try
			{
				EndpointAddress endpointCore = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
				BasicHttpBinding bindingWithMtom = new BasicHttpBinding();
				bindingWithMtom.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
				bindingWithMtom.UseDefaultWebProxy = true;
				bindingWithMtom.TextEncoding = Encoding.UTF8;
				bindingWithMtom.MaxBufferSize = Int32.MaxValue;
				bindingWithMtom.MaxReceivedMessageSize = 2147483647;

				LocationReportServiceClient clientLR = new LocationReportServiceClient(bindingWithMtom, endpointCore);
				clientLR.DeleteLocationReport(nReportID);
				clientLR.Close();

				bIsAutoRefresh = true;
				h_btnRefreshLocationReport_Click(this, new RoutedEventArgs());

				bRefreshLiveTracking = true;

				// The background worker is started only when it is idle; if it is already running,
				// only the refresh flag is set.
				if (!bwLiveTracking.IsBusy)
				{
					bwLiveTracking.RunWorkerAsync();
				}
			}
			catch (Exception ex)
			{
				objMainLogging.Error("An error occurred at MainWindow.DeleteReport. " + ex.Message);
				throw ex;
			}
		}

		private void h_hlnkDeleteReport_Click(object sender, RoutedEventArgs e)
		{
			if (lbMainReports.SelectedValue != null)
			{
				LocationReportDisplay lrU = null;

				lrU = (LocationReportDisplay)lbMainReports.SelectedValue;
				DeleteReport(lrU.LocationReportCore.ID);
			}
		}

		private void h_txtMaxPage_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Forces the current page to "0" when there are no pages; the Down-key handler then
			// leaves that value alone.
			if (txtMaxPage.Text == "0") txtCurrentPage.Text = "0";
		}

		#endregion

		#endregion

		#region Activity Tab
		/// <summary>
		/// Builds or refreshes one DeviceActivity per cached device, holding its zone status,
		/// group, last report and last detected location. Service calls run synchronously and UI
		/// work goes through Dispatcher.Invoke. bIsDeviceActivityChecking stops a second call from
		/// running the body while one is in progress, and it is cleared on the early return and
		/// after any caught exception.
		/// </summary>
		private void GetDeviceActivity()
		{
			// Corresponds to when the day changes, this is invoked on the Main Window UI thread to accord with storyboarding
			Dispatcher.Invoke((Action)CheckDayChanges);

			// The day-change check runs before the guard, so it happens on every call, even while
			// an earlier check is still running.
			if (bIsDeviceActivityChecking)
				return;

			bIsDeviceActivityChecking = true;

			try
			{
				EndpointAddress endpointCore = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
				EndpointAddress endpointReports = new EndpointAddress(StaticFields.ServiceReportHostAddress);

				// For each device, selects the report of its latest zone transaction with ZoneType
				// of at least 1, together with the zone name. Ties on the latest time can give
				// more than one row for a device, and only the first such row is used below.
				string reportSQLQuery = "SELECT MAINLR.ID, MAINLR.DateTime_Actual, ZNTRANS.ZoneType, MAINLR.HeaderString, ZN.ZoneName, MAINLR.Device_ID FROM LocationReport MAINLR JOIN (\r\n\t\t\t                                SELECT B.ReportID, B.ZoneType, B.ZoneID FROM RL_Zone_LocationReport_Transaction B \r\n\t\t\t                                JOIN (SELECT MAX(TransactionDateTime) as zndatetime, devid from RL_Zone_LocationReport_Transaction where ZoneType >= 1\r\n\t\t\t                                GROUP BY DevID) AS A on A.DevID = B.DevID\r\n\t\t\t                                WHERE B.TransactionDateTime = A.zndatetime) AS ZNTRANS ON MAINLR.ID = ZNTRANS.ReportID\r\n\t\t\t                                INNER JOIN Zone ZN on ZNTRANS.ZoneID = ZN.ID";

				BasicHttpBinding bindingWithMtom = new BasicHttpBinding();
				bindingWithMtom.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
				bindingWithMtom.UseDefaultWebProxy = true;
				bindingWithMtom.TextEncoding = Encoding.UTF8;
				bindingWithMtom.MaxBufferSize = Int32.MaxValue;
				bindingWithMtom.MaxReceivedMessageSize = 2147483647;
				// Both clients share this binding, so the one-hour receive timeout applies to the
				// report query and the last-report calls alike.
				bindingWithMtom.ReceiveTimeout = new TimeSpan(hours: 1, minutes: 0, seconds: 0);

				LocationReportServiceClient clientLocationReport = new LocationReportServiceClient(bindingWithMtom, endpointCore);
				ReportGenServiceClient clientReportGenerator = new ReportGenServiceClient(bindingWithMtom, endpointReports);

				DataTable dtLastKnownZone = clientReportGenerator.GetReport(reportSQLQuery);

				Device_Group ungrouped = new Device_Group();
				ungrouped.Name = this.FindResource("Ungroup").ToString();
				ungrouped.ID = -1;

				StaticFields.LastKnownReports = clientLocationReport.GetAllLastReport(DateTime.Now).ToList();
				StaticFields.LastKnownLocationReports = clientLocationReport.GetAllLastLocationReport(DateTime.Now).ToList();
				clientLocationReport.Close();
				clientReportGenerator.Close();

				// With no last reports at all, no activity is built or updated. The guard flag
				// must be cleared here because this return skips the reset at the end.
				if (StaticFields.LastKnownReports.Count() <= 0)
				{
					bIsDeviceActivityChecking = false;
					return;
				}

				foreach (Device dev in StaticFields.CacheKnownDevs)
				{
					try
					{
						// An existing activity is reused so its state carries over between calls;
						// a new one gets the logger and the current inactivity settings.
						DeviceActivity devAct = alActivityDevice.Where(dx => dx.DeviceCore.ID == dev.ID).FirstOrDefault();

						if (devAct == null)
						{
							devAct = new DeviceActivity();
							devAct.Logger = objMainLogging;
							devAct.InactivityValueReference = nInactivityValue;
							devAct.InactivityType = nInactivityType;
						}

						if (dtLastKnownZone != null)
						{
							DataRow[] ddLrZones = dtLastKnownZone.Select("Device_ID =" + dev.ID.ToString());

							// When the device has no zone row, a reused activity keeps its
							// previous ZoneStatus.
							if (ddLrZones.Count() > 0)
							{
								StringBuilder sb = new StringBuilder();
								// ZoneType 2 is shown as ZoneOut and 1 as ZoneIn, and any other
								// value gets no prefix. For example type 1, zone "Depot" and time
								// t give the ZoneIn text followed by ":Depot (t)".
								if (ddLrZones[0]["ZoneType"].ToString() == "2")
								{
									sb.Append(this.FindResource("ZoneOut").ToString());
								}
								else if (ddLrZones[0]["ZoneType"].ToString() == "1")
								{
									sb.Append(this.FindResource("ZoneIn").ToString());
								}

								sb.Append(":");
								sb.Append(ddLrZones[0]["ZoneName"].ToString());
								sb.Append(" (");
								sb.Append(ddLrZones[0]["DateTime_Actual"]);
								sb.Append(")");

								devAct.ZoneStatus = sb.ToString();
							}
						}

						devAct.DeviceCore = dev;

						// Group
						if (dev.Group_ID != null)
						{
							// A null Group_ID maps to the shared ungrouped entry with ID -1. A
							// Group_ID that is not in the cached groups leaves DeviceGroupCore as
							// it was.
							Device_Group dgU = StaticFields.CacheKnownDevGroups.Where(dx => dx.ID == dev.Group_ID).FirstOrDefault();
							if (dgU != null)
								devAct.DeviceGroupCore = dgU;
						}
						else
						{
							devAct.DeviceGroupCore = ungrouped;
						}

						string sLRFullSMS;

						// lr is the device's last report of any kind and tld its last location
						// report; both come from the lists fetched once for all devices above.
						LocationReport lr = StaticFields.LastKnownReports.Where(lrpl => lrpl.Device_ID == dev.ID).FirstOrDefault();
						LocationReport tld = StaticFields.LastKnownLocationReports.Where(lrpl => lrpl.Device_ID == dev.ID).FirstOrDefault();

						if (lr != null)
						{
							sLRFullSMS = lr.FullSMS;

							devAct.LocationReportCore = lr;
							devAct.SMSDetails = sLRFullSMS;
						}

						if (tld != null)
						{
							string sLastDetectedLocation = tld.FullSMS;

							devAct.LastDetectedLocation = tld;

							// Reports that are neither RFID scans nor trips take their landmark
							// and location text from the first MainReport, or else from the first
							// M2M compact report. With neither, TLD and SMSRealLocation keep their
							// previous values.
							if (tld.Type != (int)ReportTypes.RFIDScan && tld.Type != (int)ReportTypes.Trip)
							{
								if (tld.MainReports.Count > 0)
								{
									MainReportDisplay TLD = new MainReportDisplay();
									TLD.LocationReportCore = tld;
									TLD.MainReportCore = (MainReport)tld.MainReports[0];

									devAct.TLD = TLD.LandmarkDisplay;
									devAct.SMSRealLocation = TLD.ToString();
								}
								else if (tld.M2M_ReportCompacts.Count > 0)
								{
									M2MReportDisplay TLD = new M2MReportDisplay();
									TLD.LocationReportCore = tld;
									TLD.M2MReportCore = (Core.M2M_ReportCompact)tld.M2M_ReportCompacts[0];

									devAct.TLD = TLD.LandmarkDisplay;
									devAct.SMSRealLocation = TLD.ToString();
								}
							}

							if (tld.Type == (int)ReportTypes.Trip)
							{
								TripReportDisplay TLD = new TripReportDisplay();

								TLD.LocationReportCore = tld;

								if (tld.TripReports.Count > 0)
								{
									TLD.TripReportCore = (TripReport)tld.TripReports[0];

									// Joins the start and end landmarks after removing every ",,"
									// from each; for example "A,,B" and "C" give "AB - C".
									devAct.TLD = TLD.Start_LandmarkDisplay.Replace(",,", string.Empty) + " - " + TLD.End_LandmarkDisplay.Replace(",,", string.Empty);

									devAct.SMSRealLocation = TLD.ToEndString();
								}
							}
						}

						// Only activities not yet in the list are added, and the add runs on the
						// UI thread; existing activities were already updated in place above.
						DeviceActivity existIn = alActivityDevice.Where(d => d.DeviceCore.ID == devAct.DeviceCore.ID).FirstOrDefault();

						if (existIn == null)
						{
							try
							{
								Dispatcher.Invoke((Action<DeviceActivity>)AddActivity, devAct);
							}
							catch (Exception ex)
							{
								objMainLogging.Error("An error occurred at MainWindow.GetDeviceActivity while invoking action DeviceActivity.AddActivity. " + ex.Message);
							}
						}
					}
					catch (Exception ex)
					{
						// A failure for one device is logged with its stack trace, and the loop
						// moves on to the next device.
						objMainLogging.Error("An error occurred at MainWindow.GetDeviceActivity while processing device activity: " + ex.Message + " " + ex.StackTrace);
					}
				}
			}
			catch (Exception ex)
			{
				objMainLogging.Error("An error occurred at MainWindow.GetDeviceActivity. " + ex.Message);
			}
			bIsDeviceActivityChecking = false;
		}

		private void AddActivity(DeviceActivity devAct)
		{
			alActivityDevice.Add(devAct);
		}

		private void RefreshDeviceActivity()
		{ 
		}

		/// <summary>
		/// Applies the current inactivity type and value to every activity and recomputes its
		/// active state. Each result is copied onto the matching assigned and unassigned device
		/// displays. The ActiveDeviceCount text is then followed by active/total, for example
		/// "3/10". Nothing changes when the list is empty, and errors are only logged.
		/// </summary>
		private void RecomputeActivity()
		{
			try
			{
				if (alActivityDevice.Count > 0)
				{
					foreach (DeviceActivity devAct in alActivityDevice)
					{ 
						devAct.InactivityType = nInactivityType;
						devAct.InactivityValueReference = nInactivityValue;
						devAct.ComputeInactivity();

						DeviceDisplay asgn = devAssignedDisplayList.Where(d => d.DeviceCore.ID == devAct.DeviceCore.ID).FirstOrDefault();
						if (asgn != null)
							asgn.IsActive = devAct.IsActive;

						DeviceDisplay ungn = devUnassignedDisplayList.Where(d => d.DeviceCore.ID == devAct.DeviceCore.ID).FirstOrDefault();
						if (ungn != null)
							ungn.IsActive = devAct.IsActive;
					}

					var devCount = alActivityDevice.Where(d => d.IsActive == true);

					if (devCount != null)
					{
						tbActiveCount.Text = this.FindResource("ActiveDeviceCount").ToString() + " " + devCount.Count().ToString() + "/" + alActivityDevice.Count().ToString();
					}
				}
			}
			catch (Exception ex)
			{
				objMainLogging.Error("An error occured at MainWindow.RecomputeActivity " + ex.Message + ex.StackTrace);
			}
		}

		#region Activity Display Sorting
		/// <summary>
		/// Clicking the column that is currently sorted ascending switches it to descending; any
		/// other click sorts ascending, so three clicks on one column give ascending, descending,
		/// ascending. The header's Tag must hold the property name to sort by, and only one sort
		/// description and one adorner are kept at a time.
		/// </summary>
		private void lvActivity_SortClick(object sender, RoutedEventArgs e)
		{
			GridViewColumnHeader column = (sender as GridViewColumnHeader);
			string sortBy = column.Tag as string;
			if (_CurSortCol != null)
			{
				AdornerLayer.GetAdornerLayer(_CurSortCol).Remove(_CurAdorner);
				lvActivityDevice.Items.SortDescriptions.Clear();
			}

			ListSortDirection newDir = ListSortDirection.Ascending;

			if (_CurSortCol == column && _CurAdorner.Direction == newDir)
				newDir = ListSortDirection.Descending;

			_CurSortCol = column;
			_CurAdorner = new SortAdorner(_CurSortCol, newDir);
			AdornerLayer.GetAdornerLayer(_CurSortCol).Add(_CurAdorner);
			lvActivityDevice.Items.SortDescriptions.Add(new SortDescription(sortBy, newDir));
		}
		#endregion

		#region Activity List Events

		private void FillInactivityType()
		{
			// Maps each TimeType value to its localized label; the combo box shows the Value and
			// selects by the integer Key.
			Hashtable htInactivityType = new Hashtable();

			htInactivityType.Add((int)TimeType.Days, this.FindResource("Days"));
			htInactivityType.Add((int)TimeType.Hours, this.FindResource("Hours"));
			htInactivityType.Add((int)TimeType.Minutes, this.FindResource("Minutes"));

			cboInactivityType.ItemsSource = htInactivityType;
			cboInactivityType.DisplayMemberPath = "Value";
			cboInactivityType.SelectedValuePath = "Key";
			// StaticFields.InactivityType must be one of the three keys above, because the
			// unboxing cast below needs a selected value.
			cboInactivityType.SelectedValue = StaticFields.InactivityType;

			nInactivityType = (int)this.cboInactivityType.SelectedValue;

			txtInactivityValue.Text = nInactivityValue.ToString();
		}

		private void h_btnApplyInactivity_Click(object sender, RoutedEventArgs e)
		{
			int nValue;
			// Non-integer text leaves both settings unchanged. Otherwise the value and type are
			// stored in the window and in StaticFields, and activities take them up on the next
			// RecomputeActivity.
			if (!int.TryParse(txtInactivityValue.Text, out nValue))
				return;
			nInactivityValue = nValue;
			StaticFields.InactivityValue = nInactivityValue;
			nInactivityType = (int)cboInactivityType.SelectedValue;
			StaticFields.InactivityType = nInactivityType;
		}
		#endregion

		#endregion

		#region Map Events

		private void btnZoomToArea_Click(object sender, RoutedEventArgs e)
		{
			// Call function to zoom map

			if (!MainMap.SelectedArea.IsEmpty)
			{
				MainMap.SetZoomToFitRect(MainMap.SelectedArea);
			}
			else
			{
				MessageBox.Show(FindResource("SelectMapArea").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private void h_cboMapType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			List<GMap.NET.MapProviders.GMapProvider> lsMapProvider = new List<GMap.NET.MapProviders.GMapProvider>();

			// The two map-type combo boxes mirror each other. A change on the live box copies its
			// item to cboMapType and returns; when the item differs, that assignment raises this
			// handler again for cboMapType, which does the provider work. Setting an equal item
			// raises no new selection change, so the pair does not loop.
			if (sender == cboMapTypeLive)
			{
				cboMapType.SelectedItem = cboMapTypeLive.SelectedItem;
				return;
			}
			else if (sender == cboMapType)
			{
				cboMapTypeLive.SelectedItem = cboMapType.SelectedItem;
			}

			// Local tile providers read png files from the configured folder. With a base map
			// enabled they layer over the stored base provider, or over OpenStreetMap when the
			// stored provider is itself a local tile provider.
			if (cboMapType.SelectedItem.GetType() == typeof(GMap.NET.MapProviders.CustomLocalMapTileProvider))
			{
				((GMap.NET.MapProviders.CustomLocalMapTileProvider)cboMapType.SelectedItem).LocalFolderLocation = StaticFields.CustomMapLocationFolder;

				if (StaticFields.WithBaseMap)
				{
					((GMap.NET.MapProviders.CustomLocalMapTileProvider)cboMapType.SelectedItem).OtherProvider = StaticFields.MapBaseProvider is GMap.NET.MapProviders.CustomLocalMapTileProvider ? GMap.NET.MapProviders.OpenStreetMapProvider.Instance : StaticFields.MapBaseProvider;
				}
				else
				{
					((GMap.NET.MapProviders.CustomLocalMapTileProvider)cboMapType.SelectedItem).OtherProvider = null;
				}

				((GMap.NET.MapProviders.CustomLocalMapTileProvider)cboMapType.SelectedItem).FileExtension = "png";
			}

			MainMap.MapProvider = (GMap.NET.MapProviders.GMapProvider)cboMapType.SelectedItem;
			MainMap_LiveTrack.MapProvider = (GMap.NET.MapProviders.GMapProvider)cboMapType.SelectedItem;

			// Google Maps allows zoom up to 20, and every other provider, local tiles included, is
			// capped at 18.
			if (MainMap.MapProvider != GMap.NET.MapProviders.GMapProviders.GoogleMap)
			{
				MainMap.MaxZoom = 18;
				MainMap_LiveTrack.MaxZoom = 18;
			}
			else
			{
				MainMap.MaxZoom = 20;
				MainMap_LiveTrack.MaxZoom = 20;
			}

			// Stored as the base provider that a later local tile selection layers over.
			StaticFields.MapBaseProvider = MainMap.MapProvider;
		}

		#endregion

		#region Cache Manager

		private void h_btnPrefetchMapCache_Click(object sender, RoutedEventArgs e)
		{
			RectLatLng area = MainMap.SelectedArea;
			if (!area.IsEmpty)
			{
				TilePrefetcher tilePrefetcher = new TilePrefetcher();
				tilePrefetcher.ShowCompleteMessage = true;
				// Prefetches the selected area from the current zoom, rounded to a whole level, up
				// to the map's maximum zoom; for example zoom 12.6 with MaxZoom 18 covers levels
				// 13 to 18.
				tilePrefetcher.Start(area, int.Parse(Math.Round(MainMap.Zoom).ToString()), MainMap.MaxZoom, MainMap.MapProvider, 0);
			}
			else
			{
				MessageBox.Show(FindResource("SelectMapArea").ToString(), "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		#endregion

		private void h_tbInformation_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Remembers the tab and always flags a live-tracking refresh, but starts the worker
			// only when the live tracking tab is selected and the worker is idle.
			StaticFields.LastTabSelected = tbInformation.SelectedIndex;

			bRefreshLiveTracking = true;

			// Cross Thread here / Invoke again immediately on the Main Thread (Only during live tracking)
			if (tbLiveTracking.IsSelected)
				if (!bwLiveTracking.IsBusy)
					bwLiveTracking.RunWorkerAsync();
		}

		/// <summary>
		/// Sets the alarm sound of the ImageAlertAnimation storyboard from StaticFields.SoundAlarm.
		/// While alerted devices exist, it plays the storyboard unless the alerts tab is selected,
		/// in which case it stops it. With no alerted devices it stops the storyboard and hides the
		/// alerts tab.
		/// </summary>
		private void ShowHideAlertedDevices()
		{
			Storyboard s = (Storyboard)this.TryFindResource("ImageAlertAnimation");

            // let's use the timeline to disable blinking
            // http://stackoverflow.com/questions/2496785/how-to-turn-off-storyboard-animation-via-code-in-wpf
            MediaTimeline t = (MediaTimeline)s.Children[1];

            // The storyboard's second child is the sound timeline. A SoundAlarm of "none", in any
            // letter case, clears its source, and the storyboard is then neither begun nor stopped
            // here.
            bool isSourceNone = false;
            if (StaticFields.SoundAlarm.ToLower() == "none")
            {
                t.Source = null;
                isSourceNone = true;
            }
            else
            {
                // Sound files are resolved against the application's site of origin, under the
                // sound folder.
                t.Source = new Uri("pack://siteoforigin:,,,/sound/" + StaticFields.SoundAlarm, UriKind.RelativeOrAbsolute);
            }


			if (devAlerteds.Count > 0)
			{ 
				if (!tbAlerts.IsSelected)
				{
					if (s != null && !isSourceNone) s.Begin();
				}
				else
				{
					if (s != null && !isSourceNone) s.Stop();
				}

				imgAlertIndicator.Visibility = Visibility.Visible;
				tbAlerts.Visibility = Visibility.Visible;
			}
			else
			{
				if (s != null && !isSourceNone) s.Stop();
				tbAlerts.Visibility = Visibility.Hidden;
			}
		}

		#endregion

	}
}
