/*
 * Pages through the reports of the selected device or asset and plots the selected report on the
 * GMap control MainMap. Editing the page box recomputes the first row to fetch and restarts a
 * cancellable BackgroundWorker with the selected device or asset ID. PlotToDetailMap branches on
 * the concrete display type of the selected report (info, main, trip or M2M) and parses
 * coordinates under StaticFields.EnglishCultureInfo before restoring the original culture. It then
 * adds CustomMarker markers to the map. For a trip it asks GetInBetweenPoints for the reports
 * inside the trip's time window from a WCF service and draws a route through them.
 * bIsTabPelvotraSelected decides whether devSelected or selectedTreeItem supplies the name and ID,
 * and nTripColorCounter cycles the route colours across calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Threading;
using System.ComponentModel.Design;
using NLog;
using NLog.Targets;
using Pelvotra.M1.Core;
using System.Diagnostics;
using System.ServiceModel;
using System.Collections;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;

namespace Pelvotra.M1.Win.Client {
    public partial class MainWindow : Window {
        #region Private Members
        /// <summary>
        /// Starts a background fetch of records for a device. It does nothing when auto-refresh is
        /// off or no device is given. The fetch is keyed by DeviceCore.ID, which becomes the DoWork
        /// argument.
        /// </summary>
        private void StartDisplayDeviceRecords(DeviceDisplay devSelected) {
            if (this.bIsAutoRefresh == false)
                return;

            if (devSelected == null)
                return;
            
            // CancelAsync only requests cancellation, so a busy previous worker may still run to
            // completion while the field is pointed at a fresh worker.
            if (bwSelectedAsset != null)
                if (bwSelectedAsset.IsBusy)
                    bwSelectedAsset.CancelAsync();

            bwSelectedAsset = new BackgroundWorker();
            bwSelectedAsset.WorkerSupportsCancellation = true;
            bwSelectedAsset.DoWork += new DoWorkEventHandler(h_bwSelectedAsset_DoWork);
            bwSelectedAsset.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwSelectedAsset_RunWorkerCompleted);

            // Without a DeviceCore the new worker is created and wired but never started.
            if (devSelected.DeviceCore != null)
                bwSelectedAsset.RunWorkerAsync(devSelected.DeviceCore.ID);
        }

        /// <summary>
        /// Same flow as the device overload, but for an asset tree item. It passes AssetCore.ID to
        /// the worker.
        /// </summary>
        private void StartDisplayDeviceRecords(BusinessDisplayObject bussSelected) {
            if (this.bIsAutoRefresh == false)
                return;

            if (bussSelected == null)
                return;

            if (bwSelectedAsset != null)
                if (bwSelectedAsset.IsBusy)
                    bwSelectedAsset.CancelAsync();

            bwSelectedAsset = new BackgroundWorker();
            bwSelectedAsset.WorkerSupportsCancellation = true;
            bwSelectedAsset.DoWork += new DoWorkEventHandler(h_bwSelectedAsset_DoWork);
            bwSelectedAsset.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwSelectedAsset_RunWorkerCompleted);

            if (bussSelected.AssetCore != null)
                bwSelectedAsset.RunWorkerAsync(bussSelected.AssetCore.ID);
        }

        /// <summary>
        /// Turns the page box text into nRecordDisplayStartRow, clamped to the page count in
        /// txtMaxPage, and then reloads the current selection. Setting txtCurrentPage.Text inside
        /// this handler raises TextChanged again, so the clamping branches cause a nested call that
        /// does the real fetch.
        /// </summary>
        private void h_txtCurrentPage_TextChanged(object sender, TextChangedEventArgs e) {
            if (txtCurrentPage.Text.Length > 0) {
                // While txtMaxPage is null the handler returns without fetching; int.Parse below
                // assumes its text is numeric.
                if (txtMaxPage != null) {
                    // This compares the previous nCurrentPage, before the new text is parsed,
                    // against the maximum.
                    if (nCurrentPage > int.Parse(txtMaxPage.Text)) {
                        nCurrentPage = int.Parse(txtMaxPage.Text);
                        txtCurrentPage.Text = nCurrentPage.ToString();
                    }
                } else {
                    return;
                }

                int nParsedPage;
                // Text that is not a valid int, for example digits beyond int range, is ignored
                // and the old page is kept.
                if (!int.TryParse(txtCurrentPage.Text, out nParsedPage)) {
                    return;
                }
                nCurrentPage = nParsedPage;

                // Writing the maximum back re-enters this handler with a valid page, and that
                // nested call does the fetch.
                if (nCurrentPage > int.Parse(txtMaxPage.Text)) {
                    txtCurrentPage.Text = txtMaxPage.Text;
                    return;
                }

                // Converts the one-based page to a zero-based row offset, (page - 1) * perPage.
                // For example, 20 per page and page 3 gives 20*3 - 20 = 40.
                if (nCurrentPage != 0)
                    this.nRecordDisplayStartRow = this.nRecordDisplayPerPage * nCurrentPage - this.nRecordDisplayPerPage;
                else
                    this.nRecordDisplayStartRow = 0;

                // Only the literal text "0" stops here. Text such as "00" parses to page 0, gives
                // start row 0 and still fetches.
                if (txtCurrentPage.Text == "0") return;

                // The active tab decides whether the device or the asset overload reloads the
                // records.
                if (bIsTabPelvotraSelected) {
                    StartDisplayDeviceRecords(devSelected);
                    return;
                }

                StartDisplayDeviceRecords(selectedTreeItem);
            }
            
        }
        /// <summary>
        /// Rejects typed input whose first character is not numeric. Char.IsNumber also accepts
        /// non-ASCII numerals; the TryParse in the TextChanged handler then ignores them.
        /// </summary>
        private void h_txtCurrentPage_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e) {
            if (!Char.IsNumber(e.Text, 0))
                e.Handled = true;
        }

        /// <summary>
        /// Clamps the page to the maximum once more when the box loses focus.
        /// </summary>
        private void h_txtCurrentPage_LostFocus(object sender, RoutedEventArgs e) {
            if (nCurrentPage > int.Parse(txtMaxPage.Text)) {
                nCurrentPage = int.Parse(txtMaxPage.Text);
                txtCurrentPage.Text = nCurrentPage.ToString();
            }
        }

        /// <summary>
        /// Removing the MouseLeave handler before adding it keeps it attached exactly once, however
        /// often the link is clicked.
        /// </summary>
        private void h_lnkViewFullSMS_Click(object sender, RoutedEventArgs e) {
            this.popSMS.MouseLeave -= new System.Windows.Input.MouseEventHandler(h_popSMS_MouseLeave);
            this.popSMS.IsOpen = true;
            this.popSMS.MouseLeave += new System.Windows.Input.MouseEventHandler(h_popSMS_MouseLeave);
        }

        void h_MainMap_TileLoadStart() {
        }

        /// <summary>
        /// Adds markers for the report selected in lbMainReports and centres the map on them. It
        /// adds markers and never removes any. It returns with nothing plotted when no report is
        /// selected or when both devSelected and selectedTreeItem are null.
        /// </summary>
        private void PlotToDetailMap() {
            if (lbMainReports.SelectedValue == null)
                return;

            if (devSelected == null && selectedTreeItem == null)
                return;

            string sIconFile = string.Empty;
            int nSelectedID = -1;
            string sDeviceName = string.Empty;
            // bSelected stays false and is passed to every CustomMarker this method builds for
            // info, main and M2M reports.
            bool bSelected = false;
            bool bIsAsset = false;

            // Name, ID and the asset flag come from whichever selection the active tab points to.
            if (bIsTabPelvotraSelected) {
                sIconFile = devSelected.IconFile;
                nSelectedID = devSelected.DeviceCore.ID;
                sDeviceName = devSelected.Name;
                bIsAsset = false;
            } else {
                sIconFile = selectedTreeItem.IconFile;
                nSelectedID = selectedTreeItem.AssetCore.ID;
                sDeviceName = selectedTreeItem.DisplayString;
                bIsAsset = true;
            }

            // Compares the immediate base type exactly. Only classes that derive directly from
            // LocationReportDisplay are plotted; anything else falls through with no marker.
            if (lbMainReports.SelectedValue.GetType().BaseType == typeof(LocationReportDisplay)) {
                #region Info Report
                if (lbMainReports.SelectedValue.GetType() == typeof(InfoReportDisplay)) {
                    InfoReportDisplay inDisplay = (InfoReportDisplay)lbMainReports.SelectedValue;

                    if (inDisplay.HasCoordinates) {
                        // OtherInfo holds "lat,lng"; empty pieces are dropped and anything after
                        // the second piece is ignored. For example, "12.5,-3.25" gives Lat 12.5
                        // and Lng -3.25.
                        string[] sLocPair = inDisplay.LocationReportCore.OtherInfo.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        if (sLocPair.Length >= 2) {
                            //Plot Pan
                            PointLatLng ptInfo = new PointLatLng();

                            // The thread culture is switched to English for the parse and restored
                            // on both the error path and the normal path.
                            System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;

                            try {
                                ptInfo.Lat = double.Parse(sLocPair[0], StaticFields.EnglishCultureInfo);
                                ptInfo.Lng = double.Parse(sLocPair[1], StaticFields.EnglishCultureInfo);
                            } catch (Exception ex) {
                                // A malformed coordinate is logged and the method returns without
                                // adding a marker.
                                this.objMainLogging.Error("An error occurred at MainWindow.PlotToDetailMap: " + ex.Message + " " + ex.StackTrace);
                                System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;
                                return;
                            }

                            System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;

                            // Single-point reports sit at ZIndex 0, the same layer as trip routes.
                            GMapMarker tmpMarkerInfo = new GMapMarker(ptInfo);
                            tmpMarkerInfo.ZIndex = 0;

                            string sLocationType = string.Empty;
                            BitmapImage bmpI = Utilities.GetImageReport(((LocationReportDisplay)(lbMainReports.SelectedItem)).LocationReportCore.Type);
                            // The marker shows the device name with sLastSelectedReport as its
                            // text. ShowInfo opens its info display straight away.
                            tmpMarkerInfo.Shape = new CustomMarker(this, bmpI, tmpMarkerInfo, sDeviceName, sLastSelectedReport, bSelected, bIsAsset);
                            ((CustomMarker)tmpMarkerInfo.Shape).BlinkSelected = StaticFields.BlinkSelected;
                            ((CustomMarker)tmpMarkerInfo.Shape).DeviceIdOwner = nSelectedID;
                            ((CustomMarker)tmpMarkerInfo.Shape).IsDeviceSelected = true;
                            ((CustomMarker)tmpMarkerInfo.Shape).ShowInfo();
                            zIndexCounter++;

                            // Centres the map on the new marker.
                            MainMap.Markers.Add(tmpMarkerInfo);
                            MainMap.Position = ptInfo;

                            // Auto-zoom only raises the zoom to 15 and never zooms out.
                            if (bAutoPanAndZoomMarker == true) {
                                if (MainMap.Zoom < 15)
                                    MainMap.Zoom = 15;
                            }
                        }
                    } 
                    
                    return;
                }
                #endregion

                #region Main Report
                // Main reports carry latitude and longitude as strings. Unlike the info branch, a
                // parse failure here is not caught.
                if (lbMainReports.SelectedValue.GetType() == typeof(MainReportDisplay)) {
                    MainReportDisplay mrdDisplay = (MainReportDisplay)lbMainReports.SelectedValue;

                    //Plot Pan
                    PointLatLng ptMain = new PointLatLng();

                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;

                    ptMain.Lat = double.Parse(mrdDisplay.Latitude, StaticFields.EnglishCultureInfo);
                    ptMain.Lng = double.Parse(mrdDisplay.Longitude, StaticFields.EnglishCultureInfo);

                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;

                    GMapMarker tmpMarkerMain = new GMapMarker(ptMain);
                    tmpMarkerMain.ZIndex = 0;

                    string sLocationType = string.Empty;
                    BitmapImage bmpI;

                    // For M1_SelectedActions_Reports the icon comes from Utilities.TransformType
                    // of the main report; other types use the location report type directly.
                    if (((LocationReportDisplay)(lbMainReports.SelectedItem)).LocationReportCore.Type == (int)REPORT_TYPE.M1_SelectedActions_Reports) {
                        int nReportType = Utilities.TransformType(mrdDisplay.MainReportCore);
                        bmpI = Utilities.GetImageReport(nReportType);
                    } else {
                        bmpI = Utilities.GetImageReport(((LocationReportDisplay)(lbMainReports.SelectedItem)).LocationReportCore.Type);
                    }
                    

                    tmpMarkerMain.Shape = new CustomMarker(this, bmpI, tmpMarkerMain, sDeviceName, sLastSelectedReport, bSelected, bIsAsset);
                    ((CustomMarker)tmpMarkerMain.Shape).BlinkSelected = StaticFields.BlinkSelected;
                    ((CustomMarker)tmpMarkerMain.Shape).DeviceIdOwner = nSelectedID;
                    ((CustomMarker)tmpMarkerMain.Shape).IsDeviceSelected = true;
                    ((CustomMarker)tmpMarkerMain.Shape).ShowInfo();
                    zIndexCounter++;

                    MainMap.Markers.Add(tmpMarkerMain);
                    MainMap.Position = ptMain;

                    if (bAutoPanAndZoomMarker == true) {
                        if (MainMap.Zoom < 15)
                            MainMap.Zoom = 15;
                    }

                    return;
                }
                #endregion

                #region Trip Report
                // Plots a trip as a start marker, an end marker and a coloured route through the
                // device's reports in between.
                if (lbMainReports.SelectedValue.GetType() == typeof(TripReportDisplay)) {
                    // Cycles the counter 1, 2, 3, 4, 1, … across calls; c_TripColors is indexed
                    // with counter - 1, so indexes 0–3 are used. For example, counter 4 resets to
                    // 0 and then becomes 1, selecting index 0.
                    if (nTripColorCounter >= 4)
                        nTripColorCounter = 0;

                    nTripColorCounter++;
                    

                    //Plot Pan
                    LocationReportDisplay lrdDisplay = (LocationReportDisplay)lbMainReports.SelectedValue;
                    // The same selected object is used through both its base type (date, device
                    // ID, header) and its trip type (coordinates and times).
                    TripReportDisplay trdDisplay = (TripReportDisplay)lbMainReports.SelectedValue;

                    PointLatLng ptTripStart = new PointLatLng();
                    PointLatLng ptTripEnd = new PointLatLng();

                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;

                    // Start and end coordinates are parsed from TripReportCore strings with no
                    // error handling.
                    ptTripStart.Lat = double.Parse(trdDisplay.TripReportCore.Start_Latitude, StaticFields.EnglishCultureInfo);
                    ptTripStart.Lng = double.Parse(trdDisplay.TripReportCore.Start_Longitude, StaticFields.EnglishCultureInfo);

                    ptTripEnd.Lat = double.Parse(trdDisplay.TripReportCore.End_Latitude, StaticFields.EnglishCultureInfo);
                    ptTripEnd.Lng = double.Parse(trdDisplay.TripReportCore.End_Longitude, StaticFields.EnglishCultureInfo);

                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;


                    GMapMarker tmpMarkerTripStart = new GMapMarker(ptTripStart);
                    // The start marker sits at ZIndex 1 and the end marker at ZIndex 2, above the
                    // route at 0.
                    tmpMarkerTripStart.ZIndex = 1;
                    // The siteoforigin pack URI loads the icon from the application's launch
                    // folder, not from an embedded resource.
                    BitmapImage bmpTripStart = new BitmapImage(new Uri("pack://siteoforigin:,,," + "/images/report_icons/start.png"));

                    
                    // Start and end markers use a different CustomMarker overload with a "Start"
                    // or "End" label. They get no BlinkSelected setting and no ShowInfo call.
                    tmpMarkerTripStart.Shape = new CustomMarker(this, bmpTripStart, tmpMarkerTripStart, sDeviceName, trdDisplay.ToStartString(), "Start", true, false, true);
                    ((CustomMarker)tmpMarkerTripStart.Shape).DeviceIdOwner = nSelectedID;
                    ((CustomMarker)tmpMarkerTripStart.Shape).IsDeviceSelected = true;

                    zIndexCounter++;

                    GMapMarker tmpMarkerTripEnd = new GMapMarker(ptTripEnd);
                    tmpMarkerTripEnd.ZIndex = 2;
                    BitmapImage bmpTripEnd = new BitmapImage(new Uri("pack://siteoforigin:,,," + "/images/report_icons/end.png"));

                    tmpMarkerTripEnd.Shape = new CustomMarker(this, bmpTripEnd, tmpMarkerTripEnd, sDeviceName, trdDisplay.ToEndString(), "End", false, true, true);
                    ((CustomMarker)tmpMarkerTripEnd.Shape).DeviceIdOwner = nSelectedID;
                    ((CustomMarker)tmpMarkerTripEnd.Shape).IsDeviceSelected = true;

                    zIndexCounter++;

                    //Build route
                    DateTime dtStartTime = lrdDisplay.DateTime_Actual;
                    DateTime dtEndTime = lrdDisplay.DateTime_Actual;

                    // Builds both times on the report's date. The GetDeviceTimePart result with
                    // true becomes the hour, the one with false becomes the minute, and seconds
                    // are 0.
                    dtStartTime = new DateTime(lrdDisplay.DateTime_Actual.Year, lrdDisplay.DateTime_Actual.Month, lrdDisplay.DateTime_Actual.Day, Utilities.GetDeviceTimePart(trdDisplay.Start_Time, true), Utilities.GetDeviceTimePart(trdDisplay.Start_Time, false), 0);
                    dtEndTime = new DateTime(lrdDisplay.DateTime_Actual.Year, lrdDisplay.DateTime_Actual.Month, lrdDisplay.DateTime_Actual.Day, Utilities.GetDeviceTimePart(trdDisplay.End_Time, true), Utilities.GetDeviceTimePart(trdDisplay.End_Time, false), 0);

                    // When both times fall after the report's own time, the trip is moved to the
                    // previous day. For example, a report at 00:10 on day D with a trip from 23:40
                    // to 23:55 becomes D-1 23:40 to D-1 23:55.
                    if (dtEndTime > lrdDisplay.DateTime_Actual && dtStartTime > lrdDisplay.DateTime_Actual) {
                            dtStartTime = dtStartTime.Subtract(TimeSpan.FromDays(1));
                            dtEndTime = dtEndTime.Subtract(TimeSpan.FromDays(1));
                    }

                    //When Dragged
                    if (dtStartTime > dtEndTime)
                        dtStartTime = new DateTime(lrdDisplay.DateTime_Actual.Year, lrdDisplay.DateTime_Actual.Month, lrdDisplay.DateTime_Actual.Day, Utilities.GetDeviceTimePart(trdDisplay.Start_Time, true), Utilities.GetDeviceTimePart(trdDisplay.Start_Time, false), 0).AddDays(-1);

                    // If the start is still after the end here, it was rebuilt on the previous
                    // day. For example, a report at D 00:30 with a trip from 23:50 to 00:20 gives
                    // D-1 23:50 to D 00:20. Any exception from the service call propagates out of
                    // this method.
                    GMapMarker[] gmInBetweenPoints = GetInBetweenPoints(lrdDisplay.Device_ID, dtStartTime, dtEndTime);
                    
                    string sTripName = string.Empty;
                    // Composed of the device name and the report header; it is used as the
                    // MapRoute name.
                    sTripName = sDeviceName + "-" + lrdDisplay.HeaderString;
                    
                    
                    // This marker carries the polyline: its Route points become a Path shape once
                    // RegenerateRouteShape runs.
                    GMapMarker gmMarkerTrip = new GMapMarker();

                    
                        // With intermediate reports, the route runs start → each usable in-between
                        // point in time order → end.
                        if (gmInBetweenPoints.Length > 0) {
                            List<PointLatLng> listPointLatLng = new List<PointLatLng>();
                            listPointLatLng.Add(ptTripStart);

                            gmMarkerTrip.Route.Add(tmpMarkerTripStart.Position);

                            int nMarkerIndex = gmInBetweenPoints.Count();

                            int z = 0;
                            // Every returned marker has blinking turned off, even the ones skipped
                            // below.
                            foreach (GMapMarker gmModel in gmInBetweenPoints) {
                                ((CustomMarker)gmModel.Shape).BlinkSelected = false;
                                z++;

                                // A 0,0 position is treated as no fix and left off both the route
                                // and the map.
                                if (gmModel.Position.Lat == 0 && gmModel.Position.Lng == 0)
                                    continue;

                                // Points that coincide exactly with the start or end are skipped,
                                // so the start and end icons are not duplicated.
                                if (gmModel.Position.Lat == tmpMarkerTripStart.Position.Lat && gmModel.Position.Lng == tmpMarkerTripStart.Position.Lng)
                                    continue;

                                if (gmModel.Position.Lat == tmpMarkerTripEnd.Position.Lat && gmModel.Position.Lng == tmpMarkerTripEnd.Position.Lng)
                                    continue;

                                // Each kept point gets a 16x16 icon with its info hidden and is
                                // added to the map as well as to the route.
                                listPointLatLng.Add(gmModel.Position);
                                ((CustomMarker)gmModel.Shape).HideInfo();

                                ((CustomMarker)gmModel.Shape).SetSize(16, 16);
                                MainMap.Markers.Add(gmModel);

                                gmMarkerTrip.Route.Add(gmModel.Position);
                            }

                            gmMarkerTrip.Route.Add(tmpMarkerTripEnd.Position);
                            listPointLatLng.Add(ptTripEnd);

                            //Draw a new line
                            MapRoute tdTripTrip = new MapRoute(listPointLatLng, sTripName);

                            // The route marker is anchored at its first point, the trip start, and
                            // the map centres there below.
                            gmMarkerTrip.Position = gmMarkerTrip.Route.First();

                            // The casts to Path below depend on the shape this call builds from
                            // Route.
                            gmMarkerTrip.RegenerateRouteShape(MainMap);

                            ((System.Windows.Shapes.Path)gmMarkerTrip.Shape).Fill = new SolidColorBrush(Colors.Black);
                            ((System.Windows.Shapes.Path)gmMarkerTrip.Shape).Stroke = new SolidColorBrush(c_TripColors[nTripColorCounter - 1]);
                            ((System.Windows.Shapes.Path)gmMarkerTrip.Shape).Opacity = 1;
                            ((System.Windows.Shapes.Path)gmMarkerTrip.Shape).StrokeLineJoin = System.Windows.Media.PenLineJoin.Round;
                            // Keeps the line under the start and end icons.
                            gmMarkerTrip.ZIndex = 0;

                            // Adds start, route and end together only after the route shape
                            // exists.
                            MainMap.Markers.Add(tmpMarkerTripStart);
                            MainMap.Markers.Add(gmMarkerTrip);
                            MainMap.Markers.Add(tmpMarkerTripEnd);
                            MainMap.Position = gmMarkerTrip.Position;
                        } else {
                            // With no intermediate reports the route is a straight segment from
                            // start to end. This branch sets only stroke and line join.
                            List<PointLatLng> listPointLatLng = new List<PointLatLng>();
                            listPointLatLng.Add(ptTripStart);
                            listPointLatLng.Add(ptTripEnd);

                            gmMarkerTrip.Route.Add(ptTripStart);
                            gmMarkerTrip.Route.Add(ptTripEnd);

                            //Draw a new line
                            MapRoute tdTripTrip = new MapRoute(listPointLatLng, sTripName);

                            gmMarkerTrip.Position = gmMarkerTrip.Route.First();

                            gmMarkerTrip.RegenerateRouteShape(MainMap);

                            ((System.Windows.Shapes.Path)gmMarkerTrip.Shape).Stroke = new SolidColorBrush(c_TripColors[nTripColorCounter - 1]);
                            ((System.Windows.Shapes.Path)gmMarkerTrip.Shape).StrokeLineJoin = System.Windows.Media.PenLineJoin.Round;

                            MainMap.Markers.Add(tmpMarkerTripStart);
                            MainMap.Markers.Add(gmMarkerTrip);
                            MainMap.Markers.Add(tmpMarkerTripEnd);
                            MainMap.Position = gmMarkerTrip.Position;
                        }
                    
                    

                    // For trips the zoom is raised to at least 13 before ZoomAndCenterMarkers is
                    // called with 2, the ZIndex given to the end marker.
                    if (bAutoPanAndZoomMarker) {
                        if (MainMap.Zoom < 13)
                            MainMap.Zoom = 13;

                        MainMap.ZoomAndCenterMarkers(2);
                    }

                    return;
                }
                #endregion

                #region M2M
                // M2M reports hold numeric coordinates, so no OtherInfo parsing is involved.
                if (lbMainReports.SelectedValue.GetType() == typeof(M2MReportDisplay)) {
                    M2MReportDisplay m2mrdDisplay = (M2MReportDisplay)lbMainReports.SelectedValue;

                    //Plot Pan
                    PointLatLng ptMain = new PointLatLng();

                    // The parse below converts the numbers with ToString() under the thread
                    // culture. Switching to English first makes that text match the English parse.
                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;

                    ptMain.Lat = double.Parse(m2mrdDisplay.M2MReportCore.Latitude.ToString(), StaticFields.EnglishCultureInfo);
                    ptMain.Lng = double.Parse(m2mrdDisplay.M2MReportCore.Longitude.ToString(), StaticFields.EnglishCultureInfo);

                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;

                    GMapMarker tmpMarkerMain = new GMapMarker(ptMain);
                    tmpMarkerMain.ZIndex = 0;

                    string sLocationType = string.Empty;

                    // The icon comes from the display's own Type rather than the location report
                    // type.
                    int nReportType = m2mrdDisplay.Type;

                    BitmapImage bmpI = Utilities.GetImageReport(nReportType);

                    tmpMarkerMain.Shape = new CustomMarker(this, bmpI, tmpMarkerMain, sDeviceName, sLastSelectedReport, bSelected, bIsAsset);
                    ((CustomMarker)tmpMarkerMain.Shape).BlinkSelected = StaticFields.BlinkSelected;
                    ((CustomMarker)tmpMarkerMain.Shape).DeviceIdOwner = nSelectedID;
                    ((CustomMarker)tmpMarkerMain.Shape).IsDeviceSelected = true;
                    ((CustomMarker)tmpMarkerMain.Shape).ShowInfo();
                    zIndexCounter++;

                    MainMap.Markers.Add(tmpMarkerMain);
                    MainMap.Position = ptMain;

                    if (bAutoPanAndZoomMarker == true) {
                        if (MainMap.Zoom < 15)
                            MainMap.Zoom = 15;
                    }

                    return;
                }
                #endregion
            }
        }

        /// <summary>
        /// Fetches the selected device's or asset's reports between the two times and turns each
        /// into an unplaced marker. Only the last step of the loop varies, and the markers come
        /// back ordered by DateTime_Actual and then RefId. Any failure is logged and rethrown, so
        /// it reaches PlotToDetailMap's caller.
        /// </summary>
        public GMapMarker[] GetInBetweenPoints(int nAssetID, DateTime startDateTime, DateTime endDateTime) {
            try {
                string sIconFile = string.Empty;
                int nSelectedID = 0;
                string sDeviceName = string.Empty;
                bool bIsAsset = false;

                // The device or asset ID for the service call is taken again from the current tab
                // selection.
                if (bIsTabPelvotraSelected) {
                    sIconFile = devSelected.IconFile;
                    nSelectedID = devSelected.DeviceCore.ID;
                    sDeviceName = devSelected.Name;
                    bIsAsset = false;
                } else {
                    sIconFile = selectedTreeItem.IconFile;
                    nSelectedID = selectedTreeItem.AssetCore.ID;
                    sDeviceName = selectedTreeItem.DisplayString;
                    bIsAsset = true;
                }

                // Builds a BasicHttpBinding with MTOM encoding and UTF-8 text. Its size limits are
                // set to int.MaxValue so that large report lists are not rejected.
                EndpointAddress endPoint = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                System.ServiceModel.BasicHttpBinding binding = new System.ServiceModel.BasicHttpBinding();
                binding.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = System.Text.Encoding.UTF8;
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = 2147483647;

                MiveRio.LocationReportServiceClient client = new MiveRio.LocationReportServiceClient(binding, endPoint);

                LocationReport[] lrReports = null;
                
                // The finally block releases the client whether or not the call throws. A faulted
                // channel is aborted because Close on a faulted WCF channel throws.
                try {
                    // Assets and devices use different service operations; the device call passes
                    // an extra true flag.
                    if (bIsAsset) {
                        lrReports = client.GetLocationReportAssetInBetweenDates(nSelectedID, startDateTime, endDateTime);
                    } else {
                        lrReports = client.GetLocationReportDeviceNoPaging(nSelectedID, startDateTime, endDateTime, true);

                    }

                } finally {
                    if (client.State == CommunicationState.Faulted)
                        client.Abort();
                    else
                        client.Close();
                }

                ArrayList aryLocReports = new ArrayList();

                bool bMainMarker = false;


                // If the service returns null, OrderBy throws and the catch below logs and
                // rethrows.
                List<LocationReport> listLocationReport = lrReports.OrderBy(lr => lr.DateTime_Actual).ThenBy(lr => lr.RefId).ToList();

                foreach (LocationReport locationReport in listLocationReport) {
                    // GPS_Info_Report entries produce no marker at all.
                    if (locationReport.Type != (int)REPORT_TYPE.GPS_Info_Report) {
                        // Precedence is the first main report, else the first M2M compact, else
                        // info reports with coordinates. A report with none of these yields
                        // nothing.
                        if (locationReport.MainReports.Count > 0) {
                            MainReport mainReport = locationReport.MainReports.FirstOrDefault();
                            //Plot Map

                            //Plot Pan
                            PointLatLng ptMain = new PointLatLng();

                            System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;

                            ptMain.Lat = double.Parse(mainReport.Latitude, StaticFields.EnglishCultureInfo);
                            ptMain.Lng = double.Parse(mainReport.Longitude, StaticFields.EnglishCultureInfo);

                            System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;

                            GMapMarker tmpMarkerMain = new GMapMarker(ptMain);
                            tmpMarkerMain.ZIndex = 0;

                            string sLocationType = string.Empty;

                            BitmapImage bmpI;

                            // Icon selection follows the same rule as the main-report branch in
                            // PlotToDetailMap.
                            if (locationReport.Type == (int)REPORT_TYPE.M1_SelectedActions_Reports) {
                                int nReportType = Utilities.TransformType(locationReport.MainReports[0]);
                                bmpI = Utilities.GetImageReport(nReportType);
                            } else {
                                bmpI = Utilities.GetImageReport(locationReport.Type);
                            }

                            MainReportDisplay mrdDisplay = new MainReportDisplay();
                            mrdDisplay.LocationReportCore = locationReport;
                            mrdDisplay.MainReportCore = mainReport;

                            // Chooses the speed unit label from window resources by
                            // StaticFields.MeasurementType. Any other value leaves it unset before
                            // ToString builds the marker text.
                            switch (StaticFields.MeasurementType) {
                                case (int)MEASUREMENT_TYPE.Metric:
                                    mrdDisplay.MeasurementSpeedDisplay = FindResource("kph").ToString();
                                    break;
                                case (int)MEASUREMENT_TYPE.Imperial:
                                    mrdDisplay.MeasurementSpeedDisplay = FindResource("kph").ToString();
                                    break;
                                case (int)MEASUREMENT_TYPE.Nautical:
                                    mrdDisplay.MeasurementSpeedDisplay = FindResource("mph").ToString();
                                    break;
                            }

                            string sDescrption = mrdDisplay.ToString();


                            // Returned markers carry no device name and a description built by the
                            // display object. bMainMarker is always false here.
                            tmpMarkerMain.Shape = new CustomMarker(this, bmpI, tmpMarkerMain, string.Empty, sDescrption, bMainMarker, bIsAsset);
                            ((CustomMarker)tmpMarkerMain.Shape).DeviceIdOwner = nSelectedID;
                            ((CustomMarker)tmpMarkerMain.Shape).IsDeviceSelected = true;

                            zIndexCounter++;
                            
                            aryLocReports.Add(tmpMarkerMain);

                        } else if (locationReport.M2M_ReportCompacts.Count > 0) {
                            M2M_ReportCompact locM2MReportCompact = locationReport.M2M_ReportCompacts.FirstOrDefault();
                            //Plot Map

                            //Plot Pan
                            PointLatLng ptMain = new PointLatLng();

                            System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;

                            // M2M coordinates are cast directly, so no culture-sensitive parsing
                            // happens in this branch.
                            ptMain.Lat = (double)locM2MReportCompact.Latitude;
                            ptMain.Lng = (double)locM2MReportCompact.Longitude;

                            System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;

                            GMapMarker tmpMarkerMain = new GMapMarker(ptMain);
                            tmpMarkerMain.ZIndex = 0;

                            string sLocationType = string.Empty;

                            M2MReportDisplay m2mrdDisplay = new M2MReportDisplay();
                            m2mrdDisplay.LocationReportCore = locationReport;
                            m2mrdDisplay.M2MReportCore = locM2MReportCompact;

                            switch (StaticFields.MeasurementType) {
                                case (int)MEASUREMENT_TYPE.Metric:
                                    m2mrdDisplay.MeasurementSpeedDisplay = FindResource("kph").ToString();
                                    break;
                                case (int)MEASUREMENT_TYPE.Imperial:
                                    m2mrdDisplay.MeasurementSpeedDisplay = FindResource("kph").ToString();
                                    break;
                                case (int)MEASUREMENT_TYPE.Nautical:
                                    m2mrdDisplay.MeasurementSpeedDisplay = FindResource("mph").ToString();
                                    break;
                            }

                            string sDescrption = m2mrdDisplay.ToString();

                            BitmapImage bmpI = Utilities.GetImageReport(m2mrdDisplay.Type);

                            tmpMarkerMain.Shape = new CustomMarker(this, bmpI, tmpMarkerMain, string.Empty, sDescrption, bMainMarker, bIsAsset);
                            ((CustomMarker)tmpMarkerMain.Shape).DeviceIdOwner = nSelectedID;
                            ((CustomMarker)tmpMarkerMain.Shape).IsDeviceSelected = true;

                            zIndexCounter++;

                            aryLocReports.Add(tmpMarkerMain);
                        } else if (locationReport.InfoReports.Count > 0) {
                            //Plot Map

                            InfoReportDisplay irDisplay = new InfoReportDisplay();
                            irDisplay.LocationReportCore = locationReport;
                            irDisplay.InfoReportCore = locationReport.InfoReports[0];

                            // Info reports without coordinates, or with fewer than two OtherInfo
                            // pieces, give no marker. Unlike PlotToDetailMap, a parse error here
                            // goes to the outer catch.
                            if (irDisplay.HasCoordinates) {
                                string[] sLocPair = irDisplay.LocationReportCore.OtherInfo.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                                if (sLocPair.Length >= 2) {
                                    //Plot Pan
                                    PointLatLng ptInfo = new PointLatLng();

                                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;

                                    ptInfo.Lat = double.Parse(sLocPair[0], StaticFields.EnglishCultureInfo);
                                    ptInfo.Lng = double.Parse(sLocPair[1], StaticFields.EnglishCultureInfo);

                                    System.Threading.Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;

                                    GMapMarker tmpMarkerInfo = new GMapMarker(ptInfo);
                                    tmpMarkerInfo.ZIndex = 0;

                                    string sLocationType = string.Empty;
                                    BitmapImage bmpI = Utilities.GetImageReport(locationReport.Type);

                                    // Info markers start blinking per StaticFields.BlinkSelected
                                    // and shown. PlotToDetailMap later turns blinking off and
                                    // hides the info for the ones it keeps.
                                    tmpMarkerInfo.Shape = new CustomMarker(this, bmpI, tmpMarkerInfo, string.Empty, irDisplay.InfoDetails, bMainMarker, bIsAsset);
                                    ((CustomMarker)tmpMarkerInfo.Shape).BlinkSelected = StaticFields.BlinkSelected;
                                    ((CustomMarker)tmpMarkerInfo.Shape).DeviceIdOwner = nSelectedID;
                                    ((CustomMarker)tmpMarkerInfo.Shape).IsDeviceSelected = true;
                                    ((CustomMarker)tmpMarkerInfo.Shape).ShowInfo();
                                    zIndexCounter++;

                                    aryLocReports.Add(tmpMarkerInfo);
                                }
                            }
                        }
                    }
                }

                // Returns the markers in the sorted report order; the route in PlotToDetailMap
                // relies on that order.
                return (GMapMarker[])aryLocReports.ToArray(typeof(GMapMarker));
            } catch (Exception ex) {
                this.objMainLogging.Error("An error occurred at MainWindow.GetInBetweenPoints. " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Returns an opaque brush with random colour channels. Next(0, 255) has an exclusive upper
        /// bound, so each channel is 0–254.
        /// </summary>
        public Brush GetTripLineBrush(bool bSelected) {
            Random rndColor = new Random();
            return new SolidColorBrush(Color.FromArgb(255, (byte)rndColor.Next(0, 255), (byte)rndColor.Next(0, 255), (byte)rndColor.Next(0, 255)));
        }

        /// <summary>
        /// Selected trip lines are fully opaque; others are drawn at 0.6 opacity.
        /// </summary>
        public double GetTripLineOpacity(bool bSelected) {
            if (bSelected)
                return 1;
            else
                return .6;
        }

        #endregion
    }
}
