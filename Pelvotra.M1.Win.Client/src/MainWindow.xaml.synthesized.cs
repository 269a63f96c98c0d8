/*
 * Rebuilds the device markers on the live-tracking map from the devices the user has checked, or
 * from the selected ones when none are checked. ShowAllCheckedItemsAsset first removes device
 * markers but keeps zone, landmark, circle and polygon overlays. For each chosen device it reads
 * the last detected location from alActivityDevice and builds CustomMarker markers from its M2M,
 * main or trip report. Markers are stacked with the shared zIndexCounter and the map may then be
 * zoomed or centred. All marker creation, removal and addition goes through the window's
 * Dispatcher, using RemoveLiveTrackMapMarker and CreateCustomMarker as the dispatched targets.
 */
namespace Pelvotra.M1.Win.Client {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using GMap.NET;
    using GMap.NET.WindowsPresentation;
    using NLog;
    using System.Windows.Media.Imaging;
    using Core = Pelvotra.M1.Core;

    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        /// <summary>
        /// Clears and redraws the asset markers on MainMap_LiveTrack. Any exception that is not
        /// caught by an inner handler is logged by the outer catch, which ends the refresh for all
        /// remaining devices. The thread culture is switched to StaticFields.EnglishCultureInfo
        /// around coordinate handling and set back to StaticFields.OrigCultureInfo afterwards.
        /// </summary>
        private void ShowAllCheckedItemsAsset() {
            try {
                System.GC.Collect();
                // Without a display list there is nothing to draw, so the existing markers are
                // left untouched.
                if ((this.bussDisplayList == null)) {
                    return;
                }
                // A marker is removed when its Shape is null, or when it is neither a
                // TMZonePolygon nor a shape of exactly type ZoneMarker, LandmarkMarker or
                // CircleZone. GetType equality does not match subclasses, so every CustomMarker
                // goes here, and so does any derived zone type. This pass also leaves only markers
                // with a non-null Shape, and later queries call Shape.GetType() without a null
                // check.
                System.Collections.ObjectModel.ObservableCollection<GMapMarker> objMapMarkers = this.MainMap_LiveTrack.Markers;
                for (int i = 0; (i < objMapMarkers.Count); i = (i + 1)) {
                    if (((objMapMarkers[i].Shape == null) 
                                || (!(objMapMarkers[i].Shape.GetType() == typeof(ZoneMarker)) 
                                && (!(objMapMarkers[i].Shape.GetType() == typeof(LandmarkMarker)) 
                                && (!(objMapMarkers[i].GetType() == typeof(TMZonePolygon)) 
                                && !(objMapMarkers[i].Shape.GetType() == typeof(CircleZone))))))) {
                        // Dispatcher.Invoke is synchronous, so the marker is already gone when the
                        // next line runs. Stepping i back by one then revisits the element that
                        // shifted into slot i. For example, removing index 2 of 5 moves the old
                        // index 3 to index 2, and the loop checks index 2 again.
                        this.Dispatcher.Invoke(new Action<GMapMarker>(this.RemoveLiveTrackMapMarker), objMapMarkers[i]);
                        i = (i - 1);
                    }
                }
                // This LINQ query is lazy. It is evaluated again at each Count() and enumeration,
                // so it always reflects the IsChecked flags at that moment.
                System.Collections.Generic.IEnumerable<BusinessDisplayObject> objBusinessDisplayObjects = bussDisplayList.Where(d => d.IsChecked);
                IEnumerable<BusinessDisplayObject> objBusinessDisplayObjectsSelected = objBusinessDisplayObjects;
                // Checked devices take priority. Only when no device is checked does the refresh
                // fall back to the selected ones. For example, with three devices, none checked
                // and one selected, that single device is drawn.
                if ((objBusinessDisplayObjects.Count() > 0)) {
                    objBusinessDisplayObjectsSelected = bussDisplayList.Where(d => d.IsChecked);
                }
                else {
                    objBusinessDisplayObjectsSelected = bussDisplayList.Where(d => d.IsSelected);
                }
                // Collects the IDs of devices that are unchecked or selected. When nothing is
                // checked, this covers every device in the list.
                System.Collections.Generic.IEnumerable<int> uncheckedObjectsID = from dUn in this.bussDisplayList
                                                                                 where ((dUn.IsChecked == false) 
                                                                                            || (dUn.IsSelected == true))
                                                                                 select dUn.DeviceCore.ID;
                // ToList materialises the matches before any removal, so removing markers does not
                // disturb the enumeration.
                System.Collections.Generic.List<GMapMarker> objDeleteMarkers = this.MainMap_LiveTrack.Markers.Where(m => ((m.Shape != null)
                                && ((m.Shape.GetType() == typeof(CustomMarker)) 
                                && uncheckedObjectsID.Contains((m.Shape as CustomMarker).DeviceIdOwner)))).ToList();
                for (int j = 0; (j < objDeleteMarkers.Count); j = (j + 1)) {
                    this.Dispatcher.Invoke(new Action<GMapMarker>(this.RemoveLiveTrackMapMarker), objDeleteMarkers[j]);
                }
                System.ServiceModel.EndpointAddress address = new System.ServiceModel.EndpointAddress(StaticFields.ServiceCoreHostAddress);
                System.ServiceModel.BasicHttpBinding binding = new System.ServiceModel.BasicHttpBinding();
                binding.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = int.MaxValue;
                // For every chosen device, at most one marker is built from each report kind. M2M
                // data is handled first. After that comes either the main report or, only when
                // there is no main report, the trip report.
                foreach (BusinessDisplayObject bst in objBusinessDisplayObjectsSelected) {

                    // Takes the first activity entry whose device ID matches. Devices with no
                    // activity, or no detected location, get no marker.
                    DeviceActivity objDevicelocation = alActivityDevice.Where(loc => (loc.DeviceCore.ID == bst.DeviceCore.ID)).FirstOrDefault();

                    if (((objDevicelocation != null) && (objDevicelocation.LastDetectedLocation != null))) {
                        Core.LocationReport report = objDevicelocation.LastDetectedLocation;
                        // The popup text depends on the report type. Type 1 gives the end-of-trip
                        // text from the first trip report, and type 0 leaves the text empty. Any
                        // other type uses the first main report's text, which assumes the matching
                        // report list is not empty.
                        string strReport = string.Empty;
                        if ((report.Type == 1)) {
                            TripReportDisplay objtripReport = new TripReportDisplay
                            {
                                LocationReportCore = report,
                                TripReportCore = report.TripReports[0]
                            };
                            strReport = objtripReport.ToEndString();
                        }
                        else {
                            if ((report.Type != 0)) {
                                MainReportDisplay objmainReport = new MainReportDisplay
                                {
                                    LocationReportCore = report,
                                    MainReportCore = report.MainReports[0]
                                };
                                strReport = objmainReport.ToString();
                            }
                        }
                        bool isNew = false;
                        if ((report != null)) {
                            Core.M2M_ReportCompact m2mReport = null;
                            M2MReportDisplay obj_m2mreportDisplay = null;
                            // The M2M marker is the only marker that is looked up and reused. If
                            // this device already owns a CustomMarker, that marker is moved to the
                            // new position instead of being created again.
                            if (((report.M2M_ReportCompacts != null) 
                                        && (report.M2M_ReportCompacts.Count > 0)))  {
                                m2mReport = report.M2M_ReportCompacts[0];
                                obj_m2mreportDisplay = new M2MReportDisplay();
                                obj_m2mreportDisplay.M2MReportCore = m2mReport;
                                GMap.NET.PointLatLng pos = new PointLatLng();
                                // The culture switch covers reading the display object's
                                // coordinates. The same block restores the culture on both its
                                // failure and success paths.
                                System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;
                                pos.Lat = obj_m2mreportDisplay.Latitude;
                                pos.Lng = obj_m2mreportDisplay.Longitude;
                                GMapMarker marker_m2m = this.MainMap_LiveTrack.Markers.Where(m => ((m.Shape != null) 
                                                && ((m.Shape.GetType() == typeof(CustomMarker)) 
                                                && ((m.Shape as CustomMarker).DeviceIdOwner == bst.DeviceCore.ID)))).FirstOrDefault();
                                if ((marker_m2m == null))  {
                                    marker_m2m = new GMapMarker(pos);
                                    isNew = true;
                                }
                                else {
                                    marker_m2m.Position = pos;
                                }
                                // ZIndex is first reset to 0 and is raised to the next counter
                                // value once the shape exists.
                                marker_m2m.ZIndex = 0;
                                string strImageName = string.Empty;
                                BitmapImage obj_bitmapImage = null;
                                BitmapImage obj_bitmapImageSecondary = null;
                                string strSecondaryImagePath = string.Empty;
                                int type = obj_m2mreportDisplay.Type;
                                obj_bitmapImage = Utilities.GetImageReport(type);
                                // The secondary icon is the device's own icon file. It is loaded
                                // through a WPF pack siteoforigin URI, which resolves relative to
                                // the application's launch location.
                                obj_bitmapImageSecondary = new BitmapImage(new Uri(("pack://siteoforigin:,,," + bst.IconFile)));
                                // The URI string is computed inside this try. If the image or its
                                // UriSource is null, the resulting exception is handled the same
                                // way as a failure in CreateCustomMarker.
                                try {
                                    this.Dispatcher.Invoke(new Action<string, GMapMarker, string, string, bool, bool>(this.CreateCustomMarker), obj_bitmapImage.UriSource.ToString(), marker_m2m, bst.DisplayString, strReport, false, true);
                                }
                                catch (Exception ex) {
                                    this.objMainLogging.Error(("An error occurred at MainWindow.ShowAllCheckedItemsAsset. " + ex.Message));
                                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;
                                    continue;
                                }                                
                                (marker_m2m.Shape as CustomMarker).SecondaryImageSource = obj_bitmapImageSecondary;
                                (marker_m2m.Shape as CustomMarker).SecondaryImageSourcePath = ("pack://siteoforigin:,,," + bst.IconFile);
                                (marker_m2m.Shape as CustomMarker).IsDeviceSelected = false;
                                (marker_m2m.Shape as CustomMarker).DeviceIdOwner = bst.DeviceCore.ID;
                                // zIndexCounter persists between calls, so each new marker draws
                                // above all earlier ones. For example, a counter of 5 becomes 6
                                // and this marker gets ZIndex 6.
                                zIndexCounter = (zIndexCounter + 1);
                                marker_m2m.ZIndex = zIndexCounter;
                                // When report icons are turned off, SwapImage(false) is applied on
                                // the dispatcher so the marker shows the alternate image.
                                if ((this.bLiveTrackReportIconUse == false))  {
                                    this.Dispatcher.Invoke(new Action<bool>((marker_m2m.Shape as CustomMarker).SwapImage), this.bLiveTrackReportIconUse);
                                }
                                System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;
                                // Only a newly created marker is added to the map. A reused marker
                                // is already on the map and only had its position changed.
                                if ((isNew == true))  {
                                    this.Dispatcher.Invoke(new Action<GMapMarker>(this.MainMap_LiveTrack.Markers.Add), marker_m2m);
                                }
                            }
                            // Unlike the M2M path, a main-report marker is always freshly created
                            // and added.
                            if (((report.MainReports != null) 
                                        && (report.MainReports.Count > 0)))  {
                                Core.MainReport objMainReport = report.MainReports[0];
                                GMap.NET.PointLatLng pos = new PointLatLng();
                                System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;
                                // Parsing with an explicit English culture makes the decimal
                                // separator independent of the user's locale. For example, "51.5"
                                // parses as 51.5 even where the comma is the decimal mark.
                                pos.Lat = Double.Parse(objMainReport.Latitude, StaticFields.EnglishCultureInfo);
                                pos.Lng = Double.Parse(objMainReport.Longitude, StaticFields.EnglishCultureInfo);
                                GMapMarker marker = new GMapMarker(pos);
                                marker.ZIndex = 0;
                                string strImageName = string.Empty;
                                BitmapImage bitmapImageSecondary = null;
                                string strPath = string.Empty;
                                // For type 12, the icon type is first mapped through
                                // Utilities.TransformType. All other types use the report type
                                // directly, and only the image path is passed on to the marker.
                                if ((report.Type == 12))  {
                                    int nType = Utilities.TransformType(objMainReport);
                                    BitmapImage bitmapImage = Utilities.GetImageReport(nType);
                                    strPath = Utilities.GetImageReportPath(nType);
                                }
                                else {
                                    BitmapImage bitmapImage = Utilities.GetImageReport(report.Type);
                                    strPath = Utilities.GetImageReportPath(report.Type);
                                }
                                bitmapImageSecondary = new BitmapImage(new Uri(("pack://siteoforigin:,,," + bst.IconFile)));
                                try {
                                    // The main-report marker is created the same way as the M2M
                                    // marker, using the icon path and the device's display name
                                    // and report text. A failure skips the rest of this device.
                                    this.Dispatcher.Invoke(new Action<string, GMapMarker, string, string, bool, bool>(this.CreateCustomMarker), strPath, marker, bst.DisplayString, strReport, false, true);
                                }
                                catch (Exception ex) {
                                    this.objMainLogging.Error(("An error occurred at MainWindow.ShowAllCheckedItemsAsset. " + ex.Message));
                                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;
                                    continue;
                                }
                                (marker.Shape as CustomMarker).SecondaryImageSource = bitmapImageSecondary;
                                (marker.Shape as CustomMarker).SecondaryImageSourcePath = ("pack://siteoforigin:,,," + bst.IconFile);
                                (marker.Shape as CustomMarker).IsDeviceSelected = false;
                                (marker.Shape as CustomMarker).DeviceIdOwner = bst.DeviceCore.ID;
                                zIndexCounter = (zIndexCounter + 1);
                                marker.ZIndex = zIndexCounter;
                                if ((this.bLiveTrackReportIconUse == false))  {
                                    this.Dispatcher.Invoke(new Action<bool>((marker.Shape as CustomMarker).SwapImage), this.bLiveTrackReportIconUse);
                                }
                                System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;
                                // The marker is added only after its shape, owner ID and z-index
                                // are set, so it appears on the map fully configured.
                                this.Dispatcher.Invoke(new Action<GMapMarker>(this.MainMap_LiveTrack.Markers.Add), marker);
                            }
                            else if (((report.TripReports != null) 
                                        && (report.TripReports.Count > 0)))  {
                                // Only the end point of the first trip report is plotted. A trip
                                // without End_Latitude produces no marker and skips the centring
                                // logic below.
                                Core.TripReport tripReport = report.TripReports[0];
                                if ((tripReport.End_Latitude != null))  {
                                    GMap.NET.PointLatLng pos = new PointLatLng();
                                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;
                                    pos.Lat = Double.Parse(tripReport.End_Latitude, StaticFields.EnglishCultureInfo);
                                    pos.Lng = Double.Parse(tripReport.End_Longitude, StaticFields.EnglishCultureInfo);
                                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;
                                    GMapMarker markerEnd = new GMapMarker(pos);
                                    markerEnd.ZIndex = 0;
                                    string strImageName = string.Empty;
                                    string strEndImagePath = string.Empty;
                                    BitmapImage bitmapImageEndSecondary = null;
                                    BitmapImage obj_bitmapImage = Utilities.GetImageReport(report.Type);
                                    strEndImagePath = Utilities.GetImageReportPath(report.Type);
                                    bitmapImageEndSecondary = new BitmapImage(new Uri(("pack://siteoforigin:,,," + bst.IconFile)));
                                    BitmapImage objBitmapImageEndSecondarySelected = new BitmapImage(new Uri(("pack://siteoforigin:,,," + bst.IconFile)));
                                    // This call has no local try, so an exception here goes to the
                                    // outer catch and stops processing of any remaining devices.
                                    this.Dispatcher.Invoke(new Action<string, GMapMarker, string, string, bool, bool>(this.CreateCustomMarker), strEndImagePath, markerEnd, bst.DisplayString, strReport, false, true);
                                    (markerEnd.Shape as CustomMarker).SecondaryImageSource = bitmapImageEndSecondary;
                                    (markerEnd.Shape as CustomMarker).SecondaryImageSourcePath = ("pack://siteoforigin:,,," + bst.IconFile);
                                    (markerEnd.Shape as CustomMarker).IsDeviceSelected = false;
                                    (markerEnd.Shape as CustomMarker).DeviceIdOwner = bst.DeviceCore.ID;
                                    zIndexCounter = (zIndexCounter + 1);

                                    markerEnd.ZIndex = zIndexCounter;
                                    if ((this.bLiveTrackReportIconUse == false))  {
                                        this.Dispatcher.Invoke(new Action<bool>((markerEnd.Shape as CustomMarker).SwapImage), this.bLiveTrackReportIconUse);
                                    }
                                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;
                                    // Checks whether this device already has a marker at the
                                    // trip's end point. Only latitude is compared.
                                    IEnumerable<GMapMarker> markerSameAsStart = from o in this.MainMap_LiveTrack.Markers
                                                                                where (o.Shape != null && o.Shape.GetType() == typeof(CustomMarker) && (o.Shape as CustomMarker).DeviceIdOwner == bst.DeviceCore.ID && o.Position.Lat == Double.Parse(tripReport.End_Latitude, StaticFields.EnglishCultureInfo))
                                                                                select o;
                                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;
                                    // The end marker is added only when no marker of this device
                                    // is already at that latitude. This avoids a duplicate at the
                                    // same spot.
                                    if ((markerSameAsStart.Count() == 0))  {
                                        this.Dispatcher.Invoke(new Action<GMapMarker>(this.MainMap_LiveTrack.Markers.Add), markerEnd);
                                    }
                                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;
                                    // Removes the device's other markers whose latitude differs
                                    // from the trip end. The end marker just added has the
                                    // matching latitude, so it stays.
                                    IEnumerable<GMapMarker> objCustomMarkers = from m in this.MainMap_LiveTrack.Markers
                                                                               where ((m.Shape.GetType() == typeof(CustomMarker)) 
                                                                                           && (((m.Shape as CustomMarker).DeviceIdOwner == bst.DeviceCore.ID) 
                                                                                           && !(m.Position.Lat == Double.Parse(tripReport.End_Latitude, StaticFields.EnglishCultureInfo))))
                                                                               select m;
                                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;
                                    if ((objCustomMarkers != null))  {
                                        List<GMapMarker> objOldMarkers = objCustomMarkers.ToList();
                                        for (int j = 0; (j < objOldMarkers.Count); j = (j + 1)) {
                                            this.Dispatcher.Invoke(new Action<GMapMarker>(this.RemoveLiveTrackMapMarker), objOldMarkers[j]);
                                        }
                                    }

                                    // Inside the trip branch, auto-pan can zoom to all markers. It
                                    // can also centre on the first marker owned by devSelected,
                                    // which reuses the local pos variable.
                                    if (this.bAutoPanAnzoom == true)  {
                                        if (bAutoZoom == true)  {
                                            this.Dispatcher.Invoke(new Action(this.ZoomAndCenterMarkers));
                                        }
                                        if (((this.bCenterSelectedDevice == true)  && (this.devSelected  != null))) {
                                            IEnumerable<GMapMarker> dictMarkers = from dm in this.MainMap_LiveTrack.Markers
                                                                                  where (dm.Shape.GetType() == typeof(CustomMarker))
                                                                                  select dm;
                                            foreach (GMapMarker kv in dictMarkers)  {
                                                if (((kv.Shape.GetType() == typeof(CustomMarker)) 
                                                            && ((kv.Shape as CustomMarker).DeviceIdOwner == this.devSelected .DeviceCore.ID)))  {
                                                    pos = kv.Position;
                                                    this.Dispatcher.Invoke(new Action<GMap.NET.PointLatLng>(this.SetPositionMap), pos);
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
                // After all devices are drawn, auto-zoom takes precedence. Its errors are
                // swallowed and the method returns without centring.
                if ((this.bAutoPanAnzoom == true))  {
                    if ((bAutoZoom == true))  {
                        try {
                            this.Dispatcher.Invoke(new Action(this.ZoomAndCenterMarkers));
                        }
                        catch {
                        }
                        return;
                    }
                    // Centring on the tree selection happens when centring is enabled or when no
                    // device is checked. The checked count is re-evaluated at this point.
                    if (((this.bCenterSelectedDevice == true) 
                                || (objBusinessDisplayObjects.Count() == 0)))  {
                        if ((this.selectedTreeItem 
                                    != null))  {
                            IEnumerable<GMapMarker> dictMarkers = from dm in this.MainMap_LiveTrack.Markers
                                                                  where (dm.Shape.GetType() == typeof(CustomMarker))
                                                                  select dm;
                            // Pans to the first CustomMarker owned by the selected tree item's
                            // device. Items without a DeviceCore are never matched.
                            foreach (GMapMarker kv in dictMarkers) {
                                if (((kv.Shape.GetType() == typeof(CustomMarker)) 
                                            && (((this.selectedTreeItem.DeviceCore != null) 
                                            && ((kv.Shape as CustomMarker).DeviceIdOwner == this.selectedTreeItem.DeviceCore.ID))))) {
                                    GMap.NET.PointLatLng pos = kv.Position;
                                    this.Dispatcher.Invoke(new Action<GMap.NET.PointLatLng>(this.SetPositionMap), pos);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Only the exception message is logged; the stack trace is not recorded.
                this.objMainLogging.Error(("An error occurred at MainWindow.ShowAllCheckedItemsAsset. " 
                                + ex.Message));
            }
        }
        
        /// <summary>
        /// Dispatched removal target. It takes the marker off the live-track map and then calls
        /// GMapMarker.Clear on it.
        /// </summary>
        private void RemoveLiveTrackMapMarker(GMapMarker marker) {
            this.MainMap_LiveTrack.Markers.Remove(marker);
            marker.Clear();
        }
        
        /// <summary>
        /// Gives the marker a new CustomMarker shape built from the image path, name, popup text
        /// and flags. Callers in this file always pass bShowInfo false and bIsAsset true. It is
        /// always invoked through the Dispatcher because a Shape is a WPF element.
        /// </summary>
        private void CreateCustomMarker(string s, GMapMarker marker, string sName, string sText, bool bShowInfo, bool bIsAsset) {
            marker.Shape = new CustomMarker(s, marker, sName, sText, bShowInfo, bIsAsset);
        }
    }
}
