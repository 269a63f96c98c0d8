using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GMap.NET;
using GMap.NET.WindowsPresentation;

namespace Pelvotra.M1.Win.Client.PelvotraControl
{
    /// <summary>
    /// A named point on a map (landmark or zone centre): a pin with its title, the other info as tool tip.
    /// When movable, dragging it with the left button moves its map marker.
    /// </summary>
    public abstract class MapPointMarker : UserControl
    {
        private readonly GMapControl objMap;
        private readonly GMapMarker objMarker;
        private readonly TextBlock lblTitle = new TextBlock();
        private bool bDragging = false;

        protected MapPointMarker(GMapControl map, GMapMarker marker, string sTitle, string sOtherInfo, bool bIsMovable, Brush pinBrush)
        {
            objMap = map;
            objMarker = marker;

            StackPanel panel = new StackPanel();
            panel.Children.Add(new Ellipse { Width = 14, Height = 14, Fill = pinBrush, Stroke = Brushes.Black, StrokeThickness = 1 });
            lblTitle.FontWeight = FontWeights.Bold;
            lblTitle.HorizontalAlignment = HorizontalAlignment.Center;
            panel.Children.Add(lblTitle);
            Content = panel;

            Title = sTitle;
            OtherInfo = sOtherInfo;
            IsMovable = bIsMovable;
        }

        public string Title
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        public string OtherInfo
        {
            get { return ToolTip as string; }
            set { ToolTip = string.IsNullOrEmpty(value) ? null : value; }
        }

        public bool IsMovable { get; set; }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (IsMovable && objMap != null && objMarker != null)
            {
                bDragging = CaptureMouse();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (bDragging)
            {
                Point p = e.GetPosition(objMap);
                objMarker.Position = objMap.FromLocalToLatLng((int)p.X, (int)p.Y);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (bDragging)
            {
                bDragging = false;
                ReleaseMouseCapture();
            }
        }
    }

    /// <summary>A custom landmark on a map; ID is the landmark's, -1 while it is new.</summary>
    public class LandmarkMarker : MapPointMarker
    {
        public LandmarkMarker(int nID, GMapControl map, GMapMarker marker, string sTitle, string sOtherInfo, bool bIsMovable)
            : base(map, marker, sTitle, sOtherInfo, bIsMovable, Brushes.Orange)
        {
            ID = nID;
        }

        public int ID { get; set; }
    }

    /// <summary>The centre of a polygon zone on a map; ZoneID is the zone's, -1 while it is new.</summary>
    public class ZoneMarker : MapPointMarker
    {
        public ZoneMarker(int nZoneID, GMapControl map, GMapMarker marker, string sTitle, string sOtherInfo, bool bIsMovable)
            : base(map, marker, sTitle, sOtherInfo, bIsMovable, Brushes.SteelBlue)
        {
            ZoneID = nZoneID;
        }

        public int ZoneID { get; set; }
    }

    /// <summary>
    /// A circle zone on a map: Center and Bound (a point on its rim) are set by the caller, Tag holds its map
    /// marker; Utilities.UpdateCircle sizes it for the map's zoom.
    /// </summary>
    public class CircleZone : UserControl
    {
        private readonly Ellipse elCircle = new Ellipse();
        private readonly TextBlock lblTitle = new TextBlock();
        private Color clrMain = Colors.Red;

        public CircleZone(string sTitle)
        {
            Grid grid = new Grid();
            elCircle.StrokeThickness = 2;
            grid.Children.Add(elCircle);
            lblTitle.HorizontalAlignment = HorizontalAlignment.Center;
            lblTitle.VerticalAlignment = VerticalAlignment.Center;
            lblTitle.FontWeight = FontWeights.Bold;
            grid.Children.Add(lblTitle);
            Content = grid;

            Title = sTitle;
            MainColor = clrMain;
            ZoneID = -1;
        }

        public int ZoneID { get; set; }

        public PointLatLng Center { get; set; }

        public PointLatLng Bound { get; set; }

        public string Title
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        public Color MainColor
        {
            get { return clrMain; }
            set
            {
                clrMain = value;
                elCircle.Stroke = new SolidColorBrush(value);
                elCircle.Fill = new SolidColorBrush(Color.FromArgb(60, value.R, value.G, value.B));
            }
        }
    }

    /// <summary>
    /// A zone outline on the map (points are latitude, longitude): its centroid and whether a point lies inside.
    /// </summary>
    public class Polygon
    {
        private readonly System.Drawing.PointF[] ptPoints;

        public Polygon(System.Drawing.PointF[] points)
        {
            ptPoints = points;
        }

        /// <summary>
        /// The area centroid of an outline given as lat1, lng1, lat2, lng2, ...; null for fewer than three points or
        /// no area.
        /// </summary>
        public static double[] Compute(double[] coordinates)
        {
            int n = coordinates == null ? 0 : coordinates.Length / 2;
            if (n < 3)
            {
                return null;
            }

            double dArea = 0, dLat = 0, dLng = 0;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                double x0 = coordinates[2 * i], y0 = coordinates[2 * i + 1];
                double x1 = coordinates[2 * j], y1 = coordinates[2 * j + 1];
                double dCross = x0 * y1 - x1 * y0;
                dArea += dCross;
                dLat += (x0 + x1) * dCross;
                dLng += (y0 + y1) * dCross;
            }

            if (dArea == 0)
            {
                return null;
            }

            dArea /= 2;
            return new double[] { dLat / (6 * dArea), dLng / (6 * dArea) };
        }

        /// <summary>The mean of the outline's points.</summary>
        public System.Drawing.PointF FindCentroid()
        {
            float x = 0, y = 0;
            if (ptPoints == null || ptPoints.Length == 0)
            {
                return new System.Drawing.PointF();
            }

            foreach (System.Drawing.PointF p in ptPoints)
            {
                x += p.X;
                y += p.Y;
            }
            return new System.Drawing.PointF(x / ptPoints.Length, y / ptPoints.Length);
        }

        public bool FindPoint(double dLatitude, double dLongitude)
        {
            return new Pelvotra.M1.Core.Polygon(ptPoints).PointInPolygon((float)dLatitude, (float)dLongitude);
        }
    }
}
