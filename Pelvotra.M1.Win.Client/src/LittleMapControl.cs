using System;
using System.Windows.Controls;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// The small map IndividualLiveTracking shows in each device's MDI window: it plots the device's reports as
    /// they come (AddMarker) and remembers the time of the last one plotted (year 2000 until the first).
    /// </summary>
    public class LittleMapControl : UserControl
    {
        private readonly GMapControl objMap = new GMapControl();
        private DateTime dtLastReportPlotted = new DateTime(2000, 1, 1);

        public LittleMapControl()
        {
            objMap.MapProvider = StaticFields.MapBaseProvider;
            this.Content = objMap;
        }

        public GMapProvider MapProvider
        {
            get { return objMap.MapProvider; }
            set { objMap.MapProvider = value; }
        }

        public AccessMode MapMode
        {
            get { return objMap.Manager.Mode; }
            set { objMap.Manager.Mode = value; }
        }

        public DateTime LastReportDateTimePlotted
        {
            get { return dtLastReportPlotted; }
            set { dtLastReportPlotted = value; }
        }

        /// <summary>Plots the marker and centres the map on it; without the trail only the latest marker stays.</summary>
        public void AddMarker(GMapMarker objMarker, bool bShowTrail)
        {
            if (!bShowTrail)
            {
                objMap.Markers.Clear();
            }

            objMap.Markers.Add(objMarker);
            objMap.Position = objMarker.Position;
        }
    }
}
