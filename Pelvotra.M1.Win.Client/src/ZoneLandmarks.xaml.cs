/*
 * Lets the user draw, edit and delete geofence zones and custom landmarks on a GMap.NET map, with
 * the data held by SOAP zone, device and landmark services. On load a background worker fetches
 * zones, their points, zone-device links and devices, binds the zone list, and then draws each
 * zone: a polygon with a label marker when it has several points, or a circle when it has one.
 * Mode flags set by the buttons, the name box and its key handler decide what a map click does and
 * which service call the save worker runs on the UI thread. ClearForm resets every flag and the
 * shape in progress. Each successful save, delete, assign or unassign is followed by a full
 * refetch and redraw. Shapes not yet saved carry zone or landmark ID -1, which is how later
 * handlers find and remove them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.ComponentModel;
using System.Windows.Threading;

using Microsoft.Win32;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Automation.Peers;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Data.SqlClient;

using GMap.NET;
using GMap.NET.WindowsPresentation;
using System.Configuration;
using Pelvotra.M1.Core;
using System.ServiceModel;
using System.Globalization;
using Pelvotra.M1.Win.Client.MiveRio;

using NLog;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for ZoneLandmarks.xaml
    /// </summary>
    public partial class ZoneLandmarks : Window
    {

        #region Declarations
        /// <summary>
        /// Map centre applied by InitializeMap on load, so the creator must set InitialLocation
        /// before the window is shown.
        /// </summary>
        private PointLatLng nInitialLocation;
        /// <summary>
        /// Starting zoom, applied by InitializeMap after the zoom-changed handler is attached.
        /// </summary>
        private double nInitialMapZoom = 6.0f;
        /// <summary>
        /// Tile cache access mode, handed to MainMap.Manager.Mode during InitializeMap.
        /// </summary>
        private AccessMode _mapMode;
        /// <summary>
        /// True while a zone is being drawn, edited or deleted. In this mode a left click adds a
        /// polygon vertex or places the circle, the cursor becomes a cross, and the map pans with
        /// the right button.
        /// </summary>
        private bool bIsZoneMode = false;
        /// <summary>
        /// Set while an existing zone is edited. The save worker then calls EditZone. The name
        /// TextChanged handler reads the old value so it loads the stored vertices only once per
        /// edit.
        /// </summary>
        private bool bIsEditZone = false;
        /// <summary>
        /// True while a landmark is added, edited or deleted. Map clicks and left-button drags then
        /// move the landmark marker instead of drawing a zone.
        /// </summary>
        private bool bIsCustomLandmarkMode = false;
        /// <summary>
        /// Vertices of the polygon being drawn or edited, in click order. On save, each list index
        /// becomes the point's ZIndex. It is kept in step with ptPoly, ptfPolyPoint, coordspoly and
        /// gmarkZone.Polygon: a left click appends to all five and a right click removes the last
        /// entry from all of them.
        /// </summary>
        List<PointLatLng> polyToCreate = new List<PointLatLng>();
        /// <summary>
        /// Single-precision (lat, lng) copy of the vertices, filled and trimmed together with
        /// polyToCreate.
        /// </summary>
        List<System.Drawing.PointF> ptPoly = new List<System.Drawing.PointF>();
        /// <summary>
        /// Single-precision (lat, lng) copy of the vertices. DisplayPolyOnClick builds a Polygon
        /// from it to test whether the label position falls inside the outline.
        /// </summary>
        List<System.Drawing.PointF> ptfPolyPoint = new List<System.Drawing.PointF>();
        /// <summary>
        /// Polygon marker of the zone being drawn (ZoneID -1) or edited (the zone's own ID).
        /// ClearForm replaces it with a fresh instance.
        /// </summary>
        TMZonePolygon gmarkZone;
        /// <summary>
        /// Circle shape of the circular zone being drawn or edited. Its Tag holds the GMapMarker
        /// that carries it, so later clicks move that same marker.
        /// </summary>
        CircleZone gmarkCircle;
        /// <summary>
        /// Vertices flattened into alternating latitude and longitude, two entries per vertex. For
        /// example, vertices (1,2) and (3,4) give [1,2,3,4]. It is the input to Polygon.Compute.
        /// </summary>
        List<double> coordspoly = new List<double>();
        /// <summary>
        /// Rows shown in lvDevices for the selected zone; rebuilt on every zone selection.
        /// </summary>
        List<RLZoneDeviceDisplay> rlListZoneDevDisplay = new List<RLZoneDeviceDisplay>();
        /// <summary>
        /// Zone ID (not list index) of the last selected zone, used by ClearForm to reselect it
        /// after a refresh. nLastSelectedLD records the landmark ID the same way.
        /// </summary>
        int nLastSelectedZoneItem = -1, nLastSelectedLD=-1;

        /// <summary>
        /// Loads the zone data. A new worker is created for each refresh, with fresh handlers
        /// attached, before RunWorkerAsync.
        /// </summary>
        private BackgroundWorker bwGetZones;
        /// <summary>
        /// Runs add, edit or delete. Its DoWork only dispatches the real service call back to the
        /// UI thread.
        /// </summary>
        private BackgroundWorker bwSaveZone;

        /// <summary>
        /// Zones that passed the ownership filter in FetchZoneData and have at least one stored
        /// point.
        /// </summary>
        private Zone[] zoneList;
        /// <summary>
        /// Points of all fetched zones, gathered page by page. Each use filters by ZoneID and
        /// orders by ZIndex to rebuild a zone's outline.
        /// </summary>
        private ZonePoint[] zonePointsList;
        /// <summary>
        /// Zone-device link rows from the last fetch. DeleteZone and the assignment list read them.
        /// </summary>
        private RL_Zone_Device[] zone_dev_list;
        /// <summary>
        /// Devices returned for the logged-in user; used to filter zones and to name the rows in
        /// lvDevices.
        /// </summary>
        private Device[] deviceList;
        private bool bIsAddZone = false;
        /// <summary>
        /// Zone under edit. EditZone replaces it with the object returned by UpdateZone before the
        /// points are saved, so the point rows take their ZoneID from the returned copy.
        /// </summary>
        private Zone zoneToEdit;
        private bool bIsDeleteZone = false;
        
        /// <summary>
        /// Marker of the landmark being added. Its LandmarkMarker has ID -1 and the marker sits at
        /// the top z index.
        /// </summary>
        GMapMarker newLDMarker;
        /// <summary>
        /// Existing landmark marker picked for editing; map drags and the text boxes update it
        /// live.
        /// </summary>
        GMapMarker gmapLDMarkerToEdit;

        private bool bIsAddNewMarker = false;
        private bool bIsEditMarker = false;
        private bool bIsDeleteMarker = false;

        /// <summary>
        /// Landmarks fetched by FetchLDData; drawn when the landmark checkbox is ticked and bound
        /// to lvCustomLandmarks.
        /// </summary>
        private CustomLandmark[] _arrCustomLandmarksList;
        /// <summary>
        /// Row index of the last selected zone; BindListViewZone restores it after each rebind.
        /// </summary>
        private int lvLastSelectedItem;
        /// <summary>
        /// Logger taken from the client settings in the Loaded handler; the worker completion
        /// handlers and the catch blocks rely on it being set.
        /// </summary>
        private Logger objMainLogging;

        /// <summary>
        /// Zones as returned by the service, before FetchZoneData removes those linked only to
        /// other users' devices.
        /// </summary>
        List<Zone> zoneListTemp = new List<Zone>();
        /// <summary>
        /// Circle shapes of saved circular zones. Each one is redrawn when the zoom changes and
        /// dropped when zones are hidden.
        /// </summary>
        List<CircleZone> circles = new List<CircleZone>();

        #endregion


        public ZoneLandmarks()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Tile cache mode; to take effect it must be set before the window loads.
        /// </summary>
        public AccessMode MapMode
        {
            get { return _mapMode; }
            set { _mapMode = value; }
        }
        public double InitialMapZoom
        {
            get { return nInitialMapZoom; }
            set { nInitialMapZoom = value; }
        }

        public PointLatLng InitialLocation
        {
            get { return nInitialLocation; }
            set { nInitialLocation = value; }
        }

        #region Events
        /// <summary>
        /// Zooms out one level to an integer. Adding 0.99 before truncating makes a fractional zoom
        /// drop only to its floor: 6.3 gives (int)7.29 - 1 = 6, while 6.0 gives (int)6.99 - 1 = 5.
        /// </summary>
        private void czuZoomDown_Click(object sender, RoutedEventArgs e)
        {
            MainMap.Zoom = (int)(MainMap.Zoom + 0.99) - 1;
        }
        private void czuZoomUp_Click(object sender, RoutedEventArgs e)
        {
            // Zooms in by truncating first, so 6.7 becomes 7 and 6.0 becomes 7.
            MainMap.Zoom = ((int)(MainMap.Zoom) + 1);
        }
        private void h_sliderZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider can raise ValueChanged while the XAML is still loading, before lblZoom is
            // assigned, hence the null check.
            if (lblZoom != null)
                this.lblZoom.Content = Math.Round(this.sliderZoom.Value, 2);
        }

        /// <summary>
        /// Shows the cursor position and, in landmark mode, drags the landmark marker while the
        /// left button is held.
        /// </summary>
        private void h_MainMap_MouseMove(object sender, MouseEventArgs e)
        {
            System.Windows.Point p = e.GetPosition(MainMap);
            PointLatLng pt = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y);
            // Lat and Lng are each formatted to five decimal places in the current culture.
            this.lblMouseCoordinates.Content = string.Format("{0:0.00000}", pt.Lat) + "," + string.Format("{0:0.00000}", pt.Lng);

            // Zone mode gives the map's left clicks to vertex placement, so panning moves to the
            // right button.
            if (bIsZoneMode)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Cross;
                MainMap.DragButton = MouseButton.Right;
            }
            else if (bIsCustomLandmarkMode)
            {
                // In add mode, dragging with the left button moves the new landmark marker and
                // writes its position to the coordinates box.
                if (bIsAddNewMarker)
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        // Map panning is switched off during the drag so the map stays still under
                        // the marker. h_MainMap_MouseLeftButtonUp switches it back on.
                        MainMap.CanDragMap = false;
                        newLDMarker.Position = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y);
                        // The coordinate text uses the current culture's default number format,
                        // unlike the fixed five-decimal label above.
                        txtCoordinates.Text = (MainMap.FromLocalToLatLng((int)p.X, (int)p.Y)).Lat.ToString() + "," + (MainMap.FromLocalToLatLng((int)p.X, (int)p.Y)).Lng.ToString();

                    }
                }
                else
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        MainMap.CanDragMap = false;
                        // In edit mode only an existing marker chosen by the Edit button is moved;
                        // with none chosen, panning is still blocked but nothing moves.
                        if (gmapLDMarkerToEdit != null)
                        {
                            gmapLDMarkerToEdit.Position = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y);
                            txtCoordinates.Text = (MainMap.FromLocalToLatLng((int)p.X, (int)p.Y)).Lat.ToString() + "," + (MainMap.FromLocalToLatLng((int)p.X, (int)p.Y)).Lng.ToString();
                        }
                    }
                }
            }
            else
            {
                // Outside both modes the cursor and drag button go back to the defaults. Because
                // OverrideCursor applies to the whole application, it has to be reset here.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                MainMap.DragButton = MouseButton.Left;
            }

        }
        /// <summary>
        /// Recomputes each circle's drawn shape for the new zoom through Utilities.UpdateCircle.
        /// The circle being drawn is handled separately because it is only added to circles after a
        /// reload.
        /// </summary>
        private void h_MainMap_OnMapZoomChanged()
        {
            foreach (var c in circles)
            {
                Utilities.UpdateCircle(c, MainMap);
            }

            if (gmarkCircle != null)
            {
                Utilities.UpdateCircle(gmarkCircle, MainMap);
            }


        }
        /// <summary>
        /// Clears the coordinate readout and restores the application-wide cursor and the
        /// left-button drag when the pointer leaves the map.
        /// </summary>
        private void h_MainMap_MouseLeave(object sender, MouseEventArgs e)
        {
            lblMouseCoordinates.Content = string.Empty;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            MainMap.DragButton = MouseButton.Left;
        }

        private void h_MainMap_DoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Configures the map from the properties set by the creator. The zoom-changed handler is
        /// attached before Zoom is assigned, so circle redraws follow every later zoom change.
        /// </summary>
        private void InitializeMap()
        {
            PointLatLng pt = Utilities.GetCoordinatesCurrentCountryPCSettings();

            MainMap.Position = nInitialLocation;
            MainMap.IgnoreMarkerOnMouseWheel = true;
            MainMap.DragButton = System.Windows.Input.MouseButton.Left;
            MainMap.MapProvider = StaticFields.MapBaseProvider;
            MainMap.OnMapZoomChanged += new MapZoomChanged(h_MainMap_OnMapZoomChanged);
            MainMap.Zoom = nInitialMapZoom;
            MainMap.Manager.Mode = this._mapMode;
            MainMap.FlowDirection = System.Windows.FlowDirection.LeftToRight;


        }

        /// <summary>
        /// The order matters here: the logger must be set before any handler can log, and the list
        /// columns must exist before the worker's BindListViewZone binds data to them.
        /// </summary>
        private void h_ZoomLandmarks_Loaded(object sender, RoutedEventArgs e)
        {
            Utilities.SetLanguageResource(this, string.Empty);

            objMainLogging = TMClientSettings.Logger;

            InitializeMap();

            InitializeListView();

            bwGetZones = new BackgroundWorker();
            bwGetZones.DoWork += new System.ComponentModel.DoWorkEventHandler(h_bwGetZones_DoWork);
            bwGetZones.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwGetZones_RunWorkerCompleted);
            bwGetZones.RunWorkerAsync();

        }

        /// <summary>
        /// Runs on the UI thread after the zone fetch. A fetch failure is logged and shown. A null
        /// zoneList means nothing was loaded, so the map is left alone.
        /// </summary>
        private void h_bwGetZones_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                objMainLogging.Error("Error occured on ZoneLandmarks.h_bwGetZones_RunWorkerCompleted: " + e.Error.Message + " " + e.Error.StackTrace);
                MessageBox.Show("An error occured while loading zones. Please see logs for more details.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (zoneList == null)
                return;

            try
            {
                // Clearing removes every marker, including landmarks and any shape in progress,
                // before each zone is drawn again.
                MainMap.Markers.Clear();
                foreach (Zone zn in zoneList)
                {
                    // Only zones with at least one point are drawn. FetchZoneData already filters
                    // out the rest, so this is a second check.
                    var zPoints = zonePointsList.Where(zt => zt.ZoneID == zn.ID).OrderBy(zz => zz.ZIndex);
                    if (zPoints != null && zPoints.Count() > 0)
                    {
                        DisplayOnMap(zn);
                    }

                }

                // Stepping the zoom up and back leaves it unchanged but raises the zoom-changed
                // handler, so the newly added circles get their shape computed for the current
                // view.
                MainMap.Zoom = MainMap.Zoom + 1.0;
                MainMap.Zoom = MainMap.Zoom - 1.0;

            }
            catch (NullReferenceException ex)
            {
                objMainLogging.Error("Error occured on ZoneLandmarks.h_bwGetZones_RunWorkerCompleted: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on the worker thread. Binding has to be marshalled through Dispatcher.Invoke
        /// because lvZones belongs to the UI thread. An exception from FetchZoneData skips the
        /// binding and reaches RunWorkerCompleted as e.Error.
        /// </summary>
        private void h_bwGetZones_DoWork(object sender, DoWorkEventArgs e)
        {
            FetchZoneData();
            this.Dispatcher.Invoke(new System.Action(BindListViewZone));
        }

        /// <summary>
        /// In zone mode, a left click adds a polygon vertex or places the circle, and any other
        /// button removes the last vertex. In landmark mode, a left click moves the landmark
        /// marker.
        /// </summary>
        private void h_MainMap_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (bIsZoneMode)
            {
                if (rdbPolygon.IsChecked.Value)
                {

                    // The label marker of the unsaved zone (ZoneID -1) is removed on every click.
                    // DisplayPolyOnClick then adds a new one at the recomputed centre, so only one
                    // label is ever on the map.
                    GMapMarker markerToRemove = MainMap.Markers.Where(m => m != null && m.Shape.GetType() == typeof(ZoneMarker) && ((ZoneMarker)m.Shape).ZoneID == -1).FirstOrDefault();
                    if (markerToRemove != null)
                    {
                        try
                        {
                            MainMap.Markers.Remove(markerToRemove);
                        }
                        catch (Exception ex)
                        {
                            objMainLogging.Error("Error occured on ZoneLandmarks.h_MainMap_MouseDown: " + ex.Message + " " + ex.StackTrace);
                        }
                    }


                    // A left click appends the clicked position to every parallel vertex list and
                    // to the polygon marker.
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        System.Windows.Point p = e.GetPosition(MainMap);
                        PointLatLng pt = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y);
                        polyToCreate.Add(pt);


                        ptPoly.Add(new System.Drawing.PointF((float)pt.Lat, (float)pt.Lng));
                        // This copy is built by formatting the coordinate as text and parsing it
                        // back, both in the current culture, instead of by a direct cast.
                        ptfPolyPoint.Add(new System.Drawing.PointF(float.Parse(pt.Lat.ToString()), float.Parse(pt.Lng.ToString())));

                        // The marker is created lazily for the first vertex. After ClearForm a
                        // fresh instance already exists, so this branch rarely runs.
                        if (gmarkZone == null)
                            gmarkZone = new TMZonePolygon();
                        if (gmarkZone != null)
                        {

                            gmarkZone.ZoneID = -1;
                            gmarkZone.Polygon.Add(pt);
                            gmarkZone.ZIndex = 1;

                        }

                        coordspoly.Add(polyToCreate[polyToCreate.Count - 1].Lat);
                        coordspoly.Add(polyToCreate[polyToCreate.Count - 1].Lng);
                        // The outline is drawn only once three vertices exist. Clicks before that
                        // only collect points.
                        if (polyToCreate.Count >= 3)
                        {
                            DisplayPolyOnClick();
                        }
                    }
                    else
                    {

                        // With the left button up (typically a right click), the last vertex is
                        // undone. coordspoly loses two entries because each vertex added both its
                        // latitude and its longitude.
                        if (polyToCreate.Count > 0)
                        {


                            if (coordspoly.Count > 0)
                                coordspoly.RemoveAt(coordspoly.Count - 1);
                            if (coordspoly.Count > 0)
                                coordspoly.RemoveAt(coordspoly.Count - 1);
                            polyToCreate.Remove(polyToCreate[polyToCreate.Count - 1]);
                            if (ptfPolyPoint.Count > 0)
                                ptfPolyPoint.RemoveAt(ptfPolyPoint.Count - 1);
                            if (ptPoly.Count > 0)
                                ptPoly.RemoveAt(ptPoly.Count - 1);

                            if (gmarkZone != null && gmarkZone.Polygon.Count > 0)
                            {

                                gmarkZone.Polygon.Remove(gmarkZone.Polygon[gmarkZone.Polygon.Count - 1]);

                            }

                            // The outline is regenerated only while at least two vertices remain
                            // after the removal.
                            if (polyToCreate.Count > 1)
                            {
                                DisplayPolyOnClick();
                            }

                        }

                    }
                }

                // Circular zones use the radius box. The text is parsed with the invariant
                // culture, so the decimal separator is a dot, and a non-numeric value throws here.
                if (rdbCircular.IsChecked.Value)
                {
                    if (float.Parse(txtZoneRadius.Text, System.Globalization.CultureInfo.InvariantCulture) < 1f)
                    {
                        // A radius under 1 zooms the map to level 14 on each click, so the small
                        // circle stays visible.
                        MainMap.Zoom = 14;
                    }

                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        // The first click creates the circle and its marker. Later clicks fetch
                        // the marker from the circle's Tag and move it, so repeated clicks
                        // reposition a single circle.
                        bool createNew = false;

                        System.Windows.Point p = e.GetPosition(MainMap);
                        PointLatLng pt = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y);
                        GMapMarker marker;
                        if (gmarkCircle == null)
                        {
                            marker = new GMapMarker(pt);
                            gmarkCircle = new CircleZone(txtZoneName.Text);
                            createNew = true;

                        }
                        else
                        {
                            marker = (GMapMarker)gmarkCircle.Tag;
                            marker.Position = pt;
                        }

                        if (gmarkCircle != null)
                        {
                            // Only a newly created circle is tagged -1. A circle picked up by the
                            // Edit button keeps its saved zone ID.
                            if (createNew)
                                gmarkCircle.ZoneID = -1;
                            gmarkCircle.Center = pt;
                            // The bound point comes from the radius and the new centre, and
                            // UpdateCircle turns it into the shape shown at the current zoom.
                            gmarkCircle.Bound = Utilities.ComputeZoneCircle(double.Parse(txtZoneRadius.Text, CultureInfo.InvariantCulture), pt);
                            gmarkCircle.MainColor = cpZoneColor.SelectedColor;
                            gmarkCircle.Tag = marker;

                            Utilities.UpdateCircle(gmarkCircle, MainMap);

                            marker.Shape = gmarkCircle;

                            // The marker is added to the map only once; later clicks change it in
                            // place.
                            if (createNew)
                                MainMap.Markers.Add(marker);

                        }
                    }
                }

                // Marks the press as handled so it is not routed further once the zone logic has
                // used it.
                e.Handled = true;

            }

            // Unlike the mouse-move path, add mode here moves the marker without switching off map
            // panning.
            if (bIsCustomLandmarkMode)
            {
                System.Windows.Point p = e.GetPosition(MainMap);
                if (bIsAddNewMarker)
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        newLDMarker.Position = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y);
                        txtCoordinates.Text = (MainMap.FromLocalToLatLng((int)p.X, (int)p.Y)).Lat.ToString() + "," + (MainMap.FromLocalToLatLng((int)p.X, (int)p.Y)).Lng.ToString();

                    }
                }
                else
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        MainMap.CanDragMap = false;
                        if (gmapLDMarkerToEdit != null)
                        {
                            gmapLDMarkerToEdit.Position = MainMap.FromLocalToLatLng((int)p.X, (int)p.Y);
                            txtCoordinates.Text = (MainMap.FromLocalToLatLng((int)p.X, (int)p.Y)).Lat.ToString() + "," + (MainMap.FromLocalToLatLng((int)p.X, (int)p.Y)).Lng.ToString();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Redraws the polygon under construction with the picker colour at half-opacity fill and
        /// anchors it at the first vertex. It adds the polygon to the map once, then places a label
        /// marker at the computed centre, or at the first vertex when that centre is missing or
        /// falls outside the outline.
        /// </summary>
        private void DisplayPolyOnClick()
        {
            gmarkZone.RegeneratePolygonShape(MainMap);

            if (gmarkZone.Shape != null)
            {

                ((System.Windows.Shapes.Path)gmarkZone.Shape).Stroke = new System.Windows.Media.SolidColorBrush(cpZoneColor.SelectedColor);
                ((System.Windows.Shapes.Path)gmarkZone.Shape).Fill = new System.Windows.Media.SolidColorBrush(cpZoneColor.SelectedColor);
                ((System.Windows.Shapes.Path)gmarkZone.Shape).Fill.Opacity = 0.5f;
                gmarkZone.Position = polyToCreate[0];


                // The same polygon instance is reused for every click, so Contains stops it being
                // added twice.
                if (!MainMap.Markers.Contains(gmarkZone))
                {
                    MainMap.Markers.Add(gmarkZone);
                }

                //Compute the polygon center centroid

                double[] points = Polygon.Compute(coordspoly.ToArray());


                PointLatLng polygonCenter;
                polygonCenter = new PointLatLng();

                // A null result from Polygon.Compute falls back to the first vertex as the label
                // position.
                if (points != null)
                {
                    polygonCenter.Lat = points[0];
                    polygonCenter.Lng = points[1];

                }
                else
                {
                    polygonCenter = polyToCreate[0];
                }

                // A centre computed for a concave outline can fall outside it. The
                // point-in-polygon test on the (lat, lng) copy decides whether it can carry the
                // label.
                Polygon p = new Polygon(ptfPolyPoint.ToArray());
                if (p.FindPoint(polygonCenter.Lat, polygonCenter.Lng))
                {
                    GMapMarker markerCenter = new GMapMarker(polygonCenter);
                    markerCenter.ZIndex = 0;
                    // The label shows the current name and description text. Its ID -1 lets the
                    // next click, ClearForm and the name handler find it.
                    markerCenter.Shape = new ZoneMarker(-1, MainMap, markerCenter, txtZoneName.Text, txtZoneDescription.Text, false);
                    ((ZoneMarker)markerCenter.Shape).ZoneID = -1;
                    if (!MainMap.Markers.Contains(markerCenter))
                    {
                        MainMap.Markers.Add(markerCenter);

                    }
                }
                else
                {
                    GMapMarker markerCenter = new GMapMarker(polyToCreate[0]);
                    markerCenter.ZIndex = 0;
                    markerCenter.Shape = new ZoneMarker(-1, MainMap, markerCenter, txtZoneName.Text, txtZoneDescription.Text, false);
                    ((ZoneMarker)markerCenter.Shape).ZoneID = -1;
                    if (!MainMap.Markers.Contains(markerCenter))
                    {
                        MainMap.Markers.Add(markerCenter);

                    }
                }
            }
        }

        

        /// <summary>
        /// Recolours the shape in progress when the picker changes. A polygon with a shape takes
        /// precedence; otherwise the current circle is recoloured.
        /// </summary>
        private void h_cpZoneColor_ColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {

            if (gmarkZone != null && gmarkZone.Shape != null)
            {

                ((System.Windows.Shapes.Path)gmarkZone.Shape).Stroke = new System.Windows.Media.SolidColorBrush(cpZoneColor.SelectedColor);
                ((System.Windows.Shapes.Path)gmarkZone.Shape).Fill = new System.Windows.Media.SolidColorBrush(cpZoneColor.SelectedColor);
                ((System.Windows.Shapes.Path)gmarkZone.Shape).Fill.Opacity = 0.5f;
            }
            else if(gmarkCircle!=null)
            {
                gmarkCircle.MainColor = cpZoneColor.SelectedColor;
            }
        }

        /// <summary>
        /// Shows the zone group on the zone tab and the landmark group on the other tab, keeping
        /// both in the layout by using Hidden rather than Collapsed.
        /// </summary>
        private void h_tbcMainZoneLandmark_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tbZone.IsSelected)
            {
                grpZone.Visibility = System.Windows.Visibility.Visible;
                grpCustomLandmarks.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                grpZone.Visibility = System.Windows.Visibility.Hidden;
                grpCustomLandmarks.Visibility = System.Windows.Visibility.Visible;
            }

        }
        /// <summary>
        /// Builds the grid columns for the zone, device-link and landmark lists. Headers come from
        /// localized resources and cells bind by property name, so the bound row types must expose
        /// those property names.
        /// </summary>
        private void InitializeListView()
        {

            //Zone List
            GridView gvZoneMain = new GridView();
            GridViewColumn gvc_ZoneName = new GridViewColumn();
            gvc_ZoneName.Header = this.FindResource("Name").ToString();
            gvc_ZoneName.DisplayMemberBinding = new Binding("ZoneName");
            gvZoneMain.Columns.Add(gvc_ZoneName);

            GridViewColumn gvc_ZD = new GridViewColumn();
            gvc_ZD.Header = this.FindResource("Description").ToString();
            gvc_ZD.DisplayMemberBinding = new Binding("ZoneDescription");
            gvZoneMain.Columns.Add(gvc_ZD);

            lvZones.View = gvZoneMain;


            //Device List

            GridView gvDevMain = new GridView();
            GridViewColumn gvc_Zone = new GridViewColumn();
            gvc_Zone.Header = this.FindResource("Pelvotra").ToString();
            gvc_Zone.DisplayMemberBinding = new Binding("DeviceName");
            gvDevMain.Columns.Add(gvc_Zone);

            GridViewColumn gvc_ZoneDesc = new GridViewColumn();
            gvc_ZoneDesc.Header = this.FindResource("ZoneType").ToString();
            gvc_ZoneDesc.DisplayMemberBinding = new Binding("ZoneType");
            gvDevMain.Columns.Add(gvc_ZoneDesc);

            lvDevices.View = gvDevMain;


            //Landmark list

            GridView gvLMMain = new GridView();
            GridViewColumn gvc_PN = new GridViewColumn();
            gvc_PN.Header = this.FindResource("PlaceName").ToString();
            gvc_PN.DisplayMemberBinding = new Binding("PlaceName");
            gvLMMain.Columns.Add(gvc_PN);

            GridViewColumn gvc_OI = new GridViewColumn();
            gvc_OI.Header = this.FindResource("OtherInfo").ToString();
            gvc_OI.DisplayMemberBinding = new Binding("OtherInfo");
            gvLMMain.Columns.Add(gvc_OI);

            GridViewColumn gvc_Lat = new GridViewColumn();
            gvc_Lat.Header = this.FindResource("Latitude").ToString();
            gvc_Lat.DisplayMemberBinding = new Binding("Latitude");
            gvLMMain.Columns.Add(gvc_Lat);

            GridViewColumn gvc_Long = new GridViewColumn();
            gvc_Long.Header = this.FindResource("Longitude").ToString();
            gvc_Long.DisplayMemberBinding = new Binding("Longitude");
            gvLMMain.Columns.Add(gvc_Long);

            lvCustomLandmarks.View = gvLMMain;

        }

        /// <summary>
        /// Runs on the worker thread. It loads zones, links, devices and all zone points, then
        /// keeps only the zones that belong to the user's devices or have no links, and that have
        /// at least one point. The result is written to zoneList.
        /// </summary>
        private void FetchZoneData()
        {
            try
            {
                EndpointAddress objTCS = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objTBS = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = Encoding.UTF8;
                // Message limits of 2147483647 bytes (Int32.MaxValue) remove the size cap on these
                // potentially large replies. The other calls in this window use 655360 bytes.
                binding.MaxBufferSize = 2147483647;
                binding.MaxReceivedMessageSize = 2147483647;

                BasicHttpBinding bindingDevice = new BasicHttpBinding();
                bindingDevice.MessageEncoding = WSMessageEncoding.Mtom;
                bindingDevice.UseDefaultWebProxy = true;
                bindingDevice.TextEncoding = Encoding.UTF8;
                bindingDevice.MaxBufferSize = 2147483647;
                bindingDevice.MaxReceivedMessageSize = 2147483647;

                Pelvotra.M1.Win.Client.MiveRio.ZoneServiceClient objZoneServiceClient = new ZoneServiceClient(binding, objTCS);
                // Both clients share one binding and the core service address.
                Pelvotra.M1.Win.Client.MiveRio.DeviceServiceClient deviceClient = new DeviceServiceClient(binding, objTCS);

                zoneListTemp = objZoneServiceClient.GetZones(StaticFields.LoggedUser.User_ID).ToList();

                zone_dev_list = objZoneServiceClient.GetRLZoneDevice();

                deviceList = deviceClient.GetAllDevices(StaticFields.LoggedUser.User_ID, System.DateTime.Now);

                List<ZonePoint> zonePointsTemp = new List<ZonePoint>();
                int nFetched = 0;
                // Points are read in pages of 4000 until a page comes back shorter than that or
                // null. For example, 9000 points take three calls (4000, 4000, 1000), and exactly
                // 8000 take three calls, the last returning none.
                int nPageSize = 4000;
                int nOffset = 0;
                do
                {
                    var zonePointsResult = objZoneServiceClient.GetZonePointsPaged(nOffset, nPageSize);
                    if (zonePointsResult == null)
                        break;
                    List<ZonePoint> zonePointsPage = zonePointsResult.ToList();

                    nOffset += nPageSize;
                    nFetched = zonePointsPage.Count();
                    zonePointsTemp.AddRange(zonePointsPage);
                } while (nFetched >= nPageSize);

                zonePointsList = zonePointsTemp.ToArray();

                // The filter works in three steps. Zones linked to at least one of the user's
                // devices are kept. Zones with no link at all are also kept. Zones linked only to
                // other devices are dropped. For example, with zone 5 linked to the user's device,
                // zone 6 linked to another device and zone 7 unlinked, zones 5 and 7 remain.
                int[] arrDeviceIds = (from dv in deviceList
                                      select dv.ID).ToArray();
                // Each link row is expected to carry a DeviceID; reading .Value on a null one
                // throws.
                int?[] idsZoneToRetain = (from znRL in zone_dev_list
                                          where arrDeviceIds.Contains(znRL.DeviceID.Value)
                                          select znRL.ZoneID).ToArray();

                int?[] idsWithAssignment = (from znRL in zone_dev_list
                                            select znRL.ZoneID).Distinct().ToArray();

                int[] idsWithNoSingleAssignment = (from znRL in zoneListTemp
                                                   where !idsWithAssignment.Contains(znRL.ID)
                                                   select znRL.ID).ToArray();

                // Both branches require at least one zone linked to the user's devices. When none
                // is, no zone is removed.
                if (idsZoneToRetain != null && idsZoneToRetain.Length > 0 && idsWithNoSingleAssignment != null)
                {
                    zoneListTemp.RemoveAll(z => !idsZoneToRetain.Contains(z.ID) && !idsWithNoSingleAssignment.Contains(z.ID));
                }
                else if (idsZoneToRetain != null && idsZoneToRetain.Length > 0)
                {
                    zoneListTemp.RemoveAll(z => !idsZoneToRetain.Contains(z.ID));
                }

                List<Zone> zonesWithPoints = new List<Zone>();
                // The loop runs over a copy so the original list is not enumerated while the
                // result is built. The Where result is never null, so in practice a zone is kept
                // only when it has a point.
                foreach (Zone zn in zoneListTemp.ToList())
                {
                    var zPoints = zonePointsList.Where(zt => zt.ZoneID == zn.ID).OrderBy(zz => zz.ZIndex);
                    if (zPoints == null || zPoints.Count() > 0)
                    {
                        zonesWithPoints.Add(zn);
                    }
                }

                zoneList = zonesWithPoints.ToArray();

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads all custom landmarks into _arrCustomLandmarksList with a 655360-byte (640 KB)
        /// message limit. Any exception is rethrown to the caller.
        /// </summary>
        private void FetchLDData()
        {
            try
            {
                EndpointAddress objTCS = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objTBS = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding bindingDevice = new BasicHttpBinding();
                bindingDevice.MessageEncoding = WSMessageEncoding.Mtom;
                bindingDevice.UseDefaultWebProxy = true;
                bindingDevice.TextEncoding = Encoding.UTF8;
                bindingDevice.MaxBufferSize = 655360;
                bindingDevice.MaxReceivedMessageSize = 655360;


                Pelvotra.M1.Win.Client.MiveRio.CustomLandmarkClient objLMServiceClient = new CustomLandmarkClient(binding, objTCS);


                _arrCustomLandmarksList = objLMServiceClient.GetCustomLandmarks();
                


            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// An empty Binding makes ItemsSource follow the DataContext itself, here the zone array.
        /// This runs only after FetchZoneData returned normally, so zoneList is set.
        /// </summary>
        private void BindListViewZone()
        {
            System.Windows.Data.Binding CustomListItemBinding = new System.Windows.Data.Binding();
            lvZones.DataContext = zoneList;


            lvZones.SetBinding(ListView.ItemsSourceProperty, CustomListItemBinding);

            // The last row index is restored after the refresh. It is an index, so it can point at
            // a different zone if the list changed.
            if (zoneList.Length > 0)
                lvZones.SelectedIndex = lvLastSelectedItem;
        }

        /// <summary>
        /// Binds the landmark array the same way: DataContext holds the array and an empty Binding
        /// routes it into ItemsSource.
        /// </summary>
        private void BindListViewLD()
        {
            System.Windows.Data.Binding CustomListItemBinding = new System.Windows.Data.Binding();
            lvCustomLandmarks.DataContext = _arrCustomLandmarksList;


            lvCustomLandmarks.SetBinding(ListView.ItemsSourceProperty, CustomListItemBinding);
        }

        /// <summary>
        /// Starts deleting the selected zone. DoWork checks the add and edit flags first, so
        /// DeleteZone runs only while both are false.
        /// </summary>
        private void h_btnDelete_Click(object sender, RoutedEventArgs e)
        {
            this.bIsDeleteZone = true;
            bIsZoneMode = true;





            bwSaveZone = new BackgroundWorker();
            bwSaveZone.DoWork += new System.ComponentModel.DoWorkEventHandler(h_bwSaveZone_DoWork);
            bwSaveZone.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwSaveZone_RunWorkerCompleted);
            bwSaveZone.RunWorkerAsync();
        }

        /// <summary>
        /// Set by the Add button. The name handler then treats text entry as a new zone even when a
        /// list row is selected. The key handler returns early while either flag is set. Both flags
        /// are cleared by the Save click.
        /// </summary>
        bool bIsButtonAddZPressed = false;
        bool bIsButtonEditZPressed = false;
        /// <summary>
        /// Enters add mode and locks the lists and the other zone buttons until Save or Cancel.
        /// Clearing the two text boxes raises the name TextChanged handler, which disables Save
        /// because both are empty.
        /// </summary>
        private void h_btnAddZone_Click(object sender, RoutedEventArgs e)
        {
            bIsButtonAddZPressed = true;
            bIsZoneMode = true;
            bIsAddZone = true;
            grpZone.IsEnabled = true;
            btnCancelSaveZoneLandmark.IsEnabled = true;

            btnAddZone.IsEnabled = false;
            btnEditZone.IsEnabled = false;
            btnDeleteZone.IsEnabled = false;
            btnAssignDevZone.IsEnabled = false;
            btnUnassignDeviceZone.IsEnabled = false;
            lvDevices.IsEnabled = false;
            lvZones.IsEnabled = false;

            rdbPolygon.IsChecked = true;
            txtZoneDescription.Text = string.Empty;
            txtZoneName.Text = string.Empty;


        }
        /// <summary>
        /// Fires as the zone name changes. It decides add versus edit from the selection and the
        /// Add button, enables Save, and either mirrors the text onto the unsaved shape or loads
        /// the selected zone for editing.
        /// </summary>
        private void h_txtZoneName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bIsZoneMode)
            {


                // The previous edit flag is kept so the stored vertices are copied into the
                // drawing lists only on the first change of an edit.
                bool bWasEditZone = bIsEditZone;
                if (lvZones.SelectedIndex < 0 || bIsButtonAddZPressed)
                {
                    bIsAddZone = true;
                    bIsEditZone = false;
                }
                else
                {
                    bIsEditZone = true;
                    bIsAddZone = false;
                }

                // Save is disabled while both name and description are empty.
                if ((txtZoneName.Text.Length <= 0 && txtZoneDescription.Text.Length <= 0))
                {
                    btnSaveZoneLandmark.IsEnabled = false;
                    return;
                }

                if (bIsAddZone)
                {
                    btnSaveZoneLandmark.IsEnabled = true;

                    // In add mode the unsaved label marker (polygon) or unsaved circle takes the
                    // new title, so the map preview follows the typing.
                    GMapMarker marker = MainMap.Markers.Where(m => m.Shape.GetType() == typeof(ZoneMarker) && ((ZoneMarker)m.Shape).ZoneID == -1).FirstOrDefault();
                    if (marker != null)
                    {
                        ZoneMarker znMarker = (ZoneMarker)marker.Shape;
                        znMarker.Title = txtZoneName.Text;
                        znMarker.OtherInfo = txtZoneDescription.Text;
                    }
                    else
                    {
                        marker = MainMap.Markers.Where(m => m.Shape.GetType() == typeof(CircleZone) && ((CircleZone)m.Shape).ZoneID == -1).FirstOrDefault();
                        if (marker != null)
                        {
                            CircleZone cr = (CircleZone)marker.Shape;
                            cr.Title = txtZoneName.Text;
                        }
                    }
                }
                else
                {
                    // The edit path repeats the Edit button's setup so typing into a selected
                    // zone's name starts an edit.
                    btnAddZone.IsEnabled = false;
                    btnDeleteZone.IsEnabled = false;

                    bIsAddZone = false;
                    bIsEditZone = true;
                    bIsZoneMode = true;





                    grpZone.IsEnabled = true;
                    // The drawing lists are reset only when the edit is just starting, so later
                    // keystrokes do not wipe vertices added or removed by clicks.
                    if (!bWasEditZone)
                    {
                        polyToCreate = new List<PointLatLng>();
                        ptPoly = new List<System.Drawing.PointF>();
                        ptfPolyPoint = new List<System.Drawing.PointF>();
                        coordspoly = new List<double>();
                    }
                    zoneToEdit = (Zone)(lvZones.SelectedItem);

                    // The zone's existing polygon marker becomes gmarkZone, so clicks change that
                    // outline. For a circular zone nothing matches and gmarkZone is null.
                    gmarkZone = (TMZonePolygon)MainMap.Markers.Where(m => m.GetType() == typeof(TMZonePolygon) && ((TMZonePolygon)m).ZoneID == zoneToEdit.ID).FirstOrDefault();

                    if (gmarkZone != null)
                    {
                        gmarkZone.ZoneID = zoneToEdit.ID;
                    }


                    var zPointsList = zonePointsList.Where(zt => zt.ZoneID == zoneToEdit.ID).OrderBy(zz => zz.ZIndex);


                    // The stored points are copied in ZIndex order into all the parallel lists,
                    // once per edit.
                    if (!bWasEditZone)
                    foreach (var zp in zPointsList)
                    {
                        PointLatLng zpoints = new PointLatLng(zp.Latitude.Value, zp.Longitude.Value);
                        polyToCreate.Add(zpoints);

                        System.Drawing.PointF pp = new System.Drawing.PointF(float.Parse(zp.Latitude.Value.ToString()), float.Parse(zp.Longitude.Value.ToString()));

                        ptPoly.Add(pp);
                        ptfPolyPoint.Add(new System.Drawing.PointF(float.Parse(zp.Latitude.Value.ToString()), float.Parse(zp.Longitude.Value.ToString())));


                        coordspoly.Add(zpoints.Lat);
                        coordspoly.Add(zpoints.Lng);

                    }

                    tbcMainZoneLandmark.IsEnabled = false;



                    // Save is enabled only when the stored zone has at least three points.
                    if (zPointsList.Count() > 2)
                    {
                        btnSaveZoneLandmark.IsEnabled = true;

                    }
                    else
                        btnSaveZoneLandmark.IsEnabled = false;
                    btnCancelSaveZoneLandmark.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Checks that there is something to save before starting the save worker. A polygon needs
        /// more than two vertices and a circle needs a placed circle. Landmark mode starts the
        /// worker without checks.
        /// </summary>
        private void h_btnSaveZoneLandmark_Click(object sender, RoutedEventArgs e)
        {
            if (bIsZoneMode)
            {
                if (rdbPolygon.IsChecked.Value)
                {


                    if (polyToCreate.Count > 2)
                    {


                        bwSaveZone = new BackgroundWorker();
                        bwSaveZone.DoWork += new System.ComponentModel.DoWorkEventHandler(h_bwSaveZone_DoWork);
                        bwSaveZone.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwSaveZone_RunWorkerCompleted);
                        bwSaveZone.RunWorkerAsync();

                    }
                    else
                    {
                        MessageBox.Show(this.FindResource("ZonePointRequired").ToString(), this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                }
                else
                {
                    if (gmarkCircle != null)
                    {

                        bwSaveZone = new BackgroundWorker();
                        bwSaveZone.DoWork += new System.ComponentModel.DoWorkEventHandler(h_bwSaveZone_DoWork);
                        bwSaveZone.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwSaveZone_RunWorkerCompleted);
                        bwSaveZone.RunWorkerAsync();

                    }
                }
            }
            else
            {
                bwSaveZone = new BackgroundWorker();
                bwSaveZone.DoWork += new System.ComponentModel.DoWorkEventHandler(h_bwSaveZone_DoWork);
                bwSaveZone.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwSaveZone_RunWorkerCompleted);
                bwSaveZone.RunWorkerAsync();
            }
            // The Add and Edit button flags are cleared straight after dispatch. The worker reads
            // the mode flags, not these.
            bIsButtonAddZPressed = false;
            bIsButtonEditZPressed = false;
        }

        /// <summary>
        /// After a failure, a delete clears the form, while an add or edit leaves the form and
        /// drawing as they were. After success the form is cleared and the zones are fetched and
        /// redrawn, which also rebinds the list.
        /// </summary>
        private void h_bwSaveZone_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                objMainLogging.Error("Error occured on ZoneLandmarks.h_bwSaveZone_RunWorkerCompleted: " + e.Error.Message + " " + e.Error.StackTrace);
                MessageBox.Show("An error occured while saving. Please see logs for more details.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (bIsDeleteZone || bIsDeleteMarker)
                    ClearForm();
                return;
            }

            ClearForm();

            bwGetZones = new BackgroundWorker();
            bwGetZones.DoWork += new System.ComponentModel.DoWorkEventHandler(h_bwGetZones_DoWork);
            bwGetZones.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwGetZones_RunWorkerCompleted);
            bwGetZones.RunWorkerAsync();

        }

        /// <summary>
        /// Each operation is run on the UI thread with Dispatcher.Invoke because it reads text
        /// boxes, list selections and map markers. Dispatcher.Invoke rethrows exceptions to the
        /// worker, so they reach e.Error. Add is checked before edit and edit before delete.
        /// </summary>
        private void h_bwSaveZone_DoWork(object sender, DoWorkEventArgs e)
        {
            if (bIsZoneMode)
            {
                if (bIsAddZone)
                {
                    this.Dispatcher.Invoke(new System.Action(AddNewZone));
                }
                else if (bIsEditZone)
                {
                    this.Dispatcher.Invoke(new System.Action(EditZone));
                }
                else if (bIsDeleteZone)
                {
                    this.Dispatcher.Invoke(new System.Action(DeleteZone));
                }
            }
            else if(bIsCustomLandmarkMode)
            {
                if (bIsAddNewMarker)
                {
                    this.Dispatcher.Invoke(new System.Action(AddNewMarker));
                }
                else if (bIsEditMarker)
                {
                    this.Dispatcher.Invoke(new System.Action(EditNewMarker));
                }
                else if (bIsDeleteMarker)
                {
                    this.Dispatcher.Invoke(new System.Action(DeleteNewMarker));
                }
            }
        }

        /// <summary>
        /// Creates a landmark from the name and info boxes and the dragged marker's position; the
        /// coordinates box is not read. The ID is left for the service to assign.
        /// </summary>
        private void AddNewMarker()
        {
            try
            {
                EndpointAddress objTCS = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objTBS = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding bindingDevice = new BasicHttpBinding();
                bindingDevice.MessageEncoding = WSMessageEncoding.Mtom;
                bindingDevice.UseDefaultWebProxy = true;
                bindingDevice.TextEncoding = Encoding.UTF8;
                bindingDevice.MaxBufferSize = 655360;
                bindingDevice.MaxReceivedMessageSize = 655360;


                Pelvotra.M1.Win.Client.MiveRio.CustomLandmarkClient objLMServiceClient = new CustomLandmarkClient(binding, objTCS);

                CustomLandmark ld = new CustomLandmark();
                ld.PlaceName = txtPlacename.Text;
                ld.Latitude = newLDMarker.Position.Lat;
                ld.Longitude = newLDMarker.Position.Lng;
                ld.OtherInfo = txtOtherInfo.Text;

                objLMServiceClient.AddLandmark(ld);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Updates the selected list item in place with the form values and the edited marker's
        /// position, then sends it. The list row already shows the new values before the service
        /// call returns.
        /// </summary>
        private void EditNewMarker()
        {
            try
            {
                EndpointAddress objTCS = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objTBS = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding bindingDevice = new BasicHttpBinding();
                bindingDevice.MessageEncoding = WSMessageEncoding.Mtom;
                bindingDevice.UseDefaultWebProxy = true;
                bindingDevice.TextEncoding = Encoding.UTF8;
                bindingDevice.MaxBufferSize = 655360;
                bindingDevice.MaxReceivedMessageSize = 655360;


                Pelvotra.M1.Win.Client.MiveRio.CustomLandmarkClient objLMServiceClient = new CustomLandmarkClient(binding, objTCS);

                CustomLandmark ld = (CustomLandmark)lvCustomLandmarks.SelectedItem;
                ld.PlaceName = txtPlacename.Text;
                ld.Latitude = gmapLDMarkerToEdit.Position.Lat;
                ld.Longitude = gmapLDMarkerToEdit.Position.Lng;
                ld.OtherInfo = txtOtherInfo.Text;

                objLMServiceClient.UpdateLandmark(ld);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the landmark selected in the list.
        /// </summary>
        private void DeleteNewMarker()
        {
            try
            {
                EndpointAddress objTCS = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objTBS = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding bindingDevice = new BasicHttpBinding();
                bindingDevice.MessageEncoding = WSMessageEncoding.Mtom;
                bindingDevice.UseDefaultWebProxy = true;
                bindingDevice.TextEncoding = Encoding.UTF8;
                bindingDevice.MaxBufferSize = 655360;
                bindingDevice.MaxReceivedMessageSize = 655360;


                Pelvotra.M1.Win.Client.MiveRio.CustomLandmarkClient objLMServiceClient = new CustomLandmarkClient(binding, objTCS);

                CustomLandmark ld = (CustomLandmark)lvCustomLandmarks.SelectedItem;

                objLMServiceClient.DeleteLandmark(ld);


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Writes the form values into the zone under edit, updates it, then sends its point set.
        /// Unlike the other calls, there is no try block here, so any exception goes straight back
        /// through Invoke.
        /// </summary>
        private void EditZone()
        {

            EndpointAddress objTCS = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
            EndpointAddress objTBS = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MessageEncoding = WSMessageEncoding.Mtom;
            binding.UseDefaultWebProxy = true;
            binding.TextEncoding = Encoding.UTF8;
            binding.MaxBufferSize = 655360;
            binding.MaxReceivedMessageSize = 655360;

            BasicHttpBinding bindingDevice = new BasicHttpBinding();
            bindingDevice.MessageEncoding = WSMessageEncoding.Mtom;
            bindingDevice.UseDefaultWebProxy = true;
            bindingDevice.TextEncoding = Encoding.UTF8;
            bindingDevice.MaxBufferSize = 655360;
            bindingDevice.MaxReceivedMessageSize = 655360;


            Pelvotra.M1.Win.Client.MiveRio.ZoneServiceClient objZoneServiceClient = new ZoneServiceClient(binding, objTCS);

            zoneToEdit.ZoneName = this.txtZoneName.Text;
            zoneToEdit.ZoneDescription = this.txtZoneDescription.Text;
            // The colour is stored as decimal "R,G,B" text; pure red becomes "255,0,0".
            // DisplayOnMap and the selection handler split it back apart.
            zoneToEdit.ZoneColor = cpZoneColor.SelectedColor.R.ToString() + "," + cpZoneColor.SelectedColor.G.ToString() + "," + cpZoneColor.SelectedColor.B.ToString();
            // The radius box is parsed even for polygon zones, so it must always hold a number.
            zoneToEdit.ZoneRadius = float.Parse(txtZoneRadius.Text, CultureInfo.InvariantCulture);


            zoneToEdit = objZoneServiceClient.UpdateZone(zoneToEdit);

            List<ZonePoint> zptList = new List<ZonePoint>();

            // A polygon sends one point per vertex, with ZIndex 0 to n-1 in click order. A circle
            // sends its centre as a single point with ZIndex 1.
            if (rdbPolygon.IsChecked.Value)
            {

                for (int i = 0; i < polyToCreate.Count; i++)
                {
                    ZonePoint zpt = new ZonePoint();
                    zpt.Latitude = polyToCreate[i].Lat;
                    zpt.Longitude = polyToCreate[i].Lng;
                    zpt.ZIndex = i;
                    zpt.ZoneID = zoneToEdit.ID;
                    zptList.Add(zpt);
                }
            }
            else
            {
                ZonePoint zpt = new ZonePoint();
                zpt.Latitude = gmarkCircle.Center.Lat;
                zpt.Longitude = gmarkCircle.Center.Lng;
                zpt.ZIndex = 1;
                zpt.ZoneID = zoneToEdit.ID;
                zptList.Add(zpt);
            }

            objZoneServiceClient.InsertZonePoints(zptList.ToArray());




        }

        /// <summary>
        /// Creates the zone, then inserts its points with the ID returned by AddZone. The points
        /// come from the vertex list when it has any, otherwise from the circle. The radio button
        /// is not consulted, and with neither an empty array is sent.
        /// </summary>
        private void AddNewZone()
        {
            try
            {
                EndpointAddress objTCS = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objTBS = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding bindingDevice = new BasicHttpBinding();
                bindingDevice.MessageEncoding = WSMessageEncoding.Mtom;
                bindingDevice.UseDefaultWebProxy = true;
                bindingDevice.TextEncoding = Encoding.UTF8;
                bindingDevice.MaxBufferSize = 655360;
                bindingDevice.MaxReceivedMessageSize = 655360;


                Pelvotra.M1.Win.Client.MiveRio.ZoneServiceClient objZoneServiceClient = new ZoneServiceClient(binding, objTCS);

                Zone z = new Zone();
                z.ZoneName = this.txtZoneName.Text;
                z.ZoneDescription = this.txtZoneDescription.Text;
                z.ZoneColor = cpZoneColor.SelectedColor.R.ToString() + "," + cpZoneColor.SelectedColor.G.ToString() + "," + cpZoneColor.SelectedColor.B.ToString();
                // en-US uses the same dot decimal separator as the invariant culture used
                // elsewhere for this box.
                z.ZoneRadius = float.Parse(txtZoneRadius.Text, CultureInfo.CreateSpecificCulture("en-US"));

                // The account ID is copied only when the logged-in user has one.
                if (StaticFields.LoggedUser.Account_ID.HasValue)
                {
                    z.Account_ID = StaticFields.LoggedUser.Account_ID;
                }

                Zone zd = objZoneServiceClient.AddZone(z);

                List<ZonePoint> zptList = new List<ZonePoint>();

                if (polyToCreate.Count > 0)
                {

                    for (int i = 0; i < polyToCreate.Count; i++)
                    {
                        ZonePoint zpt = new ZonePoint();
                        zpt.Latitude = polyToCreate[i].Lat;
                        zpt.Longitude = polyToCreate[i].Lng;
                        zpt.ZIndex = i;
                        zpt.ZoneID = zd.ID;
                        zptList.Add(zpt);
                    }
                }
                else if (gmarkCircle != null)
                {
                    ZonePoint zpt = new ZonePoint();
                    zpt.Latitude = gmarkCircle.Center.Lat;
                    zpt.Longitude = gmarkCircle.Center.Lng;
                    zpt.ZIndex = 1;
                    zpt.ZoneID = zd.ID;
                    zptList.Add(zpt);
                }

                objZoneServiceClient.InsertZonePoints(zptList.ToArray());

            }
            catch (Exception ex)
            {
                throw ex;
            }


        }
        /// <summary>
        /// Removes every link between the selected zone and a device first, then the zone itself.
        /// The links come from the last fetch, so links added since then are not included.
        /// </summary>
        private void DeleteZone()
        {
            try
            {
                Zone zn = (Zone)lvZones.SelectedItem;

                EndpointAddress objTCS = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objTBS = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding bindingDevice = new BasicHttpBinding();
                bindingDevice.MessageEncoding = WSMessageEncoding.Mtom;
                bindingDevice.UseDefaultWebProxy = true;
                bindingDevice.TextEncoding = Encoding.UTF8;
                bindingDevice.MaxBufferSize = 655360;
                bindingDevice.MaxReceivedMessageSize = 655360;


                Pelvotra.M1.Win.Client.MiveRio.ZoneServiceClient objZoneServiceClient = new ZoneServiceClient(binding, objTCS);


                var rlZPT = zone_dev_list.Where(zpt => zpt.ZoneID == zn.ID);
                foreach (RL_Zone_Device zdd in rlZPT)
                {
                    objZoneServiceClient.DeleteRLZoneDevice(zdd);
                }

                objZoneServiceClient.DeleteZone(zn);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Draws one saved zone. With more than one point it draws a polygon in the stored colour
        /// plus a label marker. With exactly one point it draws a circle from that point and
        /// ZoneRadius. With no points it does nothing.
        /// </summary>
        private void DisplayOnMap(Zone zn)
        {

            TMZonePolygon polyCenter = new TMZonePolygon();

            var zPointsList = zonePointsList.Where(zt => zt.ZoneID == zn.ID).OrderBy(zz => zz.ZIndex);
            if ((zPointsList != null) && (zPointsList.Count() > 0))
            {

                if (zPointsList.Count() > 1)
                {


                    System.Windows.Media.Color myColor = System.Windows.Media.Colors.Red;
                    if (zn.ZoneColor != null)
                    {
                        // The stored colour must be three comma-separated values from 0 to 255;
                        // byte.Parse throws for anything else.
                        string[] sColor = zn.ZoneColor.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        myColor = System.Windows.Media.Color.FromRgb(byte.Parse(sColor[0]), byte.Parse(sColor[1]), byte.Parse(sColor[2]));
                    }

                    List<System.Drawing.PointF> pf = new List<System.Drawing.PointF>();
                    List<PointLatLng> ptSort = new List<PointLatLng>();
                    List<double> coordinates = new List<double>();
                    foreach (ZonePoint dp in zPointsList)
                    {
                        PointLatLng pt = new PointLatLng();
                        pt.Lat = dp.Latitude.Value;
                        pt.Lng = dp.Longitude.Value;
                        ptSort.Add(pt);

                        coordinates.Add(dp.Latitude.Value);
                        coordinates.Add(dp.Longitude.Value);


                        pf.Add(new System.Drawing.PointF(float.Parse(dp.Latitude.Value.ToString()), float.Parse(dp.Longitude.Value.ToString())));

                        polyCenter.Polygon.Add(pt);
                        // The shape is regenerated after each vertex; only the last regeneration,
                        // with all points, stays.
                        polyCenter.RegeneratePolygonShape(MainMap);
                    }

                    // If no shape could be built, the zone gets neither a polygon nor a label.
                    if (polyCenter.Shape == null)
                        return;

                    polyCenter.ZIndex = 1;
                    ((System.Windows.Shapes.Path)polyCenter.Shape).Stroke = new System.Windows.Media.SolidColorBrush(myColor);
                    ((System.Windows.Shapes.Path)polyCenter.Shape).Fill = new System.Windows.Media.SolidColorBrush(myColor);
                    ((System.Windows.Shapes.Path)polyCenter.Shape).Fill.Opacity = 0.5f;


                    polyCenter.ZoneID = zn.ID;
                    polyCenter.Position = ptSort[0];


                    // There are two candidate label positions: the result of Polygon.Compute and
                    // the polygon's FindCentroid. The first one that lies inside the outline is
                    // used; otherwise the first vertex is.
                    double[] points = Polygon.Compute(coordinates.ToArray());

                    MainMap.Markers.Add(polyCenter);

                    PointLatLng polygonCenter;
                    polygonCenter = new PointLatLng();

                    if (points != null)
                    {
                        polygonCenter.Lat = points[0];
                        polygonCenter.Lng = points[1];

                    }
                    else
                    {
                        polygonCenter = ptSort[0];
                    }

                    Polygon p = new Polygon(pf.ToArray());
                    // The PointF was built as (lat, lng), so X holds the latitude and Y the
                    // longitude.
                    System.Drawing.PointF center = p.FindCentroid();

                    bool pointInCenter = p.FindPoint(polygonCenter.Lat, polygonCenter.Lng);
                    bool centerPtInCenter = p.FindPoint(double.Parse(center.X.ToString()), double.Parse(center.Y.ToString()));
                    if (pointInCenter || centerPtInCenter)
                    {
                        PointLatLng pZoneCenter = new PointLatLng();
                        if (pointInCenter)
                        {
                            pZoneCenter.Lat = polygonCenter.Lat;
                            pZoneCenter.Lng = polygonCenter.Lng;
                        }
                        else
                        {
                            pZoneCenter.Lat = double.Parse(center.X.ToString());
                            pZoneCenter.Lng = double.Parse(center.Y.ToString());
                        }
                        GMapMarker markerCenter = new GMapMarker(pZoneCenter);
                        markerCenter.ZIndex = 0;
                        // The label sits at ZIndex 0, under the polygon's 1, and carries the
                        // zone's ID so selection and hide handlers can find it.
                        markerCenter.Shape = new ZoneMarker(zn.ID, MainMap, markerCenter, zn.ZoneName, zn.ZoneDescription, false);

                        ((ZoneMarker)markerCenter.Shape).ZoneID = zn.ID;

                        if (!MainMap.Markers.Contains(markerCenter))
                        {
                            MainMap.Markers.Add(markerCenter);
                        }
                    }
                    else
                    {
                        GMapMarker markerCenter = new GMapMarker(ptSort[0]);
                        markerCenter.ZIndex = 0;
                        markerCenter.Shape = new ZoneMarker(zn.ID, MainMap, markerCenter, zn.ZoneName, zn.ZoneDescription, false);

                        ((ZoneMarker)markerCenter.Shape).ZoneID = zn.ID;

                        if (!MainMap.Markers.Contains(markerCenter))
                        {
                            MainMap.Markers.Add(markerCenter);
                        }
                    }
                }
                else
                {
                    string[] sColor;
                    System.Windows.Media.Color myColor;

                    if (zn.ZoneColor != null)
                    {
                        sColor = zn.ZoneColor.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        myColor = System.Windows.Media.Color.FromRgb(byte.Parse(sColor[0]), byte.Parse(sColor[1]), byte.Parse(sColor[2]));
                    }
                    else
                    {
                        myColor = System.Windows.Media.Colors.Red;
                    }

                    var zp = zPointsList.FirstOrDefault();
                    PointLatLng pt = new PointLatLng(zp.Latitude.Value, zp.Longitude.Value);
                    // A single-point zone is expected to have a radius; reading ZoneRadius.Value
                    // on a null radius throws here.
                    PointLatLng radiusBound = Utilities.ComputeZoneCircle(zn.ZoneRadius.Value, pt);
                    GMapMarker marker = new GMapMarker(pt);

                    CircleZone ch = new CircleZone(zn.ZoneName);
                    ch.ZoneID = zn.ID;
                    ch.MainColor = myColor;
                    ch.Center = pt;
                    ch.Bound = radiusBound;
                    ch.Tag = marker;
                    // Hit testing is turned off so the circle does not take mouse presses meant
                    // for the map.
                    ch.IsHitTestVisible = false;
                    marker.Shape = ch;


                    // Saved circles are tracked so the zoom-changed handler can redraw them and
                    // the hide handler can drop them.
                    circles.Add(ch);

                    MainMap.Markers.Add(marker);
                }

            }
        }


        /// <summary>
        /// Draws a saved landmark at its stored position, tagged with its own ID so the hide and
        /// edit handlers can find it.
        /// </summary>
        private void DisplayMarkerOnMap(CustomLandmark ld)
        {
            PointLatLng pt = new PointLatLng(ld.Latitude.Value, ld.Longitude.Value);

            GMapMarker markerCenter = new GMapMarker(pt);
            markerCenter.Shape = new LandmarkMarker(ld.ID, MainMap, markerCenter, ld.PlaceName, ld.OtherInfo, false);



            // The shape is shifted 15 pixels left and up from the position.
            markerCenter.Offset = new System.Windows.Point(-15, -15);

            MainMap.Markers.Add(markerCenter);


        }

        /// <summary>
        /// Shows the selected zone: it centres the map on its label or circle at zoom 15, fills the
        /// name, description, radius, shape type and colour controls, and lists the devices linked
        /// to it. Setting the text boxes raises TextChanged, which does nothing unless zone mode is
        /// on.
        /// </summary>
        private void h_lvZones_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvZones.SelectedItem != null)
            {
                nLastSelectedZoneItem = ((Zone)lvZones.SelectedItem).ID;
                lvLastSelectedItem = lvZones.SelectedIndex;

                var zPointsList = zonePointsList.Where(zt => zt.ZoneID == nLastSelectedZoneItem).OrderBy(zz => zz.ZIndex);

                // && binds tighter than ||, so this matches either a ZoneMarker or a CircleZone
                // carrying the selected ID.
                var marker = (GMapMarker)MainMap.Markers.Where(m => m.Shape.GetType() == typeof(ZoneMarker) && ((ZoneMarker)m.Shape).ZoneID == ((Zone)lvZones.SelectedItem).ID || m.Shape.GetType() == typeof(CircleZone) && ((CircleZone)m.Shape).ZoneID == ((Zone)lvZones.SelectedItem).ID).FirstOrDefault();
                if (marker != null)
                {
                    MainMap.Position = (PointLatLng)marker.Position;
                    MainMap.Zoom = 15;
                }

                txtZoneName.Text = ((Zone)lvZones.SelectedItem).ZoneName;
                txtZoneDescription.Text = ((Zone)lvZones.SelectedItem).ZoneDescription;
                // A zone counts as circular only when it has exactly one point and a radius;
                // everything else selects the polygon option.
                if (zPointsList.Count() == 1)
                {
                    if (((Zone)lvZones.SelectedItem).ZoneRadius != null)
                    {
                        rdbCircular.IsChecked = true;
                        // The radius is written with the invariant culture so the later invariant
                        // parses read it back unchanged.
                        txtZoneRadius.Text = ((Zone)lvZones.SelectedItem).ZoneRadius.Value.ToString(string.Empty, CultureInfo.InvariantCulture); ;
                    }
                    else
                    {
                        rdbPolygon.IsChecked = true;
                    }
                }
                else
                {
                    rdbPolygon.IsChecked = true;
                }
                //Display color
                if (((Zone)lvZones.SelectedItem).ZoneColor != null)
                {
                    string[] sColor = ((Zone)lvZones.SelectedItem).ZoneColor.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    cpZoneColor.SelectedColor = System.Windows.Media.Color.FromRgb(byte.Parse(sColor[0]), byte.Parse(sColor[1]), byte.Parse(sColor[2]));
                }
                else
                {
                    cpZoneColor.SelectedColor = System.Windows.Media.Colors.Red;
                }
                btnEditZone.IsEnabled = true;
                btnDeleteZone.IsEnabled = true;
                btnAssignDevZone.IsEnabled = true;

                //Display the zone device assignment
                rlListZoneDevDisplay = new List<RLZoneDeviceDisplay>();

                // Each link for the zone becomes a display row. DeviceCore stays null when the
                // linked device is not among the user's devices.
                var rlZPT = zone_dev_list.Where(rlz => rlz.ZoneID == ((Zone)lvZones.SelectedItem).ID).ToArray();

                foreach (RL_Zone_Device rlzDevice in rlZPT)
                {
                    RLZoneDeviceDisplay rd = new RLZoneDeviceDisplay();
                    rd.DeviceCore = deviceList.Where(d => d.ID == rlzDevice.DeviceID).FirstOrDefault();
                    rd.RLZoneDeviceCore = rlzDevice;
                    rd.ZoneIn = this.FindResource("ZoneIn").ToString();
                    rd.ZoneOut = this.FindResource("ZoneOut").ToString();
                    rd.ZoneInOut = this.FindResource("ZoneInOut").ToString();

                    rlListZoneDevDisplay.Add(rd);
                }

                System.Windows.Data.Binding CustomListItemBinding = new System.Windows.Data.Binding();
                lvDevices.DataContext = rlListZoneDevDisplay;


                lvDevices.SetBinding(ListView.ItemsSourceProperty, CustomListItemBinding);
            }
            else
            {
                btnAssignDevZone.IsEnabled = false;
            }

           
        }
        

        /// <summary>
        /// Cancels the current operation with ClearForm, then shows the selected zone again. For a
        /// circular zone it also moves the circle back to its stored centre and radius. Exceptions
        /// are logged and rethrown.
        /// </summary>
        private void h_btnCancelSaveZoneLandmark_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                ClearForm();

                if (lvZones.SelectedItem != null)
                {
                    
                    nLastSelectedZoneItem = ((Zone)lvZones.SelectedItem).ID;
                    var zPointsList = zonePointsList.Where(zt => zt.ZoneID == nLastSelectedZoneItem).OrderBy(zz => zz.ZIndex);

                    var marker = (GMapMarker)MainMap.Markers.Where(m => m != null && m.Shape.GetType() == typeof(ZoneMarker) && ((ZoneMarker)m.Shape).ZoneID == ((Zone)lvZones.SelectedItem).ID
                        || m != null && m.Shape.GetType() == typeof(CircleZone) && ((CircleZone)m.Shape).ZoneID == ((Zone)lvZones.SelectedItem).ID).FirstOrDefault();
                    if (marker != null)
                    {
                        MainMap.Position = (PointLatLng)marker.Position;
                        MainMap.Zoom = 15;
                    }

                    txtZoneName.Text = ((Zone)lvZones.SelectedItem).ZoneName;
                    txtZoneDescription.Text = ((Zone)lvZones.SelectedItem).ZoneDescription;
                    if (zPointsList.Count() == 1)
                    {
                        if (((Zone)lvZones.SelectedItem).ZoneRadius != null)
                        {
                            rdbCircular.IsChecked = true;
                            txtZoneRadius.Text = ((Zone)lvZones.SelectedItem).ZoneRadius.Value.ToString(string.Empty, CultureInfo.InvariantCulture); ;

                            if (gmarkCircle != null)
                            {
                                // The nullable coordinates are turned into text and parsed back as
                                // doubles in the current culture.
                                gmarkCircle.Center = new PointLatLng(double.Parse(zPointsList.First().Latitude.ToString()), double.Parse(zPointsList.First().Longitude.ToString()));
                                gmarkCircle.Bound = Utilities.ComputeZoneCircle(float.Parse(txtZoneRadius.Text, CultureInfo.InvariantCulture), gmarkCircle.Center);
                                Utilities.UpdateCircle(gmarkCircle, MainMap);
                                if (marker != null)
                                {
                                    marker.Position = gmarkCircle.Center;
                                }
                            }
                        }
                        else
                        {
                            rdbPolygon.IsChecked = true;
                        }
                    }
                    else
                    {
                        rdbPolygon.IsChecked = true;
                    }

                    //Display color
                    if (((Zone)lvZones.SelectedItem).ZoneColor != null)
                    {
                        string[] sColor = ((Zone)lvZones.SelectedItem).ZoneColor.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        cpZoneColor.SelectedColor = System.Windows.Media.Color.FromRgb(byte.Parse(sColor[0]), byte.Parse(sColor[1]), byte.Parse(sColor[2]));
                    }
                    else
                    {
                        cpZoneColor.SelectedColor = System.Windows.Media.Colors.Red;
                    }
                    btnEditZone.IsEnabled = true;
                    btnDeleteZone.IsEnabled = true;
                    btnAssignDevZone.IsEnabled = true;

                    //Display the zone device assignment
                    rlListZoneDevDisplay = new List<RLZoneDeviceDisplay>();

                    var rlZPT = zone_dev_list.Where(rlz => rlz.ZoneID == ((Zone)lvZones.SelectedItem).ID).ToArray();

                    foreach (RL_Zone_Device rlzDevice in rlZPT)
                    {
                        RLZoneDeviceDisplay rd = new RLZoneDeviceDisplay();
                        rd.DeviceCore = deviceList.Where(d => d.ID == rlzDevice.DeviceID).FirstOrDefault();
                        rd.RLZoneDeviceCore = rlzDevice;
                        rd.ZoneIn = this.FindResource("ZoneIn").ToString();
                        rd.ZoneOut = this.FindResource("ZoneOut").ToString();
                        rd.ZoneInOut = this.FindResource("ZoneInOut").ToString();

                        rlListZoneDevDisplay.Add(rd);
                    }

                    System.Windows.Data.Binding CustomListItemBinding = new System.Windows.Data.Binding();
                    lvDevices.DataContext = rlListZoneDevDisplay;


                    lvDevices.SetBinding(ListView.ItemsSourceProperty, CustomListItemBinding);

                }
                else
                {
                    btnAssignDevZone.IsEnabled = false;
                }

                
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Error occured on ZoneLandmarks.h_btnCancelSaveZoneLandmark_Click: " + ex.Message + " " + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Puts the window back into browse mode. It removes the unsaved landmark, polygon and
        /// label (ID -1), clears every mode flag, re-enables the lists, reselects the last zone by
        /// ID and starts empty drawing lists.
        /// </summary>
        private void ClearForm()
        {
            // The text boxes are cleared while the mode flags are still set, so the name handler
            // sees both fields empty and only disables Save.
            this.txtZoneDescription.Text = string.Empty;
            this.txtZoneName.Text = string.Empty;

            GMapMarker marker = MainMap.Markers.Where(m => m.Shape.GetType() == typeof(LandmarkMarker) && ((LandmarkMarker)m.Shape).ID == -1).FirstOrDefault();

            GMapMarker gmarkLDNew = MainMap.Markers.Where(m => m.GetType() == typeof(TMZonePolygon) && ((TMZonePolygon)m).ZoneID == -1).FirstOrDefault();
            GMapMarker znMarker = MainMap.Markers.Where(m => m.Shape.GetType() == typeof(ZoneMarker) && ((ZoneMarker)m.Shape).ZoneID == -1).FirstOrDefault();

            if (gmarkLDNew != null)
            {
                this.MainMap.Markers.Remove(gmarkLDNew);
            }
            if (marker != null)
            {
                MainMap.Markers.Remove(marker);
            }
            if (znMarker != null)
            {
                this.MainMap.Markers.Remove(znMarker);
            }


            bIsZoneMode = false;
            bIsCustomLandmarkMode = false;
            bIsAddZone = false;
            bIsEditZone = false;
            bIsDeleteZone = false;
            bIsAddNewMarker = false;
            bIsEditMarker = false;
            bIsDeleteMarker = false;
            grpCustomLandmarks.IsEnabled = false;

            btnAddZone.IsEnabled = true;
            btnEditZone.IsEnabled = false;
            btnDeleteZone.IsEnabled = false;
            btnCancelSaveZoneLandmark.IsEnabled = false;
            btnSaveZoneLandmark.IsEnabled = false;
            if (lvZones.SelectedItem != null)
            {
                btnAssignDevZone.IsEnabled = true;
            }
            else
            {
                btnAssignDevZone.IsEnabled = false;
            }

            btnUnassignDeviceZone.IsEnabled = false;

            lvZones.IsEnabled = true;
            lvDevices.IsEnabled = true;
            tbcMainZoneLandmark.IsEnabled = true;

            // Reselecting by ID raises the zone selection handler, which refills the form from the
            // stored zone.
            if (zoneList!=null)
            {
                
                var currentZone = zoneList.Where(zn => zn.ID == nLastSelectedZoneItem).FirstOrDefault();
                if (currentZone != null)
                {
                    lvZones.SelectedItem = currentZone;
                }
            }


            // A new empty polygon marker and empty lists replace the previous drawing, so the next
            // click starts a fresh outline.
            gmarkZone = new TMZonePolygon();
            coordspoly = new List<double>();
            polyToCreate = new List<PointLatLng>();


            ptfPolyPoint = new List<System.Drawing.PointF>();
            ptPoly = new List<System.Drawing.PointF>();
        }

        /// <summary>
        /// Starts editing the selected zone. A polygon's stored points are loaded into the drawing
        /// lists. A single-point zone instead picks up its circle marker from the map, so the
        /// zone's shapes must be on the map.
        /// </summary>
        private void h_btnEditZone_Click(object sender, RoutedEventArgs e)
        {
            btnAddZone.IsEnabled = false;
            btnDeleteZone.IsEnabled = false;


            bIsAddZone = false;
            bIsEditZone = true;
            bIsZoneMode = true;





            grpZone.IsEnabled = true;
            polyToCreate = new List<PointLatLng>();
            ptPoly = new List<System.Drawing.PointF>();
            ptfPolyPoint = new List<System.Drawing.PointF>();
            coordspoly = new List<double>();
            zoneToEdit = (Zone)(lvZones.SelectedItem);

            // For a polygon zone, gmarkZone becomes the saved outline, so later clicks extend or
            // trim it in place.
            gmarkZone = (TMZonePolygon)MainMap.Markers.Where(m => m.GetType() == typeof(TMZonePolygon) && ((TMZonePolygon)m).ZoneID == zoneToEdit.ID).FirstOrDefault();
            if (gmarkZone != null)
            {
                gmarkZone.ZoneID = zoneToEdit.ID;
            }


            var zPointsList = zonePointsList.Where(zt => zt.ZoneID == zoneToEdit.ID).OrderBy(zz => zz.ZIndex);

            if (zPointsList.Count() > 1)
            {
                foreach (var zp in zPointsList)
                {
                    PointLatLng zpoints = new PointLatLng(zp.Latitude.Value, zp.Longitude.Value);
                    polyToCreate.Add(zpoints);

                    System.Drawing.PointF pp = new System.Drawing.PointF(float.Parse(zp.Latitude.Value.ToString()), float.Parse(zp.Longitude.Value.ToString()));

                    ptPoly.Add(pp);
                    ptfPolyPoint.Add(new System.Drawing.PointF(float.Parse(zp.Latitude.Value.ToString()), float.Parse(zp.Longitude.Value.ToString())));


                    coordspoly.Add(zpoints.Lat);
                    coordspoly.Add(zpoints.Lng);
                }
            }
            else
            {
                GMapMarker gmap = MainMap.Markers.Where(m => m.Shape.GetType() == typeof(CircleZone) && ((CircleZone)m.Shape).ZoneID == zoneToEdit.ID).FirstOrDefault();
                gmarkCircle = ((CircleZone)gmap.Shape);
                // Tag is pointed at the circle's own marker so later clicks move that marker
                // rather than creating a new one.
                gmarkCircle.Tag = gmap;
            }



            tbcMainZoneLandmark.IsEnabled = false;




            // Save is enabled when the stored shape matches the selected option: at least three
            // points with the polygon option, or exactly one point with the circular option. The
            // selection handler has already set the option.
            if ((zPointsList.Count() > 2 && rdbPolygon.IsChecked.Value) || (zPointsList.Count() == 1 && rdbCircular.IsChecked.Value))
            {
                btnSaveZoneLandmark.IsEnabled = true;

            }
            else
                btnSaveZoneLandmark.IsEnabled = false;
            btnCancelSaveZoneLandmark.IsEnabled = true;
        }

        /// <summary>
        /// Opens the device picker, passing the IDs of devices already linked to the zone. Each
        /// picked device is then linked to the selected zone with the chosen zone type, and the
        /// data is reloaded. A multi-selection takes precedence over a single DevSelected. The
        /// service calls run on the UI thread.
        /// </summary>
        private void h_btnAssignZone_Click(object sender, RoutedEventArgs e)
        {
            DeviceList devList = new DeviceList();
            devList.Owner = this;
            devList.IsZoneAssignment = true;
            List<int?> filteredList;

            // Without link data from a fetch there is nothing to filter by, so the request is
            // logged and dropped.
            if (zone_dev_list == null)
            {
                objMainLogging.Error("Error occured on ZoneLandmarks.h_btnAssignZone_Click: zone device list not set.");
                return;
            }

            try
            {
                filteredList = new List<int?>();
                if (rlListZoneDevDisplay != null)
                {
                    var rlZPT = zone_dev_list.Where(d => d.ZoneID == ((Zone)lvZones.SelectedItem).ID);

                    filteredList = rlZPT.Select(d => d.DeviceID).ToList();

                    devList.FilteredDeviceIDS = filteredList;
                }

                if (devList.ShowDialog().Value)
                {
                    if (devList.DevicesSelected.Count > 0)
                    {

                        foreach (Device dev in devList.DevicesSelected)
                        {
                            // One insert is made per selected device; a failure partway through
                            // leaves the earlier links in place and goes to the catch below.
                            AssignDeviceToZone(dev.ID, ((Zone)lvZones.SelectedItem).ID, (int)devList.ZoneType);

                        }
                        bwGetZones = new BackgroundWorker();
                        bwGetZones.DoWork += new System.ComponentModel.DoWorkEventHandler(h_bwGetZones_DoWork);
                        bwGetZones.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwGetZones_RunWorkerCompleted);
                        bwGetZones.RunWorkerAsync();

                        // ClearForm runs while the reload worker is already going; the reload
                        // later rebinds the list and restores the selection.
                        ClearForm();
                        return;
                    }
                    else if (devList.DevSelected != null)
                    {
                        AssignDeviceToZone(devList.DevSelected.ID, ((Zone)lvZones.SelectedItem).ID, (int)devList.ZoneType);

                        bwGetZones = new BackgroundWorker();
                        bwGetZones.DoWork += new System.ComponentModel.DoWorkEventHandler(h_bwGetZones_DoWork);
                        bwGetZones.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwGetZones_RunWorkerCompleted);
                        bwGetZones.RunWorkerAsync();
                        ClearForm();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                objMainLogging.Error("Error occured on ZoneLandmarks.h_btnAssignZone_Click: " + ex.Message + " " + ex.StackTrace);
                MessageBox.Show("An error occured while assigning zone. Please see logs for more details.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Inserts one link row for the device and zone, with the zone type as AssignType.
        /// </summary>
        private void AssignDeviceToZone(int nDeviceID, int nZoneID, int nZoneType)
        {
            try
            {
                EndpointAddress objTCS = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objTBS = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding bindingDevice = new BasicHttpBinding();
                bindingDevice.MessageEncoding = WSMessageEncoding.Mtom;
                bindingDevice.UseDefaultWebProxy = true;
                bindingDevice.TextEncoding = Encoding.UTF8;
                bindingDevice.MaxBufferSize = 655360;
                bindingDevice.MaxReceivedMessageSize = 655360;


                Pelvotra.M1.Win.Client.MiveRio.ZoneServiceClient objZoneServiceClient = new ZoneServiceClient(binding, objTCS);

                RL_Zone_Device rlzd = new RL_Zone_Device();
                rlzd.ZoneID = nZoneID;
                rlzd.AssignType = nZoneType;
                rlzd.DeviceID = nDeviceID;


                objZoneServiceClient.InsertRLZoneDevice(rlzd);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the given link row through the zone service.
        /// </summary>
        private void UnAssignDeviceToZone(RL_Zone_Device nRLID)
        {
            try
            {
                EndpointAddress objTCS = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress objTBS = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.MessageEncoding = WSMessageEncoding.Mtom;
                binding.UseDefaultWebProxy = true;
                binding.TextEncoding = Encoding.UTF8;
                binding.MaxBufferSize = 655360;
                binding.MaxReceivedMessageSize = 655360;

                BasicHttpBinding bindingDevice = new BasicHttpBinding();
                bindingDevice.MessageEncoding = WSMessageEncoding.Mtom;
                bindingDevice.UseDefaultWebProxy = true;
                bindingDevice.TextEncoding = Encoding.UTF8;
                bindingDevice.MaxBufferSize = 655360;
                bindingDevice.MaxReceivedMessageSize = 655360;


                Pelvotra.M1.Win.Client.MiveRio.ZoneServiceClient objZoneServiceClient = new ZoneServiceClient(binding, objTCS);

                objZoneServiceClient.DeleteRLZoneDevice(nRLID);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unassign is available only while a device row is selected.
        /// </summary>
        private void h_lvDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvDevices.SelectedItem != null)
            {
                btnUnassignDeviceZone.IsEnabled = true;
            }
            else
            {
                btnUnassignDeviceZone.IsEnabled = false;
            }
        }
        /// <summary>
        /// Removes the selected device's link from the zone, then reloads and clears the form. The
        /// delete runs synchronously on the UI thread before the reload starts.
        /// </summary>
        private void h_btnUnassignDeviceZone_Click(object sender, RoutedEventArgs e)
        {
            if (lvDevices.SelectedItem != null)
            {
                UnAssignDeviceToZone(((RLZoneDeviceDisplay)lvDevices.SelectedItem).RLZoneDeviceCore);
                bwGetZones = new BackgroundWorker();
                bwGetZones.DoWork += new System.ComponentModel.DoWorkEventHandler(h_bwGetZones_DoWork);
                bwGetZones.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwGetZones_RunWorkerCompleted);
                bwGetZones.RunWorkerAsync();
                ClearForm();
            }


        }

        /// <summary>
        /// Starts adding a landmark. A movable marker with ID -1 is placed at the current map
        /// centre, at the top z index so it stays above other markers, and the user then drags or
        /// clicks it into place.
        /// </summary>
        private void h_btnAddLD_Click(object sender, RoutedEventArgs e)
        {
            bIsAddNewMarker = true;
            bIsCustomLandmarkMode = true;

            grpCustomLandmarks.IsEnabled = true;
            tbcMainZoneLandmark.IsEnabled = false;
            btnCancelSaveZoneLandmark.IsEnabled = true;

            txtPlacename.Text = string.Empty;
            txtCoordinates.Text = this.MainMap.Position.Lat.ToString() + "," + this.MainMap.Position.Lng.ToString();
            txtOtherInfo.Text = string.Empty;


            newLDMarker = new GMapMarker(MainMap.Position);
            newLDMarker.Shape = new LandmarkMarker(-1, MainMap, newLDMarker, txtPlacename.Text, txtOtherInfo.Text, true);

            newLDMarker.Offset = new Point(-15, -15);
            newLDMarker.ZIndex = Int32.MaxValue;

            MainMap.Markers.Add(newLDMarker);
        }

        /// <summary>
        /// Turns map panning back on after a landmark drag turned it off.
        /// </summary>
        private void h_MainMap_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!MainMap.CanDragMap)
            {
                MainMap.CanDragMap = true;
            }
        }

        /// <summary>
        /// Copies the info text onto the landmark marker being added or edited, so its popup text
        /// follows the typing.
        /// </summary>
        private void h_txtOtherInfo_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (bIsCustomLandmarkMode)
            {
                if (bIsAddNewMarker)
                {
                    if (newLDMarker != null)
                    {
                        ((LandmarkMarker)newLDMarker.Shape).OtherInfo = txtOtherInfo.Text;
                    }
                }
                else
                {
                    if (gmapLDMarkerToEdit != null)
                    {
                        ((LandmarkMarker)gmapLDMarkerToEdit.Shape).OtherInfo = txtOtherInfo.Text;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the place name onto the landmark marker being added or edited and enables Save
        /// only while the name is not empty. Nothing happens until a new landmark marker has been
        /// created in this window.
        /// </summary>
        private void h_txtPlaceName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (newLDMarker == null)
                return;

            if (bIsCustomLandmarkMode)
            {
                if (bIsAddNewMarker)
                {
                    ((LandmarkMarker)newLDMarker.Shape).Title = txtPlacename.Text;
                }
                else
                {
                    ((LandmarkMarker)gmapLDMarkerToEdit.Shape).Title = txtPlacename.Text;
                }


                if (txtPlacename.Text.Length > 0)
                {
                    btnSaveZoneLandmark.IsEnabled = true;
                }
                else
                {
                    btnSaveZoneLandmark.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Centres the map at zoom 15 on the selected landmark, fills its fields and enables Edit
        /// and Delete. The landmark ID is recorded in nLastSelectedLD.
        /// </summary>
        private void h_lvCustomLandmarks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvCustomLandmarks.SelectedItem != null)
            {
                btnEditLD.IsEnabled = true;
                btnDeleteLD.IsEnabled = true;
                nLastSelectedLD = ((CustomLandmark)lvCustomLandmarks.SelectedItem).ID;
                MainMap.Position = new PointLatLng(((CustomLandmark)lvCustomLandmarks.SelectedItem).Latitude.Value,
                    ((CustomLandmark)lvCustomLandmarks.SelectedItem).Longitude.Value);
                MainMap.Zoom = 15;

                txtPlacename.Text = ((CustomLandmark)lvCustomLandmarks.SelectedItem).PlaceName;
                txtOtherInfo.Text = ((CustomLandmark)lvCustomLandmarks.SelectedItem).OtherInfo;
                txtCoordinates.Text = ((CustomLandmark)lvCustomLandmarks.SelectedItem).Latitude.Value.ToString() + "," + ((CustomLandmark)lvCustomLandmarks.SelectedItem).Longitude.Value.ToString();
            }
            else
            {
                btnDeleteLD.IsEnabled = false;
                btnEditLD.IsEnabled = false;
            }
        }

        /// <summary>
        /// Starts editing the selected landmark by finding its marker on the map by ID and making
        /// it movable. The landmarks must be shown on the map for the marker to be found.
        /// </summary>
        private void h_btnEditLD_Click(object sender, RoutedEventArgs e)
        {
            bIsCustomLandmarkMode = true;
            bIsEditMarker = true;
            grpCustomLandmarks.IsEnabled = true;
            tbcMainZoneLandmark.IsEnabled = false;
            btnSaveZoneLandmark.IsEnabled = true;
            btnCancelSaveZoneLandmark.IsEnabled = true;

            gmapLDMarkerToEdit = MainMap.Markers.Where(m => m.Shape.GetType() == typeof(LandmarkMarker) && ((LandmarkMarker)m.Shape).ID == ((CustomLandmark)lvCustomLandmarks.SelectedItem).ID).FirstOrDefault();
            LandmarkMarker lm = (LandmarkMarker)gmapLDMarkerToEdit.Shape;
            lm.IsMovable = true;

        }

        /// <summary>
        /// Deletes the selected landmark through the save worker. The zone mode flag must be off
        /// for DoWork to reach the landmark branch.
        /// </summary>
        private void h_btnDeleteLD_Click(object sender, RoutedEventArgs e)
        {
            this.bIsDeleteMarker = true;
            this.bIsCustomLandmarkMode = true;

            bwSaveZone = new BackgroundWorker();
            bwSaveZone.DoWork += new System.ComponentModel.DoWorkEventHandler(h_bwSaveZone_DoWork);
            bwSaveZone.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwSaveZone_RunWorkerCompleted);
            bwSaveZone.RunWorkerAsync();
        }
       

        /// <summary>
        /// Draws every loaded zone that has points. Markers already on the map are not removed
        /// first.
        /// </summary>
        private void h_chkShowZones_Checked(object sender, RoutedEventArgs e)
        {
            if (zoneList != null)
            {
                foreach (Zone zn in zoneList)
                {
                    var zPoints = zonePointsList.Where(zt => zt.ZoneID == zn.ID).OrderBy(zz => zz.ZIndex);
                    if (zPoints != null && zPoints.Count() > 0)
                    {
                        DisplayOnMap(zn);
                    }

                }
            }
        }

        /// <summary>
        /// Hides the saved zones: it removes labels with an ID above zero, every polygon marker
        /// (including one being drawn) and saved circles. The circles are also taken out of the
        /// circles list so zoom changes stop redrawing them.
        /// </summary>
        private void h_chkShowZones_Unchecked(object sender, RoutedEventArgs e)
        {
            var poly = MainMap.Markers.ToList().Where(z => z.Shape.GetType() == typeof(ZoneMarker) && ((ZoneMarker)z.Shape).ZoneID > 0).ToList();
            var polyTemp = MainMap.Markers.ToList().Where(z => z.GetType() == typeof(TMZonePolygon)).ToList();

            for (int j = 0; j < polyTemp.Count; j++)
            {
                this.MainMap.Markers.Remove(polyTemp[j]);
            }

            for (int i = 0; i < poly.Count(); i++)
            {
                MainMap.Markers.Remove(poly[i]);
            }

            var circleTemp = MainMap.Markers.ToList().Where(z => z.Shape.GetType() == typeof(CircleZone) && ((CircleZone)z.Shape).ZoneID > 0).ToList();
            for (int k = 0; k < circleTemp.Count; k++)
            {
                circles.Remove((CircleZone)circleTemp[k].Shape);
                MainMap.Markers.Remove(circleTemp[k]);
            }
        }

        /// <summary>
        /// Draws every loaded landmark.
        /// </summary>
        private void h_chkShowLD_Checked(object sender, RoutedEventArgs e)
        {
            if (_arrCustomLandmarksList != null)
            {
                foreach (CustomLandmark ld in _arrCustomLandmarksList)
                {
                    DisplayMarkerOnMap(ld);
                }
            }
        }

        /// <summary>
        /// Removes the saved landmarks (ID above zero); a landmark still being added keeps its
        /// marker.
        /// </summary>
        private void h_chkShowLD_Unchecked(object sender, RoutedEventArgs e)
        {
            var gmarkCustLD = MainMap.Markers.ToList().Where(z => z.Shape.GetType() == typeof(LandmarkMarker) && ((LandmarkMarker)z.Shape).ID > 0).ToList();

            for (int p = 0; p < gmarkCustLD.Count(); p++)
            {
                MainMap.Markers.Remove(gmarkCustLD[p]);
            }
        }
        

        private void h_btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        /// <summary>
        /// A key press in the name box, when no operation is active, enters zone mode and locks the
        /// other controls. The TextChanged handler that follows decides the final add or edit flags
        /// from the selection and the Add button.
        /// </summary>
        private void h_txtZoneName_KeyDown(object sender, KeyEventArgs e)
        {
            // Once the Add button has set up the mode, key presses change nothing here.
            if (bIsButtonAddZPressed || bIsButtonEditZPressed)
                return;

            if (!bIsAddZone && !bIsEditZone)
            {
                if (lvZones.SelectedItem != null)
                {


                    bIsZoneMode = true;
                    bIsAddZone = true;
                    grpZone.IsEnabled = true;
                    btnCancelSaveZoneLandmark.IsEnabled = true;

                    btnAddZone.IsEnabled = false;
                    btnEditZone.IsEnabled = false;
                    btnDeleteZone.IsEnabled = false;
                    btnAssignDevZone.IsEnabled = false;
                    btnUnassignDeviceZone.IsEnabled = false;
                    lvDevices.IsEnabled = false;
                    lvZones.IsEnabled = false;
                }
                else
                {
                    bIsZoneMode = true;
                    bIsAddZone = false;
                    grpZone.IsEnabled = true;
                    btnCancelSaveZoneLandmark.IsEnabled = true;

                    btnAddZone.IsEnabled = false;
                    btnEditZone.IsEnabled = false;
                    btnDeleteZone.IsEnabled = false;
                    btnAssignDevZone.IsEnabled = false;
                    btnUnassignDeviceZone.IsEnabled = false;
                    lvDevices.IsEnabled = false;
                    lvZones.IsEnabled = false;
                    bIsEditZone = true;
                }
            }
        }

        /// <summary>
        /// Resizes the circle being drawn or edited as the radius text changes. Text that does not
        /// parse, such as an empty box, throws inside the try and is ignored, so the circle keeps
        /// its previous size.
        /// </summary>
        private void h_txtZoneRadius_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (gmarkCircle != null)
            {
                try
                {
                    gmarkCircle.Bound = Utilities.ComputeZoneCircle(double.Parse(txtZoneRadius.Text, CultureInfo.InvariantCulture), gmarkCircle.Center);
                    Utilities.UpdateCircle(gmarkCircle, MainMap);
                }
                catch
                {
                }
            }
        }

    }
}
