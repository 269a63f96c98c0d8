/*
 * Shows the speeding episodes of one device in a list and draws the selected episode on a GMap.NET
 * map. The constructor copies the supplied episodes into an observable collection. When the window
 * loads, the map is configured and the list's columns are built in code, then bound to that
 * collection. Selecting or clicking a row centres the map on the episode's start, builds markers
 * for its intermediate reports, and adds start, end and route markers, taking route colours in
 * turn from a five-colour palette. Markers pile up across selections until the clear button
 * empties the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Data;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Core;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using NLog;
using System.Windows.Controls.Primitives;


namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for DeviceSpeedingDetails.xaml
    /// </summary>
    public partial class DeviceSpeedingDetails : Window
    {
        private PointLatLng nInitialLocation;
        /// <summary>
        /// Copied into MainMap.Manager.Mode only inside InitializeMap, so MapMode must be set
        /// before the window loads for it to take effect.
        /// </summary>
        private AccessMode _mapMode;
        private GMapMarker newLDMarker;
        private BackgroundWorker bwSaveZone;
        /// <summary>
        /// Zoom level applied once when the map is initialised. drawPoints later raises it to at
        /// least 13.
        /// </summary>
        private double nInitialMapZoom = 6;
        private PointLatLng _mapPosition;
        /// <summary>
        /// Holds one more than the palette index of the last route colour used, so it stays in 1..5
        /// after each drawPoints call. Example: after the fifth route it is 5; the next call resets
        /// it to 0 and then increments it to 1, so Red is used again.
        /// </summary>
        private int nTripColorCounter = 0;
        /// <summary>
        /// Route stroke colours, used in order, one per drawn episode, and wrapping back to the
        /// first.
        /// </summary>
        private Color[] c_TripColors = { Colors.Red, Colors.Yellow, Colors.Green, Colors.Pink, Colors.Blue };
        private int zIndexCounter = 0;

        private Device _device;
        /// <summary>
        /// Serves as the list view's ItemsSource once the window has loaded.
        /// </summary>
        private ObservableCollection<LocationReportSpeedingDetails> _locationReportSpeedingDetails;

        private NLog.Logger objMainLogging;

        /// <summary>
        /// Only stores data here. Columns, binding and map set-up wait for Window_Loaded_1, when
        /// the XAML controls and Owner are available. The ObservableCollection constructor copies
        /// the list's items, so adding to or removing from the caller's list later does not change
        /// the rows shown.
        /// </summary>
        public DeviceSpeedingDetails(Device device, List<LocationReportSpeedingDetails> locationReportSpeedingDetails)
        {
            InitializeComponent();

            _device = device;
            _locationReportSpeedingDetails = new ObservableCollection<LocationReportSpeedingDetails>(locationReportSpeedingDetails);

            objMainLogging = TMClientSettings.Logger;
        }

        
        public AccessMode MapMode
        {

            get { return _mapMode; }
            set { _mapMode = value; }
        }

        public PointLatLng MapPosition
        {

            get { return _mapPosition; }
            set { _mapPosition = value; }
        }
        #region BackgroundWorkers

        private void h_bwGetData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }


        private void h_bwGetData_DoWork(object sender, DoWorkEventArgs e)
        {
        }
        #endregion

        #region MISC

        private void BindListViewLD()
        {

        }

        private void FetchLDData()
        {

        }



        #endregion MISC

        #region EVENTS

        /// <summary>
        /// Builds the list columns in code rather than in XAML so some can be left out depending on
        /// StaticFields.SpeedMovementMode. Reads Owner.Icon first, so the window must be shown with
        /// an Owner set.
        /// </summary>
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            this.Icon = this.Owner.Icon;
            InitializeMap();


            GridView gridView = new GridView();

            GridViewColumn gvColumnStartDateTime = new GridViewColumn();
            gvColumnStartDateTime.Header = "Start Date / Time";
            gvColumnStartDateTime.DisplayMemberBinding = new Binding("StartDateTime_Actual");
            gridView.Columns.Add(gvColumnStartDateTime);

            GridViewColumn gvColumnDateTime = new GridViewColumn();
            gvColumnDateTime.Header = "End Date / Time";
            gvColumnDateTime.DisplayMemberBinding = new Binding("DateTime_Actual");
            gridView.Columns.Add(gvColumnDateTime);

            GridViewColumn gvColumnDuration = new GridViewColumn();
            gvColumnDuration.Header = "Duration";
            gvColumnDuration.DisplayMemberBinding = new Binding("Duration");
            gridView.Columns.Add(gvColumnDuration);

            // Distance and Fuel Consumption are both left out in the SpeedEngineSpeed mode. Both
            // checks test the same condition, so the other columns keep their relative order in
            // either mode.
            if (StaticFields.SpeedMovementMode != MovementFilteringMode.SpeedEngineSpeed)
            {
                GridViewColumn gvColumnDistance = new GridViewColumn();
                gvColumnDistance.Header = "Distance";
                gvColumnDistance.DisplayMemberBinding = new Binding("Distance");
                gridView.Columns.Add(gvColumnDistance);
            }

            GridViewColumn gvColumnSpeedKPH = new GridViewColumn();
            gvColumnSpeedKPH.Header = "Speed (KPH)";
            gvColumnSpeedKPH.DisplayMemberBinding = new Binding("SpeedKPH");
            gridView.Columns.Add(gvColumnSpeedKPH);

            if (StaticFields.SpeedMovementMode != MovementFilteringMode.SpeedEngineSpeed)
            {
                GridViewColumn gvColumnFuelConsumption = new GridViewColumn();
                gvColumnFuelConsumption.Header = "Fuel Consumption";
                gvColumnFuelConsumption.DisplayMemberBinding = new Binding("FuelConsumptionWithUnit");
                gridView.Columns.Add(gvColumnFuelConsumption);
            }

            GridViewColumn gvColumnStartLocation = new GridViewColumn();
            gvColumnStartLocation.Header = "Start Location";
            gvColumnStartLocation.DisplayMemberBinding = new Binding("StartLocation");
            gridView.Columns.Add(gvColumnStartLocation);

            GridViewColumn gvColumnEndLocation = new GridViewColumn();
            // The end-of-episode columns bind to the plain Location, Latitude and Longitude
            // properties, while the start columns use the Start-prefixed ones.
            gvColumnEndLocation.Header = "End Location";
            gvColumnEndLocation.DisplayMemberBinding = new Binding("Location");
            gridView.Columns.Add(gvColumnEndLocation);

            GridViewColumn gvColumnStartLatitude = new GridViewColumn();
            gvColumnStartLatitude.Header = "Start Latitude";
            gvColumnStartLatitude.DisplayMemberBinding = new Binding("StartLatitude");
            gridView.Columns.Add(gvColumnStartLatitude);

            GridViewColumn gvColumnStartLongitude = new GridViewColumn();
            gvColumnStartLongitude.Header = "Start Longitude";
            gvColumnStartLongitude.DisplayMemberBinding = new Binding("StartLongitude");
            gridView.Columns.Add(gvColumnStartLongitude);

            GridViewColumn gvColumnEndLatitude = new GridViewColumn();
            gvColumnEndLatitude.Header = "End Latitude";
            gvColumnEndLatitude.DisplayMemberBinding = new Binding("Latitude");
            gridView.Columns.Add(gvColumnEndLatitude);

            GridViewColumn gvColumnEndLongitude = new GridViewColumn();
            gvColumnEndLongitude.Header = "End Longitude";
            gvColumnEndLongitude.DisplayMemberBinding = new Binding("Longitude");
            gridView.Columns.Add(gvColumnEndLongitude);

            // The view is assigned before the source so the rows are created with the built
            // columns.
            lvLocRep.View = gridView;
            lvLocRep.ItemsSource = _locationReportSpeedingDetails;

            // The loading indicator is hidden as soon as the rows are bound, because no background
            // fetch runs in this window.
            pbcLoading.Visibility = Visibility.Hidden;


        }

        /// <summary>
        /// Centres the map on coordinates taken from the PC's current-country settings, then
        /// applies the provider, zoom, access mode and mouse handlers. Left-button dragging pans
        /// the map.
        /// </summary>
        private void InitializeMap()
        {
            PointLatLng nInitialLocation = Utilities.GetCoordinatesCurrentCountryPCSettings();


            MainMap.Position = nInitialLocation;
            MainMap.IgnoreMarkerOnMouseWheel = true;
            MainMap.DragButton = MouseButton.Left;
            MainMap.MapProvider = StaticFields.MapBaseProvider;
            MainMap.OnMapZoomChanged += h_MainMap_OnMapZoomChanged;

            MainMap.Zoom = nInitialMapZoom;
            this.MainMap.Manager.Mode = this._mapMode;

            MainMap.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            MainMap.MouseMove += new MouseEventHandler(h_MainMap_MouseMove);
            MainMap.MouseDown += new MouseButtonEventHandler(h_MainMap_MouseDown);

        }

        private void h_MainMap_MouseDown(object sender, MouseButtonEventArgs e)
        {


        }


        private void DisplayMarkerOnMap(LocationReport locrep)
        {

        }
        private void h_MainMap_OnMapZoomChanged()
        {

        }

        #endregion



        /// <summary>
        /// Also called from the row mouse-click handler with null event args, which is harmless
        /// because the args are not read. The map is first centred on the episode start. Then the
        /// intermediate markers and the start, end and route markers are added without removing
        /// earlier ones.
        /// </summary>
        private void h_lvLocRep_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (lvLocRep.SelectedItem != null)
            {
                LocationReportSpeedingDetails lrsd = (LocationReportSpeedingDetails)lvLocRep.SelectedItem;
                MainMap.Position = new PointLatLng(System.Convert.ToDouble(((LocationReportSpeedingDetails)lvLocRep.SelectedItem).StartLatitude), System.Convert.ToDouble(((LocationReportSpeedingDetails)lvLocRep.SelectedItem).StartLongitude));
                // getInBetweenPoints returns an empty array, not null, when there are no usable
                // intermediate reports. In that case drawPoints still runs and draws a straight
                // start-to-end line.
                GMapMarker[] allGMaps = getInBetweenPoints(lrsd);
                if (allGMaps != null)
                {
                    drawPoints(allGMaps, lrsd.StartReportCore, lrsd);

                }
            }
        }





        /// <summary>
        /// Lets a click on the already-selected row redraw its episode, since SelectionChanged does
        /// not fire again for the same item. Each redraw adds another set of markers.
        /// </summary>
        private void h_lvLocRep_MouseClick(object sender, MouseButtonEventArgs e)
        {
            h_lvLocRep_SelectionChanged(sender, null);
        }

        /// <summary>
        /// Turns an episode's intermediate reports into markers in report order, skipping
        /// IgnitionOn reports and any report with no main reports. The markers are only created
        /// here. drawPoints decides which ones reach the map.
        /// </summary>
        private GMapMarker[] getInBetweenPoints(LocationReportSpeedingDetails lrsd)
        {
            if (lrsd.IntermediateReports == null || lrsd.IntermediateReports.Count == 0)
            {
                return new GMapMarker[0];
            }

            ArrayList allGMaps = new ArrayList();

            foreach (LocationReport locrep in lrsd.IntermediateReports)
            {
                if (locrep.Type != MainReportType.IgnitionOn && locrep.MainReports.Count > 0)
                {

                    MainReport mainRep = (MainReport)locrep.MainReports.First();
                    PointLatLng endLocation = new PointLatLng();
                    // Coordinates are stored as strings and parsed with the English culture. The
                    // thread culture is switched for the parse and then set back to the original
                    // culture.
                    Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;
                    endLocation.Lat = double.Parse(mainRep.Latitude, StaticFields.EnglishCultureInfo);
                    endLocation.Lng = double.Parse(mainRep.Longitude, StaticFields.EnglishCultureInfo);
                    Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;

                    GMapMarker currMarker = new GMapMarker(endLocation);
                    currMarker.ZIndex = 0;

                    String sImage = String.Empty;
                    BitmapImage img;

                    // Speeding points take their icon from the transformed type of their first
                    // main report. Every other report type maps straight to an icon.
                    if (locrep.Type == MainReportType.SpeedingPoint)
                    {

                        int msgType = Utilities.TransformType(locrep.MainReports[0]);
                        img = Utilities.GetImageReport(msgType);
                    }
                    else
                    {
                        img = Utilities.GetImageReport(locrep.Type);
                    }

                    MainReportDisplay mainRepDisplay = new MainReportDisplay();
                    mainRepDisplay.LocationReportCore = locrep;
                    mainRepDisplay.MainReportCore = mainRep;

                    // Sets the speed unit shown in the marker's info text. A MeasurementType value
                    // other than these three leaves it unset.
                    switch (StaticFields.MeasurementType)
                    {
                        case (int)MeasurementType.Metric: mainRepDisplay.MeasurementSpeedDisplay = this.FindResource("kph").ToString();
                            break;
                        case (int)MeasurementType.MetricDecimal: mainRepDisplay.MeasurementSpeedDisplay = this.FindResource("kph").ToString();
                            break;
                        case (int)MeasurementType.Imperial: mainRepDisplay.MeasurementSpeedDisplay = this.FindResource("mph").ToString();
                            break;
                    }

                    String sInfo = mainRepDisplay.ToString();

                    // Each marker's shape is a CustomMarker with an empty title and the report
                    // summary as info. It is tied to the reporting device and flagged as belonging
                    // to the selected device.
                    currMarker.Shape = new CustomMarker(this, img, currMarker, String.Empty, sInfo, true, false);
                    ((CustomMarker)currMarker.Shape).DeviceIdOwner = locrep.Device_ID;
                    ((CustomMarker)currMarker.Shape).IsDeviceSelected = true;
                    zIndexCounter++;

                    allGMaps.Add(currMarker);

                }

            }

            return (GMapMarker[])allGMaps.ToArray(typeof(GMapMarker));
        }

        /// <summary>
        /// Draws one episode. Start and end positions come from the first main report of each
        /// side's LocationReportCore. The ZIndex values are 0 for the route and intermediate
        /// points, 1 for the start and 2 for the end, so the end icon sits above the start icon
        /// where they overlap.
        /// </summary>
        private void drawPoints(GMapMarker[] gmapMarkerInBetween, LocationReportSpeedingDetails start, LocationReportSpeedingDetails end)
        {

            // Wraps the palette counter before incrementing it, so nTripColorCounter - 1 is always
            // a valid index into c_TripColors.
            if (nTripColorCounter >= c_TripColors.Length)
            {
                nTripColorCounter = 0;
            }
            nTripColorCounter++;

            String sDescription = String.Empty;



            GMapMarker routeMarker = new GMapMarker();
            PointLatLng startLocation = new PointLatLng();
            Thread.CurrentThread.CurrentCulture = StaticFields.EnglishCultureInfo;
            startLocation.Lat = double.Parse(start.LocationReportCore.MainReports.FirstOrDefault().Latitude, StaticFields.EnglishCultureInfo);
            startLocation.Lng = double.Parse(start.LocationReportCore.MainReports.FirstOrDefault().Longitude, StaticFields.EnglishCultureInfo);

            PointLatLng endLocation = new PointLatLng();
            endLocation.Lat = double.Parse(end.LocationReportCore.MainReports.FirstOrDefault().Latitude, StaticFields.EnglishCultureInfo);
            endLocation.Lng = double.Parse(end.LocationReportCore.MainReports.FirstOrDefault().Longitude, StaticFields.EnglishCultureInfo);
            Thread.CurrentThread.CurrentCulture = StaticFields.OrigCultureInfo;

            GMapMarker firstMarker = new GMapMarker(startLocation);
            firstMarker.ZIndex = 1;
            BitmapImage defaultPointImg = new BitmapImage(new Uri("pack://siteoforigin:,,," + "/images/report_icons/start.png"));


            firstMarker.Shape = new CustomMarker(this, defaultPointImg, firstMarker, "", start.Location, "Start", true, false, true);
            ((CustomMarker)firstMarker.Shape).DeviceIdOwner = start.LocationReportCore.Device_ID;
            ((CustomMarker)firstMarker.Shape).IsDeviceSelected = true;
            zIndexCounter++;

            GMapMarker currMarker = new GMapMarker(endLocation);
            currMarker.ZIndex = 2;
            BitmapImage lastImg = new BitmapImage(new Uri("pack://siteoforigin:,,," + "/images/report_icons/end.png"));
            // The end marker is also tagged with the start report's device ID, so both ends belong
            // to the same device.
            currMarker.Shape = new CustomMarker(this, lastImg, currMarker, "", end.Location, "End", false, true, true);
            ((CustomMarker)currMarker.Shape).DeviceIdOwner = start.LocationReportCore.Device_ID;
            ((CustomMarker)currMarker.Shape).IsDeviceSelected = true;
            zIndexCounter++;




            // Route vertices are the start, then the kept intermediate points in report order,
            // then the end.
            if (gmapMarkerInBetween.Length > 0)
            {
                List<PointLatLng> points = new List<PointLatLng>();
                points.Add(startLocation);

                routeMarker.Route.Add(firstMarker.Position);
                int c = gmapMarkerInBetween.Count();
                int intCounter = 0;
                foreach (GMapMarker currentMarker in gmapMarkerInBetween)
                {
                    ((CustomMarker)currentMarker.Shape).BlinkSelected = false;
                    intCounter++;


                    // A (0,0) position is dropped from both the route and the map.
                    if (currentMarker.Position.Lat == 0 && currentMarker.Position.Lng == 0)
                    {
                        continue;
                    }

                    // Points that coincide exactly with the start or end are skipped so they do
                    // not double a vertex or stack a marker on the start and end icons.
                    if (currentMarker.Position.Lat == firstMarker.Position.Lat && currentMarker.Position.Lng == firstMarker.Position.Lng)
                    {
                        continue;
                    }

                    if (currentMarker.Position.Lat == currMarker.Position.Lat && currentMarker.Position.Lng == currMarker.Position.Lng)
                    {
                        continue;
                    }

                    // Kept intermediate markers are shrunk to 16x16 with their info hidden so they
                    // do not crowd the route. They are added to the map before the start, route
                    // and end markers.
                    points.Add(currentMarker.Position);
                    ((CustomMarker)currentMarker.Shape).HideInfo();
                    ((CustomMarker)currentMarker.Shape).SetSize(16, 16);
                    MainMap.Markers.Add(currentMarker);
                    routeMarker.Route.Add(currentMarker.Position);

                }

                routeMarker.Route.Add(currMarker.Position);
                points.Add(endLocation);




                MapRoute route = new MapRoute(points, sDescription);

                // RegenerateRouteShape builds the line from routeMarker.Route, not from the
                // MapRoute above. The casts below rely on that shape being a Path.
                routeMarker.Position = routeMarker.Route.First();
                routeMarker.RegenerateRouteShape(MainMap);
                ((Path)routeMarker.Shape).Fill = new SolidColorBrush(Colors.Black);
                ((Path)routeMarker.Shape).Stroke = new SolidColorBrush(c_TripColors[nTripColorCounter - 1]);
                ((Path)routeMarker.Shape).Opacity = 1.0;
                ((Path)routeMarker.Shape).StrokeLineJoin = PenLineJoin.Round;
                routeMarker.ZIndex = 0;

                MainMap.Markers.Add(firstMarker);
                MainMap.Markers.Add(routeMarker);
                MainMap.Markers.Add(currMarker);

                MainMap.Position = routeMarker.Position;


            }
            else
            {
                // With no intermediate points, the route is a single straight segment from start
                // to end, styled only with the palette stroke.
                List<PointLatLng> points = new List<PointLatLng>();
                points.Add(startLocation);
                points.Add(endLocation);


                routeMarker.Route.Add(startLocation);
                routeMarker.Route.Add(endLocation);

                MapRoute route = new MapRoute(points, sDescription);

                routeMarker.Position = routeMarker.Route.First();
                routeMarker.RegenerateRouteShape(MainMap);
                ((Path)routeMarker.Shape).Stroke = new SolidColorBrush(c_TripColors[nTripColorCounter - 1]);
                ((Path)routeMarker.Shape).StrokeLineJoin = PenLineJoin.Round;

                MainMap.Markers.Add(firstMarker);
                MainMap.Markers.Add(routeMarker);
                MainMap.Markers.Add(currMarker);

                MainMap.Position = routeMarker.Position;



            }


            // Zoom is raised to at least 13 before fitting. ZoomAndCenterMarkers is given 2, the
            // ZIndex assigned to end markers, so every end marker still on the map is included,
            // including those from earlier selections.
            if (MainMap.Zoom < 13)
            {
                MainMap.Zoom = 13;

            }
            MainMap.ZoomAndCenterMarkers(2);


        }

        private void h_MainMap_MouseMove(object sender, MouseEventArgs e)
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

        /// <summary>
        /// Truncates a fractional zoom before stepping. Example: 6.4 becomes 7 and 6.0 becomes 7.
        /// </summary>
        private void czuZoomUp_Click(object sender, RoutedEventArgs e)
        {
            if (sender == czuZoomUp)
            {
                MainMap.Zoom = (int)(MainMap.Zoom) + 1;
            }
        }

        /// <summary>
        /// Rounds a fractional zoom up before stepping down. Example: 6.4 gives (int)7.39 - 1 = 6,
        /// and 6.0 gives (int)6.99 - 1 = 5, so each click lands on a whole level.
        /// </summary>
        private void czuZoomDown_Click(object sender, RoutedEventArgs e)
        {
            if (sender == czuZoomDown)
            {
                MainMap.Zoom = (int)(MainMap.Zoom + 0.99) - 1;
            }
        }

        /// <summary>
        /// Marking the event handled stops any typed text that Utilities.IsCoordinateCharacter
        /// rejects from reaching the coordinates box.
        /// </summary>
        private void h_txtCoordinates_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = (!Utilities.IsCoordinateCharacter(e.Text));
        }

        /// <summary>
        /// The cursor override is chosen from the splitter's resize direction: north-south for row
        /// splitters and east-west otherwise.
        /// </summary>
        private void GridSplitter_MouseEnter(object sender, MouseEventArgs e)
        {
            GridSplitter gs = (GridSplitter)sender;
            if (gs.ResizeDirection == GridResizeDirection.Rows)
            {
                Mouse.OverrideCursor = Cursors.SizeNS;
            }
            else
            {
                Mouse.OverrideCursor = Cursors.SizeWE;
            }
        }

        /// <summary>
        /// Sets the cursor override to an explicit Arrow rather than clearing it.
        /// </summary>
        private void GridSplitter_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Removes every marker, including routes and the start and end icons. nTripColorCounter is
        /// not reset, so the next route continues from the following palette colour.
        /// </summary>
        private void btnClearMarkers_Click(object sender, RoutedEventArgs e)
        {
            MainMap.Markers.Clear();
        }



    }
}
