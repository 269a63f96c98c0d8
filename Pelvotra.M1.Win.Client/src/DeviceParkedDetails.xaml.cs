/*
 * A window that lists a device's parked-location records and, when a row is picked, centers a
 * GMap.NET map on that record's start coordinates and places a landmark marker there. The
 * constructor copies the supplied records into an observable collection. When the window loads,
 * the map is set up and the list view's six columns are built in code and bound to that
 * collection. Each selection or click on a row adds another marker, so markers build up until the
 * clear button removes them. The zoom buttons move the map by whole zoom levels, and the splitters
 * change the cursor while the mouse is over them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Core;
using Pelvotra.M1.Win.Client;
using Pelvotra.M1.Security;
using Pelvotra.M1.Business;
using System.Windows.Controls.Primitives;
using NLog;

namespace Pelvotra.M1.Win.Client
{
    public partial class DeviceParkedDetails : Window
    {
        #region Variables
        private PointLatLng nInitialLocation;
        /// <summary>
        /// Zoom level applied to the map by InitializeMap when the window loads.
        /// </summary>
        private double nInitialMapZoom = 6;
        private GMap.NET.WindowsPresentation.GMapMarker newLDMarker;
        /// <summary>
        /// InitializeMap copies this into MainMap.Manager.Mode, so it only takes effect if set
        /// through MapMode before the window loads.
        /// </summary>
        private AccessMode _mapMode;
        private PointLatLng _mapPosition;
        private BackgroundWorker bwSaveZone;
        private Device _device;
        /// <summary>
        /// Bound as the list view's ItemsSource in Window_Loaded_1.
        /// </summary>
        private ObservableCollection<LocationReportParkedDetails> _locationReportParkedDetails;
        private NLog.Logger objMainLogging;
        #endregion

        #region Constructor
        /// <summary>
        /// The records are copied into a new ObservableCollection, so later changes to the caller's
        /// list do not show in the window. A null list throws ArgumentNullException.
        /// </summary>
        public DeviceParkedDetails(Device device, List<LocationReportParkedDetails> locationReportParkedDetails)
        {
            this.InitializeComponent();
            _device = device;
            _locationReportParkedDetails = new ObservableCollection<LocationReportParkedDetails>(locationReportParkedDetails);
            objMainLogging = TMClientSettings.Logger;
        }
        #endregion

        #region Properties


        /// <summary>
        /// The setter only stores the value. A change made after load never reaches the map
        /// manager.
        /// </summary>
        public GMap.NET.AccessMode MapMode
        {
            get { return _mapMode; }
            set { _mapMode = value; }
        }

        public PointLatLng MapPosition
        {
            get { return _mapPosition; }
            set { _mapPosition = value; }
        }
        #endregion

        private void h_bwGetData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        private void h_bwGetData_DoWork(object sender, DoWorkEventArgs e)
        {

        }

        private void BindListViewLD()
        {

        }

        private void FetchLDData()
        {
        }

        #region Form Events
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Reads the owner's icon, so Owner must be set before the window is shown or this
            // throws NullReferenceException.
            this.Icon = this.Owner.Icon;
            InitializeMap();
            // Each column's binding path must match a property name on
            // LocationReportParkedDetails. The end column is bound to DateTime_Actual.
            GridView gridView = new GridView();
            GridViewColumn headderDateTime = new GridViewColumn();
            headderDateTime.Header = "Start Date / Time";
            headderDateTime.DisplayMemberBinding = new Binding("StartDateTime_Actual");
            gridView.Columns.Add(headderDateTime);

            GridViewColumn headerAlarm = new GridViewColumn();
            headerAlarm.Header = "End Date / Time";
            headerAlarm.DisplayMemberBinding = new Binding("DateTime_Actual");
            gridView.Columns.Add(headerAlarm);

            GridViewColumn headerLocation = new GridViewColumn();
            headerLocation.Header = "Duration";
            headerLocation.DisplayMemberBinding = new Binding("ParkedTime");
            gridView.Columns.Add(headerLocation);

            GridViewColumn headerLoc = new GridViewColumn();
            headerLoc.Header = "Location";
            headerLoc.DisplayMemberBinding = new Binding("StartLocation");
            gridView.Columns.Add(headerLoc);

            GridViewColumn headerLat = new GridViewColumn();
            headerLat.Header = "Latitude";
            headerLat.DisplayMemberBinding = new Binding("StartLatitude");
            gridView.Columns.Add(headerLat);

            GridViewColumn headerLng = new GridViewColumn();
            headerLng.Header = "Longitude";
            headerLng.DisplayMemberBinding = new Binding("StartLongitude");
            gridView.Columns.Add(headerLng);

            lvLocRep.View = gridView;
            lvLocRep.ItemsSource = _locationReportParkedDetails;
            // The records arrive through the constructor, so the loading indicator is hidden as
            // soon as the list is bound.
            pbcLoading.Visibility = Visibility.Hidden;

        }

        private void InitializeMap()

        {
            // The map starts at coordinates taken from the PC's current country settings.
            PointLatLng startPoint = Utilities.GetCoordinatesCurrentCountryPCSettings();

            MainMap.Position = startPoint;
            MainMap.IgnoreMarkerOnMouseWheel = true;
            MainMap.DragButton = MouseButton.Left;
            MainMap.MapProvider = StaticFields.MapBaseProvider;
            MainMap.OnMapZoomChanged += h_MainMap_OnMapZoomChanged;
            MainMap.Zoom = nInitialMapZoom;
            MainMap.Manager.Mode = _mapMode;
            this.MainMap.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            this.MainMap.MouseMove += h_MainMap_MouseMove;
            this.MainMap.MouseDown += h_MainMap_MouseDown;
        }

        private void h_MainMap_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void DisplayMarkerOnMap(LocationReport locrep)
        {
        }

        void h_MainMap_OnMapZoomChanged()
        {
        }

        private void h_lvLocRep_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Guards against a selection being cleared, and against the click handler firing when
            // no row is selected.
            if (lvLocRep.SelectedItem != null)
            {
                string loc = ((LocationReportParkedDetails)lvLocRep.SelectedItem).StartLocation;
                // The map is recentered first, and the marker below takes MainMap.Position, so the
                // marker lands on the row's start coordinates.
                MainMap.Position = new PointLatLng(Convert.ToDouble(((LocationReportParkedDetails)lvLocRep.SelectedItem).StartLatitude), Convert.ToDouble(((LocationReportParkedDetails)lvLocRep.SelectedItem).StartLongitude));
                GMapMarker carMark = new GMapMarker(MainMap.Position);
                carMark.Shape = new LandmarkMarker(-1, MainMap, carMark, "", loc, false);
                // Shifts the marker shape 15 pixels left and 15 pixels up from the point.
                carMark.Offset = new System.Windows.Point(-15, -15);
                // Draws this marker above every other marker.
                carMark.ZIndex = int.MaxValue;
                // Earlier markers are not removed, so every selection adds one more marker.
                this.MainMap.Markers.Add(carMark);
            }
        }

        private void h_lvLocRep_MouseClick(object sender, MouseButtonEventArgs e)
        {
            // Clicking a row that is already selected raises no SelectionChanged, so the handler
            // is called directly. It never reads its event argument, which makes the null safe to
            // pass. Every click therefore adds another marker.
            h_lvLocRep_SelectionChanged(sender, null);



        }



        #endregion

        #region | Map Events |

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

        #region BackGround Worker Section

        private void h_bwSaveZone_DoWork(object sender, DoWorkEventArgs e)
        {
        }

        private void h_bwSaveZone_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        #endregion
        #endregion

        private void czuZoomUp_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when the event comes from its own button.
            if (sender == czuZoomUp)
            {
                // Drops the fractional part before stepping up, e.g. 6.4 becomes 6, then 7.
                MainMap.Zoom = (int)MainMap.Zoom + 1;
            }
        }

        private void czuZoomDown_Click(object sender, RoutedEventArgs e)
        {
            if (sender == czuZoomDown)
            {
                // Adding 0.99 before truncating rounds a fractional zoom up before stepping down.
                // For example, 6.4 becomes 7.39, then 7, then 6, while 6.0 becomes 6.99, then 6,
                // then 5.
                MainMap.Zoom = (int)(MainMap.Zoom + 0.99) - 1;
            }
        }

        private void h_txtCoordinates_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled stops any character that IsCoordinateCharacter rejects
            // from reaching the text box.
            e.Handled = !Utilities.IsCoordinateCharacter(e.Text);
        }

        private void GridSplitter_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application until GridSplitter_MouseLeave
            // resets it to the arrow.
            if (((GridSplitter)sender).ResizeDirection == GridResizeDirection.Rows)
            {
                Mouse.OverrideCursor = Cursors.SizeNS;
            }
            else
            {
                Mouse.OverrideCursor = Cursors.SizeWE;
            }
        }

        private void GridSplitter_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnClearMarkers_Click(object sender, RoutedEventArgs e)
        {
            // Removes every marker on the map, including all the ones added by list selections.
            MainMap.Markers.Clear();
        }

 
    }
}
