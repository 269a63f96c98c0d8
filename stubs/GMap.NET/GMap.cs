// Stand-in for GMap.NET (core types and WindowsPresentation control): the members the client calls,
// keeping positions, markers, zoom and the tile-access mode; it draws no tiles (no network here).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GMap.NET.MapProviders;

namespace GMap.NET
{
    public enum AccessMode { ServerOnly, ServerAndCache, CacheOnly }

    public delegate void MapZoomChanged();

    public struct PointLatLng
    {
        public static readonly PointLatLng Empty = new PointLatLng();
        public PointLatLng(double lat, double lng) { Lat = lat; Lng = lng; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        /// <summary>
        /// A point at latitude 0, longitude 0 counts as empty in this stub, unlike GMap.NET, where
        /// any point made with the constructor is not empty.
        /// </summary>
        public bool IsEmpty => Lat == 0 && Lng == 0;
        public override string ToString() => "{Lat=" + Lat + ",Lng=" + Lng + "}";
    }

    public struct RectLatLng
    {
        public static readonly RectLatLng Empty = new RectLatLng();
        public RectLatLng(double lat, double lng, double widthLng, double heightLat) { Lat = lat; Lng = lng; WidthLng = widthLng; HeightLat = heightLat; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public double WidthLng { get; set; }
        public double HeightLat { get; set; }
        /// <summary>
        /// Emptiness comes from size alone here, so FromLTRB of a single point is empty; in
        /// GMap.NET a rectangle made with the constructor is not empty even at zero size.
        /// </summary>
        public bool IsEmpty => WidthLng == 0 && HeightLat == 0;
        public static RectLatLng FromLTRB(double left, double top, double right, double bottom) => new RectLatLng(top, left, right - left, top - bottom);
    }

    public class MapRoute
    {
        public readonly List<PointLatLng> Points = new List<PointLatLng>();
        public MapRoute(IEnumerable<PointLatLng> points, string name) { Points.AddRange(points); Name = name; }
        public string Name { get; set; }
    }

    public class GMaps
    {
        public static readonly GMaps Instance = new GMaps();
        public AccessMode Mode { get; set; } = AccessMode.ServerAndCache;
    }
}

namespace GMap.NET.MapProviders
{
    public abstract class GMapProvider
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public override string ToString() => Name;
        public override bool Equals(object obj) => obj is GMapProvider p && p.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
    }

    public abstract class NamedProvider<T> : GMapProvider where T : NamedProvider<T>, new()
    {
        public static readonly T Instance = new T();
    }

    public class OpenStreetMapProvider : NamedProvider<OpenStreetMapProvider>
    {
        public override Guid Id => new Guid("0521335C-92EC-47A8-98A5-6FD333DDA9C0");
        public override string Name => "OpenStreetMap";
    }
    public class GoogleMapProvider : NamedProvider<GoogleMapProvider>
    {
        public override Guid Id => new Guid("D7287DA0-A7FF-405F-8166-B6BAF26D066C");
        public override string Name => "GoogleMap";
    }
    public class GoogleSatelliteMapProvider : NamedProvider<GoogleSatelliteMapProvider>
    {
        public static string BASE_VERSION = "";
        public override Guid Id => new Guid("9CB89D76-67E9-47CF-8137-B9EE9FC46388");
        public override string Name => "GoogleSatelliteMap";
    }
    public class GoogleHybridMapProvider : NamedProvider<GoogleHybridMapProvider>
    {
        public override Guid Id => new Guid("B076C255-6D12-4466-AAE0-4A73D20A7E6A");
        public override string Name => "GoogleHybridMap";
    }
    public class OviMapProvider : NamedProvider<OviMapProvider>
    {
        public override Guid Id => new Guid("30DC2083-AC4D-4471-A232-D8A67AC9373A");
        public override string Name => "OviMap";
    }
    public class ArcGIS_Imagery_World_2D_MapProvider : NamedProvider<ArcGIS_Imagery_World_2D_MapProvider>
    {
        public override Guid Id => new Guid("FF7ADDAD-F155-41DB-BC42-CC6FD97C8B9D");
        public override string Name => "ArcGIS_Imagery_World_2D_Map";
    }

