using System;
using System.Drawing;

namespace Pelvotra.M1.Core
{
    /// <summary>
    /// A zone outline given by its corner points (X = latitude, Y = longitude), and the circle test
    /// for zones given by one point and a radius.
    /// </summary>
    public class Polygon
    {
        private const double EarthRadiusKm = 6371.0;

        private PointF[] _points;

        public Polygon(PointF[] points)
        {
            _points = points;
        }

        /// <summary>
        /// Ray casting: true when the point lies inside the outline.
        /// </summary>
        public bool PointInPolygon(float x, float y)
        {
            bool bInside = false;
            if (_points == null || _points.Length < 3)
            {
                return false;
            }
            for (int i = 0, j = _points.Length - 1; i < _points.Length; j = i++)
            {
                if (((_points[i].Y > y) != (_points[j].Y > y)) &&
                    (x < (_points[j].X - _points[i].X) * (y - _points[i].Y) / (_points[j].Y - _points[i].Y) + _points[i].X))
                {
                    bInside = !bInside;
                }
            }
            return bInside;
        }

        /// <summary>
        /// True when the point (latitude, longitude) lies within dRadius kilometers of the center (the zone radius the
        /// client enters, in km).
        /// </summary>
        public static bool IsInsideCircle(double dRadius, double dLatitude, double dLongitude, double dCenterLatitude, double dCenterLongitude)
        {
            return GetDistance(dLatitude, dLongitude, dCenterLatitude, dCenterLongitude) <= dRadius;
        }

        /// <summary>
        /// Great-circle distance in kilometers (haversine).
        /// </summary>
        public static double GetDistance(double dLat1, double dLng1, double dLat2, double dLng2)
        {
            double dLat = ToRadians(dLat2 - dLat1);
            double dLng = ToRadians(dLng2 - dLng1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(ToRadians(dLat1)) * Math.Cos(ToRadians(dLat2)) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadians(double dDegrees)
        {
            return dDegrees * Math.PI / 180.0;
        }
    }
}
