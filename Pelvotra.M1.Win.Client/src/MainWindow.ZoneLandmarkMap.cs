/*
 * Shows and hides zones and landmarks on two GMap controls, MainMap and MainMap_LiveTrack, and
 * loads the zone, zone point, device and landmark data behind them from WCF services.
 * StartGetZoneLD runs FetchZoneData and then FetchLDData on a BackgroundWorker. Those methods fill
 * the shared fields zoneList, zonePointList, zone_dev_list, zoneDevice, ldList and nAccessibleLD,
 * which the display methods later read. A zone with two or more points is drawn as a
 * half-transparent polygon with a separate label marker, and a zone with exactly one point is
 * drawn as a circle of its radius. Landmarks get a marker on each map only when their ID is in
 * nAccessibleLD, and unchecking removes every landmark marker with a positive ID from both maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.IO;
using System.ServiceModel;

// Pelvotra M1
using Pelvotra.M1.Win.Client.MiveRio;
using Pelvotra.M1.Core;
using Pelvotra.M1.Security;

//WPF Controls
using System.Windows.Controls.Primitives;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Xml.Linq;

using Xceed.Wpf.Toolkit;

using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using System.Windows.Media.TextFormatting;
using System.Drawing;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Main Control
        // Show LDs
        private void h_chkShowLD_Checked(object sender, RoutedEventArgs e)
        {
            // The flag is read from StaticFields.ViewLD, not from the checkbox that raised the
            // event, and both handlers set it the same way.
            this.bShowLD = StaticFields.ViewLD;

            // show LD on the main map
            if (ldList != null)
            {
                // Nothing is drawn until FetchLDData has filled ldList; that method also fills
                // nAccessibleLD, which every landmark is checked against here.
                foreach (Pelvotra.M1.Core.CustomLandmark objLD in ldList)
                {
                    // Contains on an int array is a linear scan, so the work grows with landmark
                    // count times accessible ID count.
                    if (nAccessibleLD.Contains(objLD.ID))
                    {
                        // One marker is added to each map per accessible landmark; neither add
                        // checks for a marker already showing that landmark.
                        DisplayLDMarkerOnMap(objLD);

                        DisplayLDMarkerOnMapLiveTrack(objLD); // LiveTrack
                    }
                }
            }
        }

        // Hide LDs
        private void h_chkShowLD_Unchecked(object sender, RoutedEventArgs e)
        {

            this.bShowLD = StaticFields.ViewLD;


            // Matching uses the exact runtime type, so subclasses of LandmarkMarker are not
            // removed. Markers with ID 0 or less are also left in place. ToList takes a snapshot
            // so the loops below can remove from Markers without changing a collection that is
            // still being enumerated.
            var listVehicles = this.MainMap.Markers.Where(z => z.Shape.GetType() == typeof(PelvotraControl.LandmarkMarker) && ((PelvotraControl.LandmarkMarker)z.Shape).ID > 0).ToList();

            var listVehicles_Track = this.MainMap_LiveTrack.Markers.Where(z => z.Shape.GetType() == typeof(PelvotraControl.LandmarkMarker) && ((PelvotraControl.LandmarkMarker)z.Shape).ID > 0).ToList();

            for (int i = 0; i < listVehicles.Count(); i++)
            {
                this.MainMap.Markers.Remove(listVehicles[i]);
            }

            for (int i = 0; i < listVehicles_Track.Count(); i++)
            {
                // The live-track map is cleared the same way, from its own snapshot.
                this.MainMap_LiveTrack.Markers.Remove(listVehicles_Track[i]);
            }

        }

        // Zone Region 

        private void DisplayZoneOnMap(Pelvotra.M1.Core.Zone zn)
        {

            // The polygon marker gets one vertex for each zone point in the loop below and is
            // added to MainMap even if it never gets a shape.
            TMZonePolygon polyObserve = new TMZonePolygon();

            string[] colorRGB;
            System.Windows.Media.Color color;
            // ZoneColor is read as decimal "R,G,B", e.g. "255,128,0" gives FromRgb(255,128,0).
            // Empty entries are dropped, so "255,,128,0" parses the same way. Fewer than three
            // parts, or a part above 255 or not a number, throws, and a null ZoneColor gives red.
            if (zn.ZoneColor != null)
            {
                colorRGB = zn.ZoneColor.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);//Red,Green,Blue
                color = System.Windows.Media.Color.FromRgb(byte.Parse(colorRGB[0]), byte.Parse(colorRGB[1]), byte.Parse(colorRGB[2]));
            }
            else
            {
                color = System.Windows.Media.Colors.Red;
            }


            // Three views of the same vertices: p holds float PointF with latitude as X and
            // longitude as Y for the Polygon helper, points holds PointLatLng for the map, and
            // pointcheck is the flat sequence lat0, lng0, lat1, lng1 for Polygon.Compute.
            List<PointF> p = new List<PointF>();
            List<PointLatLng> points = new List<PointLatLng>();
            List<double> pointcheck = new List<double>();

            // Ordering by ZIndex fixes the vertex order of the outline. The query is deferred, so
            // each Count() call and the foreach filter zonePointList again.
            var zpoints = zonePointList.Where(zt => zt.ZoneID == zn.ID).OrderBy(zz => zz.ZIndex); ;
            // Two or more points draw a polygon and exactly one draws a circle. With no points
            // nothing is added, but the zoom round trip at the end still runs.
            if (zpoints.Count() > 1)
            {
                foreach (ZonePoint zpoint in zpoints)
                {
                    PointLatLng pp = new PointLatLng();
                    // The casts throw if a zone point has a null latitude or longitude.
                    pp.Lat = (double)zpoint.Latitude;
                    pp.Lng = (double)zpoint.Longitude;
                    points.Add(pp);

                    pointcheck.Add((double)zpoint.Latitude);
                    pointcheck.Add((double)zpoint.Longitude);

                    // The string round trip narrows each coordinate to float, about seven
                    // significant digits. It uses the current culture for both ToString and Parse.
                    p.Add(new PointF(float.Parse(zpoint.Latitude.ToString()), float.Parse(zpoint.Longitude.ToString())));
                    polyObserve.Polygon.Add(pp);
                    // The shape is rebuilt after every added vertex, so after the loop it reflects
                    // the whole outline.
                    polyObserve.RegeneratePolygonShape(this.MainMap);
                }

                // If no shape was produced, the colour, ZoneID and Position stay unset, but the
                // marker is still added below.
                if (polyObserve.Shape != null)
                {
                    polyObserve.ZIndex = 1;
                    ((System.Windows.Shapes.Path)polyObserve.Shape).Stroke = new SolidColorBrush(color);
                    ((System.Windows.Shapes.Path)polyObserve.Shape).Fill = new SolidColorBrush(color);
                    ((System.Windows.Shapes.Path)polyObserve.Shape).Fill.Opacity = 0.5;
                    polyObserve.ZoneID = zn.ID; //To give this polygon associated marker
                    // The polygon marker is anchored at the first vertex.
                    polyObserve.Position = points[0];
                }
                // Compute gets the flat lat/lng array and its result is read as a [lat, lng] pair,
                // or null.
                double[] centr = PelvotraControl.Polygon.Compute(pointcheck.ToArray());

                this.MainMap.Markers.Add(polyObserve);

                PointLatLng point_pg = new PointLatLng();
                // If Compute returned null, point_pg stays at latitude 0, longitude 0 and is
                // tested below as a candidate like any other point.
                if (centr != null)
                {
                    point_pg.Lat = centr[0];
                    point_pg.Lng = centr[1];
                }

                // Builds a second candidate label position with FindCentroid on the float copy of
                // the outline. FindPoint then tests each candidate against that outline.
                PelvotraControl.Polygon pp_pg = new PelvotraControl.Polygon(p.ToArray());
                System.Drawing.PointF pcheck = pp_pg.FindCentroid();
                bool isInside_pg = pp_pg.FindPoint(point_pg.Lat, point_pg.Lng);
                bool isInside_ct = pp_pg.FindPoint(double.Parse(pcheck.X.ToString()), double.Parse(pcheck.Y.ToString()));

                // The label goes at the Compute point if it lies inside, else at the FindCentroid
                // point if that lies inside, else at the first vertex in the branch below.
                if (isInside_pg || isInside_ct)
                {
                    PointLatLng plzoneRun = new PointLatLng();
                    if (isInside_pg)
                    {
                        plzoneRun.Lat = point_pg.Lat;
                        plzoneRun.Lng = point_pg.Lng;
                    }
                    else
                    {
                        // The float centroid is widened back to double through strings, which
                        // keeps its float precision.
                        plzoneRun.Lat = double.Parse(pcheck.X.ToString());
                        plzoneRun.Lng = double.Parse(pcheck.Y.ToString());
                    }

                    GMapMarker markerzonepg2 = new GMapMarker(plzoneRun);
                    markerzonepg2.ZIndex = 0;
                    string zoneimagePath = string.Empty;
                    BitmapImage zoneimage = new BitmapImage(new Uri("pack://siteoforigin:,,," + "/images/report_icons/" + "zone.png"));

                    // The ZoneMarker gets the zone name and description as its text, and ZoneID is
                    // also set on it so it can be matched to the polygon with the same ZoneID.
                    markerzonepg2.Shape = new PelvotraControl.ZoneMarker(zn.ID, this.MainMap, markerzonepg2, zn.ZoneName, zn.ZoneDescription, false);
                    ((PelvotraControl.ZoneMarker)markerzonepg2.Shape).ZoneID = zn.ID;
                    if (!this.MainMap.Markers.Contains(markerzonepg2))
                    {
                        this.MainMap.Markers.Add(markerzonepg2);
                    }
                }
                else
                {
                    // Neither candidate was inside the outline, so the label is placed on the
                    // first vertex.
                    GMapMarker markerzone = new GMapMarker(points[0]);
                    markerzone.ZIndex = 0;
                    string zoneimagePath = string.Empty;
                    BitmapImage zoneimage = new BitmapImage(new Uri("pack://siteoforigin:,,," + "/images/report_icons/" + "zone.png"));

                    markerzone.Shape = new PelvotraControl.ZoneMarker(zn.ID, this.MainMap, markerzone, zn.ZoneName, zn.ZoneDescription, false);
                    ((PelvotraControl.ZoneMarker)markerzone.Shape).ZoneID = zn.ID;
                    if (!this.MainMap.Markers.Contains(markerzone))
                    {
                        this.MainMap.Markers.Add(markerzone);
                    }
                }
            }
            else if (zpoints.Count() == 1)
            {

                if (zn.ZoneColor != null)
                {
                    colorRGB = zn.ZoneColor.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);//Red,Green,Blue
                    color = System.Windows.Media.Color.FromRgb(byte.Parse(colorRGB[0]), byte.Parse(colorRGB[1]), byte.Parse(colorRGB[2]));
                }
                else
                {
                    color = System.Windows.Media.Colors.Red;
                }

                // The single zone point is the circle's centre. The .Value reads throw if the
                // latitude, longitude or ZoneRadius is null.
                Pelvotra.M1.Core.ZonePoint objZP = zpoints.FirstOrDefault();
                PointLatLng pt = new PointLatLng(objZP.Latitude.Value, objZP.Longitude.Value);
                // ComputeZoneCircle turns the radius and centre into the PointLatLng kept as
                // circle.Bound, alongside Center.
                PointLatLng bound = Utilities.ComputeZoneCircle(zn.ZoneRadius.Value, pt);

                GMapMarker markerzone = new GMapMarker(pt);

                PelvotraControl.CircleZone circle = new PelvotraControl.CircleZone(zn.ZoneName);
                circle.ZoneID = zn.ID;
                circle.MainColor = color;
                circle.Center = pt;
                circle.Bound = bound;
                // Tag links the circle back to the marker that carries it.
                circle.Tag = markerzone;
                // With hit testing off, mouse input passes through the circle to whatever lies
                // beneath it on the map.
                circle.IsHitTestVisible = false;

                markerzone.Shape = circle;
                // The circle is also kept in the circles list, apart from the map's Markers
                // collection.
                circles.Add(circle);
                this.MainMap.Markers.Add(markerzone);
            }

            // The net zoom is unchanged. The round trip makes the map go through its zoom-change
            // handling once more after the new markers were added.
            this.MainMap.Zoom += 1;
            this.MainMap.Zoom -= 1;
        }

        // Display Zone on MainMap_LiveTrack through the dispatcher
        private void DisplayZoneOnMapLiveTrackDispatcher(Pelvotra.M1.Core.Zone zn)
        {
            // Invoke is synchronous, so a worker thread calling this blocks until the zone is
            // drawn on the UI thread, which owns the map's marker collection.
            this.Dispatcher.Invoke(new Action(() =>
            {
                DisplayZoneOnMapLiveTrack(zn);
            }), null);
        }

        // Display Zone on MainMap_LiveTrack
        private void DisplayZoneOnMapLiveTrack(Pelvotra.M1.Core.Zone zn)
        {

            // Same steps as DisplayZoneOnMap, but aimed at MainMap_LiveTrack: the outline is
            // regenerated against the live-track map, markers go into its collection, and circles
            // are kept in circleLiveTrack.
            TMZonePolygon polyObserve = new TMZonePolygon();

            string[] colorRGB;
            System.Windows.Media.Color color;
            if (zn.ZoneColor != null)
            {
                colorRGB = zn.ZoneColor.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);//Red,Green,Blue
                color = System.Windows.Media.Color.FromRgb(byte.Parse(colorRGB[0]), byte.Parse(colorRGB[1]), byte.Parse(colorRGB[2]));
            }
            else
            {
                color = System.Windows.Media.Colors.Red;
            }


            List<PointF> p = new List<PointF>();
            List<PointLatLng> points = new List<PointLatLng>();
            List<double> pointcheck = new List<double>();

            var zpoints = zonePointList.Where(zt => zt.ZoneID == zn.ID).OrderBy(zz => zz.ZIndex); ;
            if (zpoints.Count() > 1)
            {
                foreach (ZonePoint zpoint in zpoints)
                {
                    PointLatLng pp = new PointLatLng();
                    pp.Lat = (double)zpoint.Latitude;
                    pp.Lng = (double)zpoint.Longitude;
                    points.Add(pp);

                    pointcheck.Add((double)zpoint.Latitude);
                    pointcheck.Add((double)zpoint.Longitude);

                    p.Add(new PointF(float.Parse(zpoint.Latitude.ToString()), float.Parse(zpoint.Longitude.ToString())));

                    polyObserve.Polygon.Add(pp);
                    // The shape is regenerated against MainMap_LiveTrack, the map the marker is
                    // added to.
                    polyObserve.RegeneratePolygonShape(this.MainMap_LiveTrack);
                }

                if (polyObserve.Shape != null)
                {
                    polyObserve.ZIndex = 1;
                    ((System.Windows.Shapes.Path)polyObserve.Shape).Stroke = new SolidColorBrush(color);
                    ((System.Windows.Shapes.Path)polyObserve.Shape).Fill = new SolidColorBrush(color);
                    ((System.Windows.Shapes.Path)polyObserve.Shape).Fill.Opacity = 0.5;
                    polyObserve.ZoneID = zn.ID; //To give this polygon associated marker
                    polyObserve.Position = points[0];
                }

                double[] centr = PelvotraControl.Polygon.Compute(pointcheck.ToArray());


                this.MainMap_LiveTrack.Markers.Add(polyObserve);


                PointLatLng point_pg = new PointLatLng();
                if (centr != null)
                {
                    point_pg.Lat = centr[0];
                    point_pg.Lng = centr[1];

                }

                // Label placement follows the same order as on the main map: the Compute point,
                // then the FindCentroid point, then the first vertex.
                PelvotraControl.Polygon pp_pg = new PelvotraControl.Polygon(p.ToArray());
                System.Drawing.PointF pcheck = pp_pg.FindCentroid();
                bool isInside_pg = pp_pg.FindPoint(point_pg.Lat, point_pg.Lng);
                bool isInside_ct = pp_pg.FindPoint(double.Parse(pcheck.X.ToString()), double.Parse(pcheck.Y.ToString()));

                if (isInside_pg || isInside_ct)
                {

                    PointLatLng plzoneRun = new PointLatLng();
                    if (isInside_pg)
                    {
                        plzoneRun.Lat = point_pg.Lat;
                        plzoneRun.Lng = point_pg.Lng;
                    }
                    else
                    {

                        plzoneRun.Lat = double.Parse(pcheck.X.ToString());
                        plzoneRun.Lng = double.Parse(pcheck.Y.ToString());
                    }

                    GMapMarker markerzonepg2 = new GMapMarker(plzoneRun);
                    markerzonepg2.ZIndex = 0;
                    string zoneimagePath = string.Empty;
                    BitmapImage zoneimage = new BitmapImage(new Uri("pack://siteoforigin:,,," + "/images/report_icons/" + "zone.png"));

                    // The ZoneMarker is constructed with MainMap as its map argument, while the
                    // marker itself is added to MainMap_LiveTrack.
                    markerzonepg2.Shape = new PelvotraControl.ZoneMarker(zn.ID, this.MainMap, markerzonepg2, zn.ZoneName, zn.ZoneDescription, false);
                    ((PelvotraControl.ZoneMarker)markerzonepg2.Shape).ZoneID = zn.ID;
                    if (!this.MainMap_LiveTrack.Markers.Contains(markerzonepg2))
                    {

                        this.MainMap_LiveTrack.Markers.Add(markerzonepg2);
                    }
                }
                else
                {
                    GMapMarker markerzone = new GMapMarker(points[0]);
                    markerzone.ZIndex = 0;
                    string zoneimagePath = string.Empty;
                    BitmapImage zoneimage = new BitmapImage(new Uri("pack://siteoforigin:,,," + "/images/report_icons/" + "zone.png"));

                    markerzone.Shape = new PelvotraControl.ZoneMarker(zn.ID, this.MainMap, markerzone, zn.ZoneName, zn.ZoneDescription, false);
                    ((PelvotraControl.ZoneMarker)markerzone.Shape).ZoneID = zn.ID;
                    if (!this.MainMap_LiveTrack.Markers.Contains(markerzone))
                    {

                        this.MainMap_LiveTrack.Markers.Add(markerzone);
                    }
                }
            }
            else if (zpoints.Count() == 1)
            {
                if (zn.ZoneColor != null)
                {
                    colorRGB = zn.ZoneColor.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);//Red,Green,Blue
                    color = System.Windows.Media.Color.FromRgb(byte.Parse(colorRGB[0]), byte.Parse(colorRGB[1]), byte.Parse(colorRGB[2]));
                }
                else
                {
                    color = System.Windows.Media.Colors.Red;
                }

                Pelvotra.M1.Core.ZonePoint objZP = zpoints.FirstOrDefault();
                // Same .Value reads as on the main map; a null latitude, longitude or radius
                // throws.
                PointLatLng pt = new PointLatLng((double)objZP.Latitude.Value, (double)objZP.Longitude.Value);
                PointLatLng bound = Utilities.ComputeZoneCircle(zn.ZoneRadius.Value, pt);

                GMapMarker markerzone = new GMapMarker(pt);

                PelvotraControl.CircleZone circle = new PelvotraControl.CircleZone(zn.ZoneName);
                circle.ZoneID = zn.ID;

                circle.MainColor = color;
                circle.Center = pt;
                circle.Bound = bound;
                circle.Tag = markerzone;
                circle.IsHitTestVisible = false;

                markerzone.Shape = circle;

                // Live-track circles are collected separately from the main map's circles list.
                circleLiveTrack.Add(circle);

                this.MainMap_LiveTrack.Markers.Add(markerzone);
            }
            // Same zoom round trip as on the main map, on the live-track map.
            this.MainMap_LiveTrack.Zoom += 1;
            this.MainMap_LiveTrack.Zoom -= 1;
        }

        /// <summary>
        /// The handler does nothing with the collection change.
        /// </summary>
        private void h_Markers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

        }
        #endregion

        #region Landmark Region
        /// <summary>
        /// Draws a landmark on MainMap. The .Value reads throw if the landmark has no latitude or
        /// longitude.
        /// </summary>
        private void DisplayLDMarkerOnMap(Pelvotra.M1.Core.CustomLandmark ld)
        {
            PointLatLng pt = new PointLatLng(ld.Latitude.Value, ld.Longitude.Value);

            GMapMarker markerLD = new GMapMarker(pt);

            markerLD.Shape = new PelvotraControl.LandmarkMarker(ld.ID, this.MainMap, markerLD, ld.PlaceName, ld.OtherInfo, false);
            // The offset moves the shape 15 px left and 15 px up, so the shape's point (15,15)
            // sits on the coordinate.
            markerLD.Offset = new System.Windows.Point(-15, -15);

            this.MainMap.Markers.Add(markerLD);
        }

        /// <summary>
        /// Same marker as DisplayLDMarkerOnMap, including MainMap as the LandmarkMarker's map
        /// argument, but added to MainMap_LiveTrack.
        /// </summary>
        private void DisplayLDMarkerOnMapLiveTrack(Pelvotra.M1.Core.CustomLandmark ld)
        {
            PointLatLng pt = new PointLatLng(ld.Latitude.Value, ld.Longitude.Value);

            GMapMarker markerLD = new GMapMarker(pt);

            markerLD.Shape = new PelvotraControl.LandmarkMarker(ld.ID, this.MainMap, markerLD, ld.PlaceName, ld.OtherInfo, false);
            markerLD.Offset = new System.Windows.Point(-15, -15);

            this.MainMap_LiveTrack.Markers.Add(markerLD);
        }
        #endregion

        #region Fetch All Zones and LDs

        #region Single call version
        /// <summary>
        /// Runs on the BackgroundWorker thread, so it only fills fields and touches no map. Both
        /// clients share one binding and the core endpoint. That binding has 30-minute open, send
        /// and receive timeouts, MTOM encoding and Int32.MaxValue size and array limits, so large
        /// zone point pages are accepted.
        /// </summary>
        private void FetchZoneData()
        {
            ZoneServiceClient clientZone = null;
            DeviceServiceClient clientDevice = null;
            try
            {
                // Service connections
                EndpointAddress endpointCore = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress endpoingBusinsess = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding basict = new BasicHttpBinding();
                basict.OpenTimeout = new TimeSpan(0, 30, 0);
                basict.ReceiveTimeout = new TimeSpan(0, 30, 0);
                basict.SendTimeout = new TimeSpan(0, 30, 0);
                basict.MessageEncoding = WSMessageEncoding.Mtom;
                basict.UseDefaultWebProxy = true;
                basict.TextEncoding = System.Text.Encoding.UTF8;
                basict.MaxBufferSize = Int32.MaxValue;
                basict.MaxReceivedMessageSize = Int32.MaxValue;
                basict.ReaderQuotas.MaxArrayLength = Int32.MaxValue;

                BasicHttpBinding bindingLarge = new BasicHttpBinding();

                bindingLarge.OpenTimeout = new TimeSpan(0, 30, 0);
                bindingLarge.ReceiveTimeout = new TimeSpan(0, 30, 0);
                bindingLarge.SendTimeout = new TimeSpan(0, 30, 0);
                bindingLarge.MessageEncoding = WSMessageEncoding.Mtom;
                bindingLarge.UseDefaultWebProxy = true;
                bindingLarge.TextEncoding = System.Text.Encoding.UTF8;
                bindingLarge.MaxBufferSize = Int32.MaxValue;
                bindingLarge.MaxReceivedMessageSize = Int32.MaxValue;
                bindingLarge.ReaderQuotas.MaxArrayLength = Int32.MaxValue;

                clientZone = new ZoneServiceClient(basict, endpointCore);// host address of the ZoneServiceModel
                clientDevice = new DeviceServiceClient(basict, endpointCore); // host address of the DeviceServiceModel

                // Only zones returned for the logged-in user are loaded; they are narrowed to
                // device-linked zones further down.
                zoneListTemp = clientZone.GetZones(StaticFields.LoggedUser.User_ID).ToList();
                // Relation rows pair a ZoneID with a DeviceID and are used to keep only zones tied
                // to known devices.
                zone_dev_list = clientZone.GetRLZoneDevice();

                // Get the zone points in pages
                try
                {
                    List<ZonePoint> zpLst = new List<ZonePoint>();
                    int zpTotalCount = 0;
                    // Pages of 4000 are fetched until a page comes back short. For example, 9000
                    // points arrive as 4000, 4000 and 1000, and the short page ends the loop. With
                    // exactly 8000, a third request returns 0 rows and ends it.
                    int zpfetchSize = 4000;
                    int zpIndex = 0;
                    do
                    {
                        var zponepage = clientZone.GetZonePointsPaged(zpIndex, zpfetchSize).ToList();
                        if (zponepage == null)
                        {
                            break;
                        }
                        // The next offset moves by the page size, not by the rows received, which
                        // is the same value for every full page.
                        zpIndex += zpfetchSize;
                        zpTotalCount = zponepage.Count();
                        zpLst.AddRange(zponepage);
                    } while (zpTotalCount >= zpfetchSize);
                    zonePointList = zpLst.ToArray();
                }
                catch (System.ServiceModel.ActionNotSupportedException e)
                {
                    zonePointList = clientZone.GetAllZonePoints();
                }
                
                // Devices already cached in StaticFields are reused. Otherwise they are fetched
                // for the logged-in user at the current time.
                if (StaticFields.CacheKnownDevs.ToArray().Length > 0)
                { 
                    zoneDevice = StaticFields.CacheKnownDevs.ToArray();                    
                }
                else
                {
                    zoneDevice = clientDevice.GetAllDevices(StaticFields.LoggedUser.User_ID, DateTime.Now);
                }

                int[] arrDeviceIds = zoneDevice.Select(dv => dv.ID).ToArray();
                // Collects the zones linked to any known device; a relation row with a null
                // DeviceID throws. For devices 3 and 7 with links (zone 1, device 3) and (zone 2,
                // device 9), only zone 1 is kept. If no zone is linked to any known device, the
                // filter is skipped and every zone stays.
                int?[] idsZoneToRetain = zone_dev_list.Where(znRL => arrDeviceIds.Contains(znRL.DeviceID.Value)).Select(znRL => znRL.ZoneID).ToArray();

                // keep only the zones associated with the devices
                if (idsZoneToRetain != null && idsZoneToRetain.Length > 0)
                    zoneListTemp.RemoveAll(z => !idsZoneToRetain.Contains(z.ID));

                // zoneList is replaced only after the fetch and the filtering succeed.
                zoneList = zoneListTemp.ToArray();
                clientZone.Close();
                clientDevice.Close();
            }
            catch (Exception ex)
            {
                // Abort rather than Close tears the channels down without a graceful close after a
                // failure. Rethrowing stops FetchLDData from running, and the BackgroundWorker
                // then reports the exception to RunWorkerCompleted.
                if (clientZone != null) clientZone.Abort();
                if (clientDevice != null) clientDevice.Abort();
                objMainLogging.Error("An error occurred at MainWindow.FetchZoneData. " + ex.Message);
                throw ex;
            }
        }
        #endregion
        #endregion

        #region Paged data retrieval
        /// <summary>
        /// Loads all landmarks and the IDs of those accessible to the displayed devices. This
        /// binding sets no timeouts, so the WCF defaults apply, and it does not raise the reader
        /// array quota.
        /// </summary>
        private void FetchLDData()
        {
            CustomLandmarkClient clientLandmark = null;
            try
            {
                // Service connections
                EndpointAddress endpointCore = new EndpointAddress(StaticFields.ServiceCoreHostAddress);
                EndpointAddress endpoingBusinsess = new EndpointAddress(StaticFields.ServiceBusinessHostAddress);

                BasicHttpBinding basict = new BasicHttpBinding();

                basict.MessageEncoding = WSMessageEncoding.Mtom;
                basict.UseDefaultWebProxy = true;
                basict.TextEncoding = System.Text.Encoding.UTF8;
                basict.MaxBufferSize = Int32.MaxValue;
                basict.MaxReceivedMessageSize = Int32.MaxValue;

                BasicHttpBinding bindingLarge = new BasicHttpBinding();

                bindingLarge.MessageEncoding = WSMessageEncoding.Mtom;
                bindingLarge.UseDefaultWebProxy = true;
                bindingLarge.TextEncoding = System.Text.Encoding.UTF8;
                bindingLarge.MaxBufferSize = Int32.MaxValue;
                bindingLarge.MaxReceivedMessageSize = Int32.MaxValue;

                clientLandmark = new CustomLandmarkClient(basict, endpointCore); // host address of the CustomLandmarkServiceModel
         
                // The full landmark list is stored before access is resolved. h_chkShowLD_Checked
                // filters it later against nAccessibleLD.
                this.ldList = clientLandmark.GetCustomLandmarks();
                List<int> lstIntDevIds = devAssignedDisplayList.Select(d => d.ID).ToList<int>();
                List<int> lstIntAccessLD = new List<int>();

                // fetch the accessible LDs for the devices in chunks
                if (lstIntDevIds != null)
                {
                    int ldfetchIndex = 0;
                    // Device IDs are sent in chunks of 1000. For example, 2500 devices go as 1000,
                    // 1000 and 500, and the short chunk ends the loop. With exactly 1000 devices,
                    // a second pass takes 0 IDs and makes no call.
                    int ldfetchSizeChunk = 1000;
                    int ldfetchSizeChunkCount = 0;
                    do
                    {
                        int[] arrIntDevices = lstIntDevIds.Skip(ldfetchIndex * ldfetchSizeChunk).Take(ldfetchSizeChunk).ToArray();
                        ldfetchIndex++;
                        ldfetchSizeChunkCount = arrIntDevices.Length;
                        if (ldfetchSizeChunkCount > 0)
                        {
                            var ldDeviceList =  FetchLDDataDeviceIds(arrIntDevices, clientLandmark);
                            lstIntAccessLD.AddRange(ldDeviceList);
                        }
                    } while (ldfetchSizeChunkCount >= ldfetchSizeChunk);
                }                
                // One landmark can be accessible through devices in different chunks, so IDs are
                // deduplicated across chunks.
                lstIntAccessLD = lstIntAccessLD.Distinct().ToList();
                nAccessibleLD = lstIntAccessLD.ToArray();
                clientLandmark.Close();
            }
            catch (Exception ex)
            {
                if (clientLandmark != null) clientLandmark.Abort();
                // Logs the failure and rethrows after aborting the client; the BackgroundWorker
                // passes the exception on as its error.
                objMainLogging.Error("An error occurred at MainWindow.FetchLDData. " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the IDs of the LDs accessible to the given devices, page by page.
        /// </summary>
        private List<int> FetchLDDataDeviceIds(int[] deviceIDs, CustomLandmarkClient ldService)
        {
            // Pages of 2000 IDs are requested until a page comes back short, in the same way as
            // the zone point paging. Other exceptions go to FetchLDData's handler.
            List<int> ldListIds = new List<int>();
            try
            {
                int ldTotalCountUser = 0;
                int ldFetchMaxSize = 2000;
                int ldFetchCurrentIndex = 0;
                do
                {
                    var accLD = ldService.GetAccessibleLDsPaged(deviceIDs, ldFetchCurrentIndex, ldFetchMaxSize);
                    if (accLD == null)
                    {
                        break;
                    }
                    ldFetchCurrentIndex += ldFetchMaxSize;
                    ldTotalCountUser = accLD.Count();
                    ldListIds.AddRange(accLD);
                } while (ldTotalCountUser >= ldFetchMaxSize);
                ldListIds = ldListIds.Distinct().ToList();
            }
            catch (System.ServiceModel.ActionNotSupportedException e)
            {
                ldListIds = ldService.GetAccessibleLDs(deviceIDs).ToList();
            }
            return ldListIds;
        }
        #endregion

        #region Async Hook
        private void StartGetZoneLD()
        {
            // A new worker is created on each call. Its completion handler runs on the thread that
            // started it when that thread has a WPF dispatcher.
            bwGetZones = new BackgroundWorker();

            bwGetZones.DoWork += new DoWorkEventHandler(h_bwGetZones_DoWork);
            bwGetZones.RunWorkerCompleted += new RunWorkerCompletedEventHandler(h_bwGetZones_RunWorkerCompleted);

            bwGetZones.RunWorkerAsync();
        }
        #endregion

        #region Background Threads, Workers and Events
        /// <summary>
        /// Zones load before landmarks, and an exception in FetchZoneData skips FetchLDData
        /// entirely.
        /// </summary>
        private void h_bwGetZones_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            FetchZoneData();

            FetchLDData();
        }
        #endregion

        #region Refresh data
        public void RefreshPelvotraList()
        {
            // The two lists are processed in this fixed order.
            ProcessPelvotraList();
            ProcessAssetList();
        }
        #endregion

        #region Menu Tool Strip Hooks

        #region View MenuItem

        private void mnuWelcome_Click(object sender, RoutedEventArgs e)
        {
            // The welcome window gets this window's resources so shared styles resolve, and a back
            // reference through MainWin. Show opens it without blocking this window.
            WelcomeWindow window = new WelcomeWindow();
            window.Resources = this.Resources;
            window.MainWin = this;
            window.Show();
        }
        #endregion
        #endregion
    }
}