    public static class GMapProviders
    {
        public static readonly OpenStreetMapProvider OpenStreetMap = OpenStreetMapProvider.Instance;
        public static readonly GoogleMapProvider GoogleMap = GoogleMapProvider.Instance;
        public static readonly GoogleSatelliteMapProvider GoogleSatelliteMap = GoogleSatelliteMapProvider.Instance;
        public static readonly GoogleHybridMapProvider GoogleHybridMap = GoogleHybridMapProvider.Instance;
        public static readonly OviMapProvider OviMap = OviMapProvider.Instance;
        public static readonly ArcGIS_Imagery_World_2D_MapProvider ArcGIS_Imagery_World_2D_Map = ArcGIS_Imagery_World_2D_MapProvider.Instance;
        public static readonly List<GMapProvider> List = new List<GMapProvider> { OpenStreetMap, GoogleMap, GoogleSatelliteMap, GoogleHybridMap, OviMap, ArcGIS_Imagery_World_2D_Map };
        /// <summary>
        /// Only these six providers are found and any other id gives null in this stub, while
        /// GMap.NET resolves every provider it ships.
        /// </summary>
        public static GMapProvider TryGetProvider(Guid id) => List.FirstOrDefault(p => p.Id == id);
    }
}

namespace GMap.NET.WindowsPresentation
{
    public class GMapMarker
    {
        public GMapMarker() { }
        public GMapMarker(PointLatLng pos) { Position = pos; }
        public PointLatLng Position { get; set; }
        public Point Offset { get; set; }
        public UIElement Shape { get; set; }
        public int ZIndex { get; set; }
        public object Tag { get; set; }
        public readonly List<PointLatLng> Route = new List<PointLatLng>();
        public readonly List<PointLatLng> Polygon = new List<PointLatLng>();
        public GMapControl Map { get; internal set; }

        public virtual void Clear() { Shape = null; }

        /// <summary>Builds a Path through the route points (as GMap.NET does).</summary>
        public virtual void RegenerateRouteShape(GMapControl map) { Map = map; Shape = BuildPath(map, Route, false); }
        public virtual void RegeneratePolygonShape(GMapControl map) { Map = map; Shape = BuildPath(map, Polygon, true); }

        static Path BuildPath(GMapControl map, List<PointLatLng> pts, bool closed)
        {
            var geo = new StreamGeometry();
            using (var ctx = geo.Open())
            {
                for (int i = 0; i < pts.Count; i++)
                {
                    var p = map.FromLatLngToLocal(pts[i]);
                    if (i == 0) ctx.BeginFigure(p, closed, closed); else ctx.LineTo(p, true, true);
                }
            }
            return new Path { Data = geo, Stroke = Brushes.Blue, StrokeThickness = 5 };
        }
    }

    public class GMapControl : ItemsControl
    {
        public class CoreManager { public AccessMode Mode { get => GMaps.Instance.Mode; set => GMaps.Instance.Mode = value; } }

        public readonly ObservableCollection<GMapMarker> Markers = new ObservableCollection<GMapMarker>();
        public event MapZoomChanged OnMapZoomChanged;
        double zoom = 2;

        /// <summary>
        /// Added markers only get Map set and their Shape is never shown here, unlike GMap.NET,
        /// which places each marker's Shape on the map and takes it off when the marker is removed.
        /// </summary>
        public GMapControl() { Markers.CollectionChanged += (s, e) => { if (e.NewItems != null) foreach (GMapMarker m in e.NewItems) m.Map = this; }; }

        public CoreManager Manager { get; } = new CoreManager();
        public GMapProvider MapProvider { get; set; } = GMapProviders.OpenStreetMap;
        public PointLatLng Position { get; set; }
        public string CacheLocation { get; set; }
        public MouseButton DragButton { get; set; } = MouseButton.Right;
        public System.Windows.Media.FormattedText EmptyTileText { get; set; }
        public bool ShowTileGridLines { get; set; }
        public bool IgnoreMarkerOnMouseWheel { get; set; }
        public int MaxZoom { get; set; } = 17;
        public int MinZoom { get; set; } = 2;
        public RectLatLng SelectedArea { get; set; }

