/*
 * GMap.NET map marker that also records a zone identifier through ZoneID, which starts at 0.
 */
using GMap.NET.WindowsPresentation;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Pelvotra Zone
    /// </summary>
    public class TMZonePolygon : GMapMarker
    {
        int _zoneId = 0;
        public int ZoneID
        {
            get { return _zoneId; }
            set { _zoneId = value; }
        }
    }
}
