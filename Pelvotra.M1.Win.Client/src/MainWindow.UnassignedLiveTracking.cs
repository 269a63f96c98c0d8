/*
 * Redraws live-track markers for the checked devices in the unassigned list and holds several
 * main-window handlers: map option check boxes, add-device and add-asset dialogs, map cache mode,
 * and per-tab enabling of edit, delete and assign menus. ShowAllCheckedItemUnAssignedDevice clears
 * the custom markers on MainMap_LiveTrack and redraws zones. It then builds one marker per checked
 * device from the last detected location in alActivityDevice, using an M2M, main or trip report.
 * Changes to map collections go through Dispatcher.Invoke, and coordinate parsing uses the English
 * culture. EnableDisableRecordOptions reads devSelected and selectedTreeItem, which the tree
 * selection handler sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.ServiceModel;

using WPF.MDI;

using Pelvotra.M1.Core;
using Pelvotra.M1.Communication;
using System.Collections;
using Pelvotra.M1.Business;
using Pelvotra.M1.Configuration;
using Microsoft.Win32;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Threading;
using System.ServiceModel.Channels;
using GMap.NET.WindowsPresentation;
using Pelvotra.M1.Security;
using GMap.NET;

using GMap.NET.MapProviders;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Reflection.Emit;
using System.Deployment.Internal;


namespace Pelvotra.M1.Win.Client
{
    public partial class MainWindow : Window
    {
       /// <summary>
       /// Rebuilds live-track markers for each checked unassigned device. Any exception anywhere is
       /// swallowed by the outer catch, so a failure part way leaves the map with whatever markers
       /// were drawn before it.
       /// </summary>
       private void ShowAllCheckedItemUnAssignedDevice()
        {
            try
            {
                System.GC.Collect();


                // An empty unassigned list returns before anything is cleared, so existing
                // live-track markers stay on the map.
                if (devUnassignedDisplayList.Count() == 0)
                {
                    return;
                }


                // All CustomMarker markers are copied into a list first and then removed one at a
                // time through the dispatcher. Removing while enumerating Markers directly would
                // change the collection being iterated.
                var overlaysToBeRemoved = MainMap_LiveTrack.Markers.Where(m => (m.Shape != null && m.Shape.GetType() == typeof(CustomMarker))).ToList();
                for (int i = 0; i < overlaysToBeRemoved.Count; i++)
                {
                    this.Dispatcher.Invoke(new Action<GMapMarker>(RemoveLiveTrackMapMarker), overlaysToBeRemoved[i]);
                }

                try
                {
                    // Zones are redrawn after the clear. A failure here is ignored so device
                    // markers are still drawn.
                    if(zoneList != null)
                    {
                        foreach (var zone in zoneList)
                        {
                            this.Dispatcher.Invoke(new Action<Zone>(DisplayZoneOnMapLiveTrack), zone);
                        }
                    }
                }
                catch
                {
                }

                // Only devices with IsChecked set get markers. The query is lazy and is evaluated
                // by the foreach below.
                IEnumerable<DeviceDisplay> deviceDisplayList = devUnassignedDisplayList.Where(d => d.IsChecked);

                switch (StaticFields.ClientEndPoint)
                {
                    case ClientEndPoint.Internet:
                        EndpointAddress endPointAddressInternet = new EndpointAddress(StaticFields.ServiceCoreHostAddress);

                        BasicHttpBinding httpBindInternet;

                        httpBindInternet = new BasicHttpBinding();

                        httpBindInternet.MessageEncoding = WSMessageEncoding.Mtom;
                        httpBindInternet.UseDefaultWebProxy = true;
                        httpBindInternet.TextEncoding = System.Text.Encoding.UTF8;
                        httpBindInternet.MaxBufferSize = Int32.MaxValue;

                        httpBindInternet.MaxReceivedMessageSize = 2147483647; //2 GB Max
                        break;

                    case ClientEndPoint.Intranet:
                        EndpointAddress endPointAddressIntranet = new EndpointAddress(StaticFields.ServiceCoreHostAddress);

                        BasicHttpBinding httpBindIntranet;

                        httpBindIntranet = new BasicHttpBinding();

                        httpBindIntranet.MessageEncoding = WSMessageEncoding.Mtom;
                        httpBindIntranet.UseDefaultWebProxy = true;
                        httpBindIntranet.TextEncoding = System.Text.Encoding.UTF8;
                        httpBindIntranet.MaxBufferSize = Int32.MaxValue;

                        httpBindIntranet.MaxReceivedMessageSize = 2147483647; //2 GB Max
                        break;
                }

                // counter gives each drawn marker a rising ZIndex, so markers of later devices in
                // the list get higher values than earlier ones.
                int counter = 0;

                BitmapImage image = null;
                BitmapImage serverY;

                foreach (DeviceDisplay d in deviceDisplayList)
                {
                        // Activity is matched by DeviceCore.ID. A device with no activity entry
                        // gets no marker, and one whose activity has no LastDetectedLocation has
                        // its state set to Unknown.
                        DeviceActivity deviceActivity1 = alActivityDevice.Where(loc => loc.DeviceCore.ID == d.DeviceCore.ID).FirstOrDefault();
                        bool isNewMarkerToBeAdded = false;

                        if (deviceActivity1 != null)
                        {
                            LocationReport locationReport = deviceActivity1.LastDetectedLocation;
                            string locationSMS = deviceActivity1.SMSRealLocation;

                            if (locationReport != null)
                            {
                                // Report lists are tried in order: M2M compacts, then main
                                // reports, then trip reports. Only the first element of the first
                                // non-empty list is used.
                                if (locationReport.M2M_ReportCompacts != null && locationReport.M2M_ReportCompacts.Count > 0)
                                {

                                    M2M_ReportCompact m2mReportCompact = locationReport.M2M_ReportCompacts[0];

                                    M2MReportDisplay m2mDisplayReport = new M2MReportDisplay();
                                    m2mDisplayReport.M2MReportCore = m2mReportCompact;

                                    PointLatLng markerPosition = new PointLatLng();

                                    // The thread culture is switched to English while the marker
                                    // is built and restored to the original culture near the end
                                    // of this branch.
                                    Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;

                                    markerPosition.Lat = m2mDisplayReport.Latitude;
                                    markerPosition.Lng = m2mDisplayReport.Longitude;

                                    // An existing CustomMarker owned by this device is reused and
                                    // moved; otherwise a new marker is created and added to the
                                    // map at the end of this branch.
                                    GMapMarker mark = MainMap_LiveTrack.Markers.Where(m =>(m.Shape != null && m.Shape.GetType() == typeof(CustomMarker) &&
                                        ((CustomMarker)m.Shape).DeviceIdOwner == d.DeviceCore.ID)).FirstOrDefault();

                                    if (mark == null)
                                    {
                                        mark = new GMapMarker(markerPosition);
                                        isNewMarkerToBeAdded = true;
                                    }
                                    else
                                    {
                                        mark.Position = markerPosition;
                                    }

                                    mark.ZIndex = 0;

                                    string ownerData = string.Empty;

                                    image = null;

                                    string messageType = m2mDisplayReport.Type.ToString();
                                    // The report type is converted through its string form to an
                                    // int for the report image lookup.
                                    int messageTypeInt = Int32.Parse(messageType);

                                    serverY = Utilities.GetImageReport(messageTypeInt);

                                    // The marker's secondary image comes from the device's own
                                    // icon file through a siteoforigin pack URI, so the path is
                                    // resolved against the application's site of origin.
                                    image = new BitmapImage(new Uri("pack://siteoforigin:,,," + d.IconFile));

                                    try
                                    {
                                        // CreateCustomMarker runs on the UI thread, and the cast
                                        // below expects mark.Shape to be a CustomMarker
                                        // afterwards. If it throws, the whole method returns and
                                        // the remaining devices get no marker.
                                        this.Dispatcher.Invoke(new Action<string, GMapMarker, string, string, bool, bool>(CreateCustomMarker),
                                        ownerData, mark, d.Name, locationSMS, false, true);
                                    }
                                    catch
                                    {
                                        return;
                                    }

                                    // DeviceIdOwner ties the marker to the device; every later
                                    // lookup, selection flag and removal in this window matches
                                    // markers by it.
                                    CustomMarker cm = (CustomMarker)mark.Shape;
                                    cm.SecondaryImageSource = image;
                                    cm.SecondaryImageSourcePath = "pack://siteoforigin:,,," + d.IconFile;

                                    cm.IsDeviceSelected = false;
                                    cm.DeviceIdOwner = d.DeviceCore.ID;

                                    counter = counter + 1;
                                    mark.ZIndex = counter;

                                    // SwapImage is invoked only when bLiveTrackReportIconUse is
                                    // false; otherwise the image set by CreateCustomMarker is
                                    // kept.
                                    if (!bLiveTrackReportIconUse)
                                    {
                                        this.Dispatcher.Invoke(new Action<bool>(cm.SwapImage), bLiveTrackReportIconUse);
                                    }

                                    Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;

                                    if (isNewMarkerToBeAdded)
                                    {
                                        // A new marker joins Markers only after its shape, owner
                                        // and ZIndex are set.
                                        this.Dispatcher.Invoke(new Action<GMapMarker>(MainMap_LiveTrack.Markers.Add), mark);
                                    }
                                }
                                else if (locationReport.MainReports != null && locationReport.MainReports.Count > 0)
                                {
                                    MainReport mainReport = locationReport.MainReports[0];

                                    PointLatLng markerPosition = new PointLatLng();

                                    Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;

                                    // Main reports hold coordinates as strings, parsed with
                                    // EnglishCultureInfo so a decimal point is read the same under
                                    // any user locale. Text that does not parse throws and ends
                                    // the method through the outer catch.
                                    markerPosition.Lat = Double.Parse(mainReport.Latitude, StaticFields.EnglishCultureInfo);
                                    markerPosition.Lng = Double.Parse(mainReport.Longitude, StaticFields.EnglishCultureInfo);

                                    // Unlike the M2M branch, a new marker is always created and
                                    // added here without looking for one already owned by this
                                    // device.
                                    GMapMarker mark = new GMapMarker(markerPosition);
                                    mark.ZIndex = 0;

                                    string ownerData = string.Empty;

                                    string tempImageFile = string.Empty;

                                    // For report Type 12, the icon type is first mapped through
                                    // Utilities.TransformType using the main report; any other
                                    // type uses locationReport.Type directly.
                                    if (locationReport.Type == 12)
                                    {
                                        int fenceType = Utilities.TransformType(mainReport);
                                        serverY = Utilities.GetImageReport(fenceType);
                                        tempImageFile = Utilities.GetImageReportPath(fenceType);
                                    }
                                    else
                                    {
                                        serverY = Utilities.GetImageReport(locationReport.Type);
                                        tempImageFile = Utilities.GetImageReportPath(locationReport.Type);
                                    }
                                    BitmapImage bImage = new BitmapImage(new Uri("pack://siteoforigin:,,," + d.IconFile));

                                    this.Dispatcher.Invoke(new Action<string, GMapMarker, string, string, bool, bool>(CreateCustomMarker),
                                        tempImageFile, mark, d.Name, locationSMS, false, true);

                                    CustomMarker cm = (CustomMarker)mark.Shape;

                                    // The device icon path is kept as the marker's secondary image
                                    // path, and the marker is flagged unselected whatever
                                    // devSelected holds.
                                    cm.SecondaryImageSourcePath = "pack://siteoforigin:,,," + d.IconFile;

                                    cm.IsDeviceSelected = false;
                                    cm.DeviceIdOwner = d.DeviceCore.ID;

                                    counter = counter + 1;
                                    mark.ZIndex = counter;


                                    Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;

                                    this.Dispatcher.Invoke(new Action<GMapMarker>(MainMap_LiveTrack.Markers.Add), mark);

                                    // Recentering needs auto pan, centering and a selected device
                                    // all set. The map moves to the first CustomMarker owned by
                                    // the selected device, and the loop stops there.
                                    if (bAutoPanAnzoom)
                                    {
                                        if (bCenterSelectedDevice)
                                        {
                                            if (devSelected != null)
                                            {
                                                IEnumerable<GMapMarker> markers = MainMap_LiveTrack.Markers.Where(dm =>
                                                {
                                                    if (dm.Shape.GetType() == typeof(CustomMarker))
                                                    {
                                                        return true;
                                                    }
                                                    else
                                                    {
                                                        return false;
                                                    }
                                                });

                                                foreach (GMapMarker marker in markers)
                                                {
                                                    if (marker.Shape.GetType() == typeof(CustomMarker))
                                                    {
                                                        if (((CustomMarker)marker.Shape).DeviceIdOwner == devSelected.DeviceCore.ID)
                                                        {
                                                            PointLatLng pl = marker.Position;
                                                            this.Dispatcher.Invoke(new Action<PointLatLng>(SetPositionMap), pl);

                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                                else if (locationReport.TripReports != null && locationReport.TripReports.Count > 0)
                                {
                                    TripReport tripReport = locationReport.TripReports[0];

                                    // A trip report without End_Latitude draws nothing for this
                                    // device. End_Longitude is parsed without its own check.
                                    if (tripReport.End_Latitude != null)
                                    {
                                        PointLatLng markerPosition = new PointLatLng();

                                        Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;

                                        markerPosition.Lat = Double.Parse(tripReport.End_Latitude, StaticFields.EnglishCultureInfo);
                                        markerPosition.Lng = Double.Parse(tripReport.End_Longitude, StaticFields.EnglishCultureInfo);
                                        Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;

                                        GMapMarker mark = new GMapMarker(markerPosition);
                                        mark.ZIndex = 0;

                                        string ownerData = string.Empty;

                                        serverY = Utilities.GetImageReport(locationReport.Type);
                                        string deviceIconFile = Utilities.GetImageReportPath(locationReport.Type);

                                        BitmapImage bImage = new BitmapImage(new Uri("pack://siteoforigin:,,," + d.IconFile));

                                        image = null;

                                        BitmapImage bitImage = new BitmapImage(new Uri("pack://siteoforigin:,,," + d.IconFile));

                                        this.Dispatcher.Invoke(new Action<string, GMapMarker, string, string, bool, bool>(CreateCustomMarker),
                                            deviceIconFile, mark, d.Name, locationSMS, false, true);
                                        ((CustomMarker)mark.Shape).SecondaryImageSourcePath = "pack://siteoforigin:,,," + d.IconFile;
                                        ((CustomMarker)mark.Shape).IsDeviceSelected = false;
                                        ((CustomMarker)mark.Shape).DeviceIdOwner = d.DeviceCore.ID;

                                        counter = counter + 1;
                                        mark.ZIndex = counter;

                                        if (!bLiveTrackReportIconUse)
                                        {
                                            this.Dispatcher.Invoke(new Action<bool>(((CustomMarker)mark.Shape).SwapImage), bLiveTrackReportIconUse);
                                        }

                                        Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;

                                        // A new marker is added only if no marker for this device
                                        // already sits at the trip's end latitude. Matching uses
                                        // latitude alone, compared exactly as doubles.
                                        IEnumerable<GMapMarker> intersectedWithEndDestination = MainMap_LiveTrack.Markers.Where(
                                            o=>o.Shape != null && o.Shape.GetType() == typeof(CustomMarker) &&
                                            ((CustomMarker)o.Shape).DeviceIdOwner == d.DeviceCore.ID &&
                                            o.Position.Lat == Double.Parse(tripReport.End_Latitude, StaticFields.EnglishCultureInfo));

                                        Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;

                                        // Count() runs the lazy query after the culture has been
                                        // restored. The explicit EnglishCultureInfo argument
                                        // inside it keeps the parse correct anyway.
                                        if (intersectedWithEndDestination.Count() == 0)
                                        {
                                        this.Dispatcher.Invoke(new Action<GMapMarker>(MainMap_LiveTrack.Markers.Add), mark);
                                        }

                                        Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;

                                        // Every other marker for this device whose latitude
                                        // differs from the end latitude is removed, leaving
                                        // markers at the trip end. Example: markers at latitudes
                                        // 10.5 and 10.7 with end latitude 10.7 keep only the one
                                        // at 10.7.
                                        IEnumerable<GMapMarker> markerToBeDeleted = MainMap_LiveTrack.Markers.Where(m => m.Shape.GetType() ==
                                            typeof(CustomMarker) && ((CustomMarker)m.Shape).DeviceIdOwner == d.DeviceCore.ID &&
                                            !(m.Position.Lat == Double.Parse(tripReport.End_Latitude, StaticFields.EnglishCultureInfo)));

                                        Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;

                                        if (markerToBeDeleted != null)
                                        {
                                            List<GMapMarker> markersToRemove = markerToBeDeleted.ToList();
                                            // Removal walks a copied list, since the query reads
                                            // Markers and removing during its enumeration would
                                            // change the collection underneath it.
                                            foreach (GMapMarker markerToRemove in markersToRemove)
                                            {
                                                this.Dispatcher.Invoke(new Func<GMapMarker, bool>(MainMap_LiveTrack.Markers.Remove), markerToRemove);
                                            }
                                        }

                                        // With auto pan on, auto zoom first fits all markers
                                        // through ZoomAndCenterMarkers(null). Centering on the
                                        // selected device then overrides the map's center, both
                                        // through the dispatcher and by setting Position directly.
                                        if (bAutoPanAnzoom)
                                        {
                                            if (bAutoZoom)
                                            {
                                                this.Dispatcher.Invoke(new Func<int?, bool>(MainMap_LiveTrack.ZoomAndCenterMarkers), null);
                                            }

                                            if (bCenterSelectedDevice)
                                            {
                                                if (devSelected != null)
                                                {
                                                    IEnumerable<GMapMarker> markers = MainMap_LiveTrack.Markers.Where(dm =>
                                                    {
                                                        if (dm.Shape.GetType() == typeof(CustomMarker))
                                                        {
                                                            return true;
                                                        }
                                                        else
                                                        {
                                                            return false;
                                                        }
                                                    });

                                                    foreach (GMapMarker marker in markers)
                                                    {
                                                        if (marker.Shape.GetType() == typeof(CustomMarker))
                                                        {
                                                            if (((CustomMarker)marker.Shape).DeviceIdOwner == devSelected.DeviceCore.ID)
                                                            {
                                                                PointLatLng pl = marker.Position;

                                                                this.Dispatcher.Invoke(new Action<PointLatLng>(SetPositionMap), pl);

                                                                MainMap_LiveTrack.Position = pl;

                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //set State to Unknown
                                d.StateDisplay = StateDisplay.Unknown;
                            }
                        }
                }
            }
            catch
            {

            }
        
        }

       /// <summary>
       /// Clears bAutoZoom; the trip-report branch of the marker redraw reads it before calling
       /// ZoomAndCenterMarkers.
       /// </summary>
       void h_chkAutoZoom_Unchecked(object sender, RoutedEventArgs e)
       {
           bAutoZoom = false;
       }

       /// <summary>
       /// Clears bCenterSelectedDevice, which stops both tree selection and marker redraw from
       /// moving the live-track map to the selected device.
       /// </summary>
       void h_chkCenterSelectedDevice_Unchecked(object sender, RoutedEventArgs e)
       {
           bCenterSelectedDevice = false;
       }

       /// <summary>
       /// Sets bAutoPanAnzoom, which gates both auto zoom and centering in the marker redraw.
       /// </summary>
       void h_chkAutoPanAndZoom_Checked(object sender, RoutedEventArgs e)
       {
           bAutoPanAnzoom = true;
       }

        /// <summary>
        /// Remembers the current device's ID in nPreviousSelectedDevId, then opens the add-device
        /// dialog. After the dialog is confirmed, if no asset was added or selected, the unassigned
        /// tab is selected. In every confirmed case both the device list and the asset list are
        /// reprocessed.
        /// </summary>
        void h_mnuAddPelvotra_Click(object sender, RoutedEventArgs e)
        {
            if (devSelected != null)
            {
                nPreviousSelectedDevId = devSelected.DeviceCore.ID;
            }

            AddDevice addDevWin = new AddDevice();
            addDevWin.Owner = this;
            addDevWin.RecordMaintenanceMode = ERecordMaintenaceMode.Add;

            if (addDevWin.ShowDialog().Value)
            {
                if (addDevWin.AssetAdded == null && addDevWin.AssetSelected == null)
                {
                    tbUnassigned.IsSelected = true;
                }

                ProcessPelvotraList();
                ProcessAssetList();
            }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the cboMapModeType control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void h_cboMapMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing happens while the combo box has no selected value.
            if (cboMapModeType_Copy.SelectedValue == null)
            {
                return;
            }
            try
            {
                // Values 0, 1 and 2 select server only, server and cache, or cache only for
                // MainMap; any other number leaves the mode unchanged. Only MainMap is changed on
                // success.
                switch (Convert.ToInt32(cboMapModeType_Copy.SelectedValue.ToString()))
                {
                    case 0:
                        MainMap.Manager.Mode = AccessMode.ServerOnly;
                        break;
                    case 1:
                        MainMap.Manager.Mode = AccessMode.ServerAndCache;
                        break;
                    case 2:
                        MainMap.Manager.Mode = AccessMode.CacheOnly;
                        break;
                }
            }
            catch
            {
                // If the conversion or mode change throws, both maps fall back to cache only, the
                // combo box is set to 2 to match, and a localized warning about the map server is
                // shown.
                MainMap.Manager.Mode = AccessMode.CacheOnly;
                MainMap_LiveTrack.Manager.Mode = AccessMode.CacheOnly;
                cboMapModeType_Copy.SelectedValue = 2;
                MessageBox.Show(this.FindResource("NoMapServerConnection").ToString(),
                                                this.FindResource("Warning").ToString(),
                                                MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Enables edit, delete and assign/unassign menus and the shared edit/delete buttons for
        /// each open list tab, gating each enabled item on permission code 2003. A tab accepts only
        /// a selection of its own kind: the vehicle, personnel and other tabs need AssetCore.Type
        /// 0, 1 and 2. These are the same values the matching add handlers pass as
        /// InitialSelectedAssetType.
        /// </summary>
        private void EnableDisableRecordOptions()
        {
            // On the device tab, a selected device is enough; there is no type check there.
            if (tbPelvotraList.IsSelected)
            {
                if (devSelected != null)
                {
                    mnuEditPelvotra.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
                    mnuDeletePelvotra.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());

                    btnEditDevAsset.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
                    btnDelDevAsset.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
                }
                else
                {
                    mnuEditPelvotra.IsEnabled = false;
                    mnuDeletePelvotra.IsEnabled = false;

                    btnEditDevAsset.IsEnabled = false;
                    btnDelDevAsset.IsEnabled = false;
                }
            }

            if (tbVehicleList.IsSelected)
            {
                if (selectedTreeItem != null)
                {
                    if (selectedTreeItem.AssetCore.Type == 0)
                    {
                        mnuEditVehicle.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
                        mnuDelVehicle.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());

                        btnEditDevAsset.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
                        btnDelDevAsset.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());

                        // Assign and unassign exclude each other: an asset with a DeviceCore can
                        // only be unassigned, and one without can only be assigned.
                        if (selectedTreeItem.DeviceCore != null)
                        {
                            mnuUnassignTMVehicle.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
                            mnuAssignTMVehicle.IsEnabled = false;
                        }
                        else
                        {
                            mnuAssignTMVehicle.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
                            mnuUnassignTMVehicle.IsEnabled = false;
                        }
                    }
                    else
                    {
                        mnuEditVehicle.IsEnabled = false;
                        mnuDelVehicle.IsEnabled = false;

                        mnuAssignTMVehicle.IsEnabled = false;
                        mnuUnassignTMVehicle.IsEnabled = false;

                        btnEditDevAsset.IsEnabled = false;
                        btnDelDevAsset.IsEnabled = false;
                    }
                }
                else
                {
                    mnuEditVehicle.IsEnabled = false;
                    mnuDelVehicle.IsEnabled = false;

                    mnuAssignTMVehicle.IsEnabled = false;
                    mnuUnassignTMVehicle.IsEnabled = false;

                    btnEditDevAsset.IsEnabled = false;
                    btnDelDevAsset.IsEnabled = false;
                }
            }

            if (tbPersonnelList.IsSelected)
            {
                if (selectedTreeItem != null)
                {
                    if (selectedTreeItem.AssetCore.Type == 1)
                    {
                        mnuEditPersonnel.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
                        mnuDelPersonnel.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());

                        btnEditDevAsset.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
                        btnDelDevAsset.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());

                        if (selectedTreeItem.DeviceCore != null)
                        {
                            mnuUnassignTMPersonnel.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
                            mnuAssignTMPersonnel.IsEnabled = false;
                        }
                        else
                        {
                            mnuAssignTMPersonnel.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
                            mnuUnassignTMPersonnel.IsEnabled = false;
                        }
                    }
                    else
                    {
                        mnuEditPersonnel.IsEnabled = false;
                        mnuDelPersonnel.IsEnabled = false;

                        mnuAssignTMPersonnel.IsEnabled = false;
                        mnuUnassignTMPersonnel.IsEnabled = false;

                        btnEditDevAsset.IsEnabled = false;
                        btnDelDevAsset.IsEnabled = false;
                    }
                }
                else
                {
                    mnuEditPersonnel.IsEnabled = false;
                    mnuDelPersonnel.IsEnabled = false;

                    mnuAssignTMPersonnel.IsEnabled = false;
                    mnuUnassignTMPersonnel.IsEnabled = false;

                    btnEditDevAsset.IsEnabled = false;
                    btnDelDevAsset.IsEnabled = false;
                }
            }

            // The other-assets tab follows the same pattern as the vehicle and personnel tabs,
            // keyed on Type 2.
            if (tbOtherList.IsSelected)
            {
                if (selectedTreeItem != null)
                {
                    if (selectedTreeItem.AssetCore.Type == 2)
                    {
                        mnuEditOtherAsset.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
                        mnuDelOtherAsset.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());

                        btnEditDevAsset.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
                        btnDelDevAsset.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());

                        if (selectedTreeItem.DeviceCore != null)
                        {
                            mnuUnassignTMOtherAsset.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
                            mnuAssignTMOtherAsset.IsEnabled = false;
                        }
                        else
                        {
                            mnuAssignTMOtherAsset.IsEnabled = StaticFields.SecToken.HasAccess(2003.ToString());
                            mnuUnassignTMOtherAsset.IsEnabled = false;
                        }
                    }
                    else
                    {
                        mnuEditOtherAsset.IsEnabled = false;
                        mnuDelOtherAsset.IsEnabled = false;

                        mnuAssignTMOtherAsset.IsEnabled = false;
                        mnuUnassignTMOtherAsset.IsEnabled = false;


                        btnEditDevAsset.IsEnabled = false;
                        btnDelDevAsset.IsEnabled = false;
                    }
                }
                else
                {
                    mnuEditOtherAsset.IsEnabled = false;
                    mnuDelOtherAsset.IsEnabled = false;

                    mnuAssignTMOtherAsset.IsEnabled = false;
                    mnuUnassignTMOtherAsset.IsEnabled = false;


                    btnEditDevAsset.IsEnabled = false;
                    btnDelDevAsset.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Has no effect, so the context menu opens with whatever enabled state
        /// EnableDisableRecordOptions last set.
        /// </summary>
        private void h_mnuRecords_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Opens the add-asset dialog preset to asset type 0. If it is saved with
        /// IsSaveAndAddDevice set, an add-device dialog follows with the new asset preselected. The
        /// unassigned tab is selected only when that device dialog ends with no asset added or
        /// selected. Unlike h_mnuAddPelvotra_Click, no list is reprocessed afterwards.
        /// </summary>
        void h_mnuAddVehicle_Click(object sender, RoutedEventArgs e)
        {
            AddAsset addAssetWin = new AddAsset();
            addAssetWin.Owner = this;
            addAssetWin.IsFromAddDevice = false;
            addAssetWin.RecordMaintenanceMode = ERecordMaintenaceMode.Add;
            addAssetWin.InitialSelectedAssetType = 0;

            // Comparing with true treats both a false and a null dialog result as cancelled.
            if (addAssetWin.ShowDialog() == true)
            {
                if (addAssetWin.IsSaveAndAddDevice == true)
                {
                    AddDevice addDevWin = new AddDevice();
                    addDevWin.Owner = this;
                    addDevWin.RecordMaintenanceMode = ERecordMaintenaceMode.Add;
                    addDevWin.AssetSelected = addAssetWin.AssetRecord;

                    if (addDevWin.ShowDialog().Value)
                    {
                        if (addDevWin.AssetAdded == null && addDevWin.AssetSelected == null)
                        {
                            tbUnassigned.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as h_mnuAddVehicle_Click, with the add-asset dialog preset to asset type 1.
        /// </summary>
        void h_mnuAddPersonnel_Click(object sender, RoutedEventArgs e)
        {
            AddAsset addAssetWin = new AddAsset();
            addAssetWin.Owner = this;
            addAssetWin.IsFromAddDevice = false;
            addAssetWin.RecordMaintenanceMode = ERecordMaintenaceMode.Add;
            addAssetWin.InitialSelectedAssetType = 1;

            if (addAssetWin.ShowDialog() == true)
            {
                if (addAssetWin.IsSaveAndAddDevice == true)
                {
                    AddDevice addDevWin = new AddDevice();
                    addDevWin.Owner = this;
                    addDevWin.RecordMaintenanceMode = ERecordMaintenaceMode.Add;
                    addDevWin.AssetSelected = addAssetWin.AssetRecord;

                    if (addDevWin.ShowDialog().Value)
                    {
                        if (addDevWin.AssetAdded == null && addDevWin.AssetSelected == null)
                        {
                            tbUnassigned.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as h_mnuAddVehicle_Click, with the add-asset dialog preset to asset type 2.
        /// </summary>
        void h_mnuAddOtherAsset_Click(object sender, RoutedEventArgs e)
        {
            AddAsset addAssetWin = new AddAsset();
            addAssetWin.Owner = this;
            addAssetWin.IsFromAddDevice = false;
            addAssetWin.RecordMaintenanceMode = ERecordMaintenaceMode.Add;
            addAssetWin.InitialSelectedAssetType = 2;

            if (addAssetWin.ShowDialog() == true)
            {
                if (addAssetWin.IsSaveAndAddDevice == true)
                {
                    AddDevice addDevWin = new AddDevice();
                    addDevWin.Owner = this;
                    addDevWin.RecordMaintenanceMode = ERecordMaintenaceMode.Add;
                    addDevWin.AssetSelected = addAssetWin.AssetRecord;

                    if (addDevWin.ShowDialog().Value)
                    {
                        if (addDevWin.AssetAdded == null && addDevWin.AssetSelected == null)
                        {
                            tbUnassigned.IsSelected = true;
                        }
                    }
                }
            }
        }
    }
}