        public double Zoom
        {
            get => zoom;
            set
            {
                double z = Math.Max(MinZoom, Math.Min(MaxZoom, value));
                if (z == zoom) return;
                zoom = z;
                OnMapZoomChanged?.Invoke();
            }
        }

        double Scale => 256 * Math.Pow(2, zoom);

        public Point FromLatLngToLocal(PointLatLng p)
        {
            double x = (p.Lng + 180) / 360 * Scale, y = LatToY(p.Lat) * Scale;
            double cx = (Position.Lng + 180) / 360 * Scale, cy = LatToY(Position.Lat) * Scale;
            return new Point(x - cx + ActualWidth / 2, y - cy + ActualHeight / 2);
        }

        public PointLatLng FromLocalToLatLng(int x, int y)
        {
            double cx = (Position.Lng + 180) / 360 * Scale, cy = LatToY(Position.Lat) * Scale;
            double px = cx + x - ActualWidth / 2, py = cy + y - ActualHeight / 2;
            return new PointLatLng(YToLat(py / Scale), px / Scale * 360 - 180);
        }

        static double LatToY(double lat) { double s = Math.Sin(lat * Math.PI / 180); return 0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI); }
        static double YToLat(double y) => 90 - 360 * Math.Atan(Math.Exp((y - 0.5) * 2 * Math.PI)) / Math.PI;

        public bool SetZoomToFitRect(RectLatLng rect)
        {
            if (rect.IsEmpty) return false;
            Position = new PointLatLng(rect.Lat - rect.HeightLat / 2, rect.Lng + rect.WidthLng / 2);
            double w = Math.Max(ActualWidth, 1), span = Math.Max(rect.WidthLng, rect.HeightLat);
            // Fits the larger degree span to the control's width only, e.g. width 512 and span 10
            // give floor(log2(7.2)) = 2; GMap.NET fits both the pixel width and height of the
            // projected rectangle.
            int z = span <= 0 ? MaxZoom : (int)Math.Floor(Math.Log(360 * w / 256 / span, 2));
            Zoom = z;
            return true;
        }

        public bool ZoomAndCenterMarkers(int? zIndex)
        {
            var ms = Markers.Where(m => m != null && (!zIndex.HasValue || m.ZIndex == zIndex.Value)).ToList();
            if (ms.Count == 0) return false;
            double l = ms.Min(m => m.Position.Lng), r = ms.Max(m => m.Position.Lng), t = ms.Max(m => m.Position.Lat), b = ms.Min(m => m.Position.Lat);
            if (ms.Count == 1) { Position = ms[0].Position; return true; }
            return SetZoomToFitRect(RectLatLng.FromLTRB(l, t, r, b));
        }

        protected override void OnRender(DrawingContext drawingContext) { base.OnRender(drawingContext); }
    }

    /// <summary>Tile prefetch dialog: there is no tile server here, so it reports what it would fetch.</summary>
    public class TilePrefetcher : Window
    {
        public bool ShowCompleteMessage { get; set; }
        public void Start(RectLatLng area, int zoom, int maxZoom, GMapProvider provider, int sleep)
        {
            // Nothing is downloaded and area and sleep are ignored, unlike GMap.NET, which fetches
            // the area's tiles from zoom to maxZoom and shows progress.
            if (ShowCompleteMessage)
                MessageBox.Show("Prefetch of " + provider + " zoom " + zoom + "-" + maxZoom + " complete.");
        }
    }
}

namespace GMap.NET.CacheProviders { internal static class Marker { } }
namespace GMap.NET.Projections { internal static class Marker { } }
namespace GMap.NET.Internals { internal static class Marker { } }
namespace GMap.NET.Controls { internal static class Marker { } }
