/*
 * Lists a device's trips in a grid view and draws the selected trip on a GMap control. The
 * constructor copies the trip list, and the Loaded handler builds the grid columns, binds the list
 * and sets up the map. Selecting or clicking a trip centres the map on its start point, fetches
 * the device's location reports for the trip's time window from the location report service, turns
 * them into markers, and draws start and end markers joined by a coloured route. The trip colour
 * counter and the map's marker collection are shared across selections, so each drawn trip adds to
 * the map with the next colour until the clear button empties it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Data;

using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;

using GMap.NET.CacheProviders;
using Pelvotra.M1.Core;
using System.Windows.Threading;

using NLog;

using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Configuration;

using System.Windows.Media.Effects;

using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Settings;
using Xceed.Wpf.DataGrid.Views;
using Xceed.Wpf.DataGrid.Export;
using Xceed.Wpf.DataGrid.Converters;
using Xceed.Wpf.DataGrid.Print;

namespace Pelvotra.M1.Win.Client
{
    public partial class DeviceTripReportDetails : Window
    {
        PointLatLng nInitialLocation;
        GMapMarker newLDMarker;
        GMap.NET.AccessMode _mapMode;
        PointLatLng _mapPosition;
        BackgroundWorker bwSaveZone;
        private Device _device;
        /// <summary>
        /// Trips shown in the list, bound as its ItemsSource in the Loaded handler; each item also
        /// carries the LocationReportCore used to fetch and draw the route.
        /// </summary>
        ObservableCollection<LocationReportTripDetails> _locationReportSpeedingDetails;        
        /// <summary>
        /// One-based position of the colour last used from c_TripColors; drawPoints wraps it to 0
        /// once it reaches the array length, then increments before indexing with counter - 1.
        /// </summary>
        int nTripColorCounter = 0;
        /// <summary>
        /// Incremented once per marker built in getInBetweenPoints and twice per drawPoints call,
        /// for the start and end markers; it is not reset.
        /// </summary>
        int zIndexCounter = 0;
        /// <summary>
        /// Zoom level applied by InitializeMap when the window loads.
        /// </summary>
        private double nInitialMapZoom = 6;
        Logger objMainLogging;
        
        /// <summary>
        /// Route colours used in turn by drawPoints: with five entries the counter runs 1..5, which
        /// gives Red, Yellow, Green, Pink and Blue, and the sixth trip drawn starts again at Red.
        /// </summary>
        private Color[] c_TripColors = new Color[] { Colors.Red, Colors.Yellow, Colors.Green, Colors.Pink, Colors.Blue };

        /// <summary>
        /// Copies the trips into a new ObservableCollection, so later changes to the caller's list
        /// do not reach the grid; a null list makes that constructor throw.
        /// </summary>
        public DeviceTripReportDetails(Device device, List<LocationReportTripDetails> locationReportTripDetails)
        {
            InitializeComponent();

            _device = device;
            _locationReportSpeedingDetails = new ObservableCollection<LocationReportTripDetails>(locationReportTripDetails);
            objMainLogging = TMClientSettings.Logger;
        }

        /// <summary>
        /// Read only by InitializeMap, which passes it to MainMap.Manager.Mode, so it has to be set
        /// before the window loads to take effect.
        /// </summary>
        public GMap.NET.AccessMode MapMode
        {
            get { return _mapMode; }
            set { _mapMode = value; }
        }

        public PointLatLng MapPosition
        {
            get 
            {
                return _mapPosition; 
            }
            set 
            { 
                _mapPosition = value; 
            }
        }

        #region BackgroundWorker

        private void h_bwGetData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }
        

        private void h_bwGetData_DoWork(object sender, DoWorkEventArgs e)
        {
            
        }

        #endregion

        #region Operation Methods

        private void BindListViewLD()
        {
        }

        private void FetchLDData()
        {
        }
        
        #endregion

        #region Window Handlers

        /// <summary>
        /// Needs Owner to be set before the window is shown, because the icon is copied from it and
        /// a null Owner would throw here.
        /// </summary>
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            this.Icon = this.Owner.Icon;

            // The map is set up before the grid is bound, so a selection made after load can
            // already move MainMap.
            InitializeMap();

            // Each column binds by property name to LocationReportTripDetails; a path that does
            // not match a property leaves that column's cells blank and does not throw.
            var view = new GridView();

            GridViewColumn colStartDateTime = new GridViewColumn();
            colStartDateTime.Header = "Start Date / Time";
            colStartDateTime.DisplayMemberBinding = new Binding("StartDateTime_ActualDT");
            view.Columns.Add(colStartDateTime);

            GridViewColumn colEndDateTime = new GridViewColumn();
            colEndDateTime.Header = "End Date / Time";
            colEndDateTime.DisplayMemberBinding = new Binding("EndDateTime_ActualDT");
            view.Columns.Add(colEndDateTime);

            GridViewColumn colTripTime = new GridViewColumn();
            colTripTime.Header = "Trip Time";
            colTripTime.DisplayMemberBinding = new Binding("TripTimeSpan");
            view.Columns.Add(colTripTime);

            GridViewColumn colTripDistance = new GridViewColumn();

            colTripDistance.Header = "Trip Distance (km)";
            colTripDistance.DisplayMemberBinding = new Binding("TripDistance");
            view.Columns.Add(colTripDistance);
            

            GridViewColumn colAvgSpeed = new GridViewColumn();
            colAvgSpeed.Header = "Avg Speed (kph)";
            colAvgSpeed.DisplayMemberBinding = new Binding("AverageSpeed");
            view.Columns.Add(colAvgSpeed);

            GridViewColumn colStartLoc = new GridViewColumn();
            colStartLoc.Header = "Start Location";
                    
            colStartLoc.DisplayMemberBinding = new Binding("StartLocation");
            view.Columns.Add(colStartLoc);

            GridViewColumn colEndLoc = new GridViewColumn();
            colEndLoc.Header = "End Location";
            colEndLoc.DisplayMemberBinding = new Binding("EndLocation");
            view.Columns.Add(colEndLoc);

            GridViewColumn colStartLat = new GridViewColumn();
            colStartLat.Header = "Start Latitude";
            colStartLat.DisplayMemberBinding = new Binding("StartLatitude");
            view.Columns.Add(colStartLat);

            GridViewColumn colStartLong = new GridViewColumn();
            colStartLong.Header = "Start Longitude";
            colStartLong.DisplayMemberBinding = new Binding("StartLongitude");
            view.Columns.Add(colStartLong);

            GridViewColumn colEndLat = new GridViewColumn();
            colEndLat.Header = "End Latitude";
            colEndLat.DisplayMemberBinding = new Binding("EndLatitude");
            view.Columns.Add(colEndLat);

            GridViewColumn colEndLong = new GridViewColumn();
            colEndLong.Header = "End Longitude";
            colEndLong.DisplayMemberBinding = new Binding("EndLongitude");
            view.Columns.Add(colEndLong);

            // The view is assigned before ItemsSource so that the rows are generated with these
            // columns.
            lvLocRep.View = view;
            lvLocRep.ItemsSource = _locationReportSpeedingDetails;
            // Hides the loading indicator once the grid is bound, since nothing else runs in the
            // background here.
            pbcLoading.Visibility = Visibility.Hidden;
        }
        #endregion

        #region Map Methods

        /// <summary>
        /// Centres on coordinates taken from the PC's country settings, uses the shared base map
        /// provider, and applies MapMode to the cache manager.
        /// </summary>
        private void InitializeMap()
        {
            PointLatLng nCoordinates = Utilities.GetCoordinatesCurrentCountryPCSettings();

            MainMap.Position =  nCoordinates;

            MainMap.IgnoreMarkerOnMouseWheel = false;
            // Left-button drag pans the map.
            MainMap.DragButton = MouseButton.Left;

            MainMap.MapProvider = StaticFields.MapBaseProvider;
            MainMap.OnMapZoomChanged += new MapZoomChanged(h_MainMap_OnMapZoomChanged);

            MainMap.Zoom = nInitialMapZoom;

            MainMap.Manager.Mode = _mapMode;
            MainMap.FlowDirection = FlowDirection.LeftToRight;

            MainMap.MouseMove +=new MouseEventHandler(h_MainMap_MouseMove);

            MainMap.MouseDown +=new MouseButtonEventHandler(h_MainMap_MouseDown);
        }

        void h_MainMap_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void DisplayMarkerOnMap(LocationReport locrep)
        {
        }

        private void h_MainMap_OnMapZoomChanged()
        {
        }
        #endregion

        #region List Handlers

        /// <summary>
        /// Centres the map on the trip's start, then draws the route from the reports fetched for
        /// its start and end times; the service call runs on the UI thread, and any exception it
        /// raises is passed on to the caller.
        /// </summary>
        private void h_lvLocRep_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvLocRep.SelectedItem != null)
            {
                LocationReportTripDetails report = (LocationReportTripDetails)lvLocRep.SelectedItem;

                // navigate to start location first
                string startLoc = report.StartLocation;

                MainMap.Position = new PointLatLng(Convert.ToDouble(((LocationReportTripDetails)lvLocRep.SelectedItem).StartLatitude), Convert.ToDouble(((LocationReportTripDetails)lvLocRep.SelectedItem).StartLongitude));

                // get inBetween trip points to expand on route
                GMapMarker[] gmapMarkerInBetween = getInBetweenPoints(report.LocationReportCore.Device_ID, report.StartDateTime_ActualDT, report.EndDateTime_ActualDT);
                if (gmapMarkerInBetween != null)
                {
                    // draw style
                    drawPoints(gmapMarkerInBetween, report);
                }
            }
        }

        /// <summary>
        /// Passes null event args, which the selection handler never reads, so that clicking an
        /// already selected trip draws it again; each redraw adds another set of markers and moves
        /// to the next colour.
        /// </summary>
        private void h_lvLocRep_MouseClick(object sender, MouseButtonEventArgs e)
        {
            // On Mouse Click even if item is already selected show reportdetails
            h_lvLocRep_SelectionChanged(sender, null);
        }

        /// <summary>
        /// Builds a one-off WCF client for the core host address using a basic HTTP binding with
        /// MTOM, and returns one marker for each usable report in time order.
        /// </summary>
        private GMapMarker[] getInBetweenPoints(int deviceid, DateTime startDateTime, DateTime endDateTime)
        {
            var addr = new System.ServiceModel.EndpointAddress(StaticFields.ServiceCoreHostAddress);
            var binding = new System.ServiceModel.BasicHttpBinding();
            binding.MessageEncoding = System.ServiceModel.WSMessageEncoding.Mtom;
            binding.UseDefaultWebProxy = true;
            binding.TextEncoding = System.Text.Encoding.UTF8;
            // Raising the buffer and message limits to Int32.MaxValue keeps a long trip's report
            // set from being rejected by WCF's default 65536-byte limit.
            binding.MaxBufferSize = Int32.MaxValue;
            binding.MaxReceivedMessageSize = Int32.MaxValue;

            var wsdl = new LocationReportServiceClient(binding, addr);

            LocationReport[] locationReports = null;
            
            // On success the client is closed. On any failure it is aborted, because closing a
            // faulted channel would throw again, and then the original exception is rethrown.
            try
            {
                locationReports = wsdl.GetLocationReportDeviceNoPaging(deviceid, startDateTime, endDateTime, true);
                wsdl.Close();
            }
            catch
            {
                wsdl.Abort();
                throw;
            }
            // order by datetime
            var sortedLocationReports = locationReports.OrderBy(lr => lr.DateTime_Actual).ThenBy(lr => lr.RefId).ToList();
            
            ArrayList alMarkers = new ArrayList();
            foreach (LocationReport locmarker in sortedLocationReports)
            {
                // Zone warnings and reports with no MainReports are skipped; only the first main
                // report supplies the position and the display data.
                if (locmarker.Type != (int)LocationReportType.ZoneWarning && locmarker.MainReports.Count > 0)
                {
                    MainReport std = locmarker.MainReports.FirstOrDefault();

                    PointLatLng nDeviceLocation = new PointLatLng();
                    // Latitude and longitude strings are parsed with the English culture so that
                    // '.' is the decimal separator whatever the user's locale; the thread culture
                    // is then set back to the original.
                    Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;
                    nDeviceLocation.Lat = double.Parse(std.Latitude, StaticFields.EnglishCultureInfo);
                    nDeviceLocation.Lng = double.Parse(std.Longitude, StaticFields.EnglishCultureInfo);
                    Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;

                    GMapMarker deviceMarker = new GMapMarker(nDeviceLocation);
                    // In-between markers sit at ZIndex 0, below the start (1) and end (2) markers
                    // added by drawPoints.
                    deviceMarker.ZIndex = 0;

                    String nDegrees = String.Empty;
                    BitmapImage bi;
                    // For this report type the icon comes from the transformed type of the first
                    // main report; for every other type it comes from the report type itself.
                    if (locmarker.Type == (int)LocationReportType.IndegoITS)
                    {
                        // Get current reportDT in raw data format
                        int reportDT = Utilities.TransformType(locmarker.MainReports[0]);
                        bi = Utilities.GetImageReport(reportDT);
                    }
                    else
                    {
                        bi = Utilities.GetImageReport(locmarker.Type);
                    }

                    MainReportDisplay reportDisplay = new MainReportDisplay();
                    reportDisplay.LocationReportCore = locmarker;
                    reportDisplay.MainReportCore = std;
                    // Values 0 and 1 both select the kph resource and 2 selects mph; any other
                    // value leaves MeasurementSpeedDisplay at its default.
                    switch ((int)StaticFields.MeasurementType)
                    {
                        case 0:
                            reportDisplay.MeasurementSpeedDisplay = this.FindResource("kph").ToString();
                            break;
                        case 1:
                            reportDisplay.MeasurementSpeedDisplay = this.FindResource("kph").ToString();
                            break;
                        case 2:
                            reportDisplay.MeasurementSpeedDisplay = this.FindResource("mph").ToString();
                            break;
                    }
                    // The display object's text becomes the marker's info content.
                    string strReportData = reportDisplay.ToString();

                    deviceMarker.Shape = new CustomMarker(this, bi, deviceMarker, string.Empty, strReportData, true, false);
                    ((CustomMarker)deviceMarker.Shape).DeviceIdOwner = locmarker.Device_ID;
                    ((CustomMarker)deviceMarker.Shape).IsDeviceSelected = true;

                    this.zIndexCounter++;
                    alMarkers.Add(deviceMarker);
                }
            }
            // Converts the untyped ArrayList into the typed array that drawPoints expects.
            GMapMarker[] gmapMarkerO = (GMapMarker[])alMarkers.ToArray(typeof(GMapMarker));
            return gmapMarkerO;
        }

        /// <summary>
        /// Uses the first TripReport of the selected row for the start and end coordinates; if
        /// there is none, nothing is drawn and the colour counter does not advance.
        /// </summary>
        private void drawPoints(GMapMarker[] gmapMarkerInBetween, LocationReportTripDetails report)
        {
            TripReport trip = report.LocationReportCore.TripReports.FirstOrDefault();
            if (trip == null) { return; } 
        
            // Wrap before increment: with the counter at 5 it resets to 0 and becomes 1, so index
            // 0 (Red) is used again.
            if (nTripColorCounter >= c_TripColors.Length)
            {
                nTripColorCounter = 0;
            }
            nTripColorCounter++;

            // Empty title passed to the MapRoute objects built below.
            String strRouteTitle = string.Empty;

            // wrap within a route if inbetween points are plotted, but add singular marker for start and end points
            GMapMarker route = new GMapMarker();

            PointLatLng mStart = new PointLatLng();
            PointLatLng mEnd = new PointLatLng();

            // Same English-culture parse as in getInBetweenPoints, applied to the trip's start and
            // end strings.
            Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;
            mStart.Lat = double.Parse(trip.Start_Latitude, StaticFields.EnglishCultureInfo);
            mStart.Lng = double.Parse(trip.Start_Longitude, StaticFields.EnglishCultureInfo);


            mEnd.Lat = double.Parse(trip.End_Latitude, StaticFields.EnglishCultureInfo);
            mEnd.Lng = double.Parse(trip.End_Longitude, StaticFields.EnglishCultureInfo);
            Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;

            GMapMarker startPoint = new GMapMarker(mStart);
            // Start gets ZIndex 1 and end gets ZIndex 2, which puts both above the route and
            // in-between markers at 0 and lets the final zoom call pick out end markers.
            startPoint.ZIndex = 1;
            
            BitmapImage bistart = new BitmapImage(new Uri("pack://siteoforigin:,,," + "/images/report_icons/start.png"));
            CustomMarker startMarker = new CustomMarker(this, bistart, startPoint, "", report.StartLocation, "Start", true, false, true);
            startPoint.Shape = startMarker;
                        
            startMarker.DeviceIdOwner = report.LocationReportCore.Device_ID;
            startMarker.IsDeviceSelected = true;
            
            this.zIndexCounter++;

            GMapMarker endPoint = new GMapMarker(mEnd);
            endPoint.ZIndex = 2;
            
            BitmapImage biend = new BitmapImage(new Uri("pack://siteoforigin:,,," + "/images/report_icons/end.png"));
            CustomMarker endMarker = new CustomMarker(this, biend, endPoint, "", report.EndLocation, "End", false, true, true);
            endPoint.Shape = endMarker;
            
            endMarker.DeviceIdOwner = report.LocationReportCore.Device_ID;
            endMarker.IsDeviceSelected = true;

            this.zIndexCounter++;

            // Draw trip route color
            if (gmapMarkerInBetween.Length>0)
            {
                //pointlist must be sorted in a sequence to get perfect lines
                List<PointLatLng> pointlist1 = new List<PointLatLng>();
                pointlist1.Add(mStart);
                route.Route.Add(startPoint.Position);                

                int nCheckCounter = gmapMarkerInBetween.Count();
                int ncheckedCounter = 0;

                // add rest of marker
                foreach (GMapMarker marker in gmapMarkerInBetween)
                {
                    // Display markers
                    ((CustomMarker)marker.Shape).BlinkSelected = false;
                    
                    // This counter and nCheckCounter are not read after being set.
                    ncheckedCounter++;
                    
                    //check if start or end is the same as this marker
                    if ((marker.Position.Lat == 0 && marker.Position.Lng == 0) ||
                        (marker.Position.Lat == startPoint.Position.Lat && marker.Position.Lng == startPoint.Position.Lng) ||
                        (marker.Position.Lat == endPoint.Position.Lat && marker.Position.Lng == endPoint.Position.Lng))
                    { continue; }
                    else
                    {
                        // Kept markers are shrunk to 16x16 with their info hidden, so only the
                        // start and end markers show labels.
                        pointlist1.Add(marker.Position);
                        //we have to hide info on all the other markers
                        ((CustomMarker)marker.Shape).HideInfo();
                        ((CustomMarker)marker.Shape).SetSize(16, 16);

                        MainMap.Markers.Add(marker);
                        route.Route.Add(marker.Position);
                        
                    }
                    
                }

                route.Route.Add(endPoint.Position);
                pointlist1.Add(mEnd);
                MapRoute router1 = new MapRoute(pointlist1, strRouteTitle);
                // The route marker is anchored at its first point, and the shape is regenerated
                // only after all points are in place; the casts below depend on that shape being a
                // Path.
                route.Position = route.Route.First();
                route.RegenerateRouteShape(MainMap);
                
                ((Path)route.Shape).Fill = new SolidColorBrush(Colors.Black);
                //Trip colours will alternate between 4 diferent colours
                
                
                ((Path)route.Shape).Stroke = new SolidColorBrush(c_TripColors[nTripColorCounter - 1]);
                ((Path)route.Shape).Opacity = 1.0;
                ((Path)route.Shape).StrokeLineJoin = System.Windows.Media.PenLineJoin.Round;
                // The route is kept at ZIndex 0 so that it draws beneath the start and end icons.
                route.ZIndex = 0;

                MainMap.Markers.Add(startPoint);
                MainMap.Markers.Add(route);
                MainMap.Markers.Add(endPoint);

                // Moves the map to the trip start before the zoom adjustment below.
                MainMap.Position = route.Position;

            }
                
            else
            {
                // Without in-between markers the route is a straight line from start to end,
                // styled with the current trip colour only.
                List<PointLatLng> pointlist1 = new List<PointLatLng>();
                pointlist1.Add(mStart);
                pointlist1.Add(mEnd);
                route.Route.Add(mStart);
                route.Route.Add(mEnd);
                MapRoute router1 = new MapRoute(pointlist1, strRouteTitle);
                route.Position = route.Route.First();
                route.RegenerateRouteShape(MainMap);
                
                ((Path)route.Shape).Stroke = new SolidColorBrush(c_TripColors[nTripColorCounter-1]);
                ((Path)route.Shape).StrokeLineJoin = System.Windows.Media.PenLineJoin.Round;

                MainMap.Markers.Add(startPoint);
                MainMap.Markers.Add(route);
                MainMap.Markers.Add(endPoint);

                MainMap.Position = route.Position;
            }

            // Raises the zoom to at least 13 without lowering a higher one, then fits markers
            // using ZIndex 2, the value given to end-point markers here.
            if (MainMap.Zoom < 13)
            {
                MainMap.Zoom = 13;
            }
            MainMap.ZoomAndCenterMarkers(2);
        }
        #endregion

        #region Map Canvas Handlers

        // Map canvas event handlers

        void h_MainMap_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void h_btnCancelSaveZoneLandmark_Click(object sender, RoutedEventArgs e)
        {

        }

        private void h_btnEditLD_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void h_btnSaveZoneLandmark_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void h_bwSaveZone_DoWork(object sender, DoWorkEventArgs e)
        {

        }

        private void h_bwSaveZone_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
        }

        #endregion
        
        #region Toolbar Events

        // Zoom Controls
        private void czuZoomUp_Click(object sender, RoutedEventArgs e)
        {
            // Steps up one whole level from the truncated zoom: 6.4 becomes (int)7.4 = 7.
            if (sender == czuZoomUp)
            {
                MainMap.Zoom = (int)(MainMap.Zoom + 1);
            }
        }
        private void czuZoomDown_Click(object sender, RoutedEventArgs e)
        {
            if (sender == czuZoomDown)
            {
                // Steps down to the next lower whole level: 6.4 gives (int)7.39 - 1 = 6, 6.0 gives
                // (int)6.99 - 1 = 5, and 6.01 gives (int)7.0 - 1 = 6.
                MainMap.Zoom = (int)(MainMap.Zoom + 0.99) - 1;
            }
        }
        #endregion

        #region Toolbar Handlers

        private void h_txtCoordinates_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled blocks any typed text that Utilities.IsCoordinateCharacter
            // rejects.
            e.Handled = !Utilities.IsCoordinateCharacter(e.Text);
        }

        #endregion

        #region GridSplitter Functions

        private void GridSplitter_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, which is why MouseLeave sets
            // it back to the arrow.
            if (((GridSplitter)sender).ResizeDirection == GridResizeDirection.Rows)
                Mouse.OverrideCursor = Cursors.SizeNS;
            else
                Mouse.OverrideCursor = Cursors.SizeWE;
        }

        private void GridSplitter_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Removes every marker and route drawn so far; the colour counter is not reset, so the
        /// next trip continues the colour sequence.
        /// </summary>
        private void btnClearMarkers_Click(object sender, RoutedEventArgs e)
        {
            //this will refresh the map to clear the markers
            MainMap.Markers.Clear();
        }

        #endregion
    }
}
