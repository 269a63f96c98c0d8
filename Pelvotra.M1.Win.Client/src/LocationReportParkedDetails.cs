/*
 * Adapts one LocationReport for a parked-time listing and pairs it with the row where parking
 * began, set through StartReportCore. Parked duration is the difference between the two rows'
 * DateTime_Actual values. Position and location text use the first MainReport, then the first
 * TripReport's end values, then the first M2M_ReportCompact. The Start* properties delegate to the
 * start row's own properties, so they follow the same order.
 */
using System;
using System.Linq;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    public class LocationReportParkedDetails
    {
        #region Fields
        /// <summary>
        /// Parked and counted flags are caller-set state, and nothing in this class reads them.
        /// </summary>
        private bool _isParked;
        private bool _isCounted;
        
        private LocationReport _locationReportCore;
        /// <summary>
        /// Start of the same parked period. While it is null, ParkedTime is null and every Start*
        /// property returns its empty value.
        /// </summary>
        private LocationReportParkedDetails _startReport;
        #endregion
        
        #region Constructor
        /// <summary>
        /// The wrapped report is set once here; callers assign the start row and flags later.
        /// </summary>
        public LocationReportParkedDetails(LocationReport locrep)
        {
            _locationReportCore = locrep;
        }
        #endregion

        #region Properties
        public bool IsParked
        {
            get
            {
                return _isParked;
            }
            set
            {
                _isParked = value;
            }
        }

        public bool IsCounted
        {
            get
            {
                return _isCounted;
            }
            set
            {
                _isCounted = value;
            }
        }

        public TimeSpan? ParkedTime
        {
            get 
            {
                // Both ends must have a timestamp. A start of 10:00 and an end of 10:45 give
                // 00:45:00, and a start later than the end gives a negative span.
                if (StartDateTime_Actual != null && DateTime_Actual != null)
                {
                    DateTime startRepDateTimeActual = (DateTime)this.StartDateTime_Actual;
                    DateTime endRepDateTimeActual = (DateTime)this.DateTime_Actual;
                        
                    TimeSpan ts = endRepDateTimeActual.Subtract(startRepDateTimeActual);
                    return ts;
                }
                return null;
            }
        }

        public int Type
        {
            get
            {
                if (_locationReportCore != null)
                    return _locationReportCore.Type;
                return 0;
            }
        }

        /// <summary>
        /// Null only when no report is wrapped.
        /// </summary>
        public DateTime? DateTime_Actual
        {
            get
            {
                if (_locationReportCore != null)
                    return this._locationReportCore.DateTime_Actual;
                return null;
            }
        }

        public DateTime? StartDateTime_Actual
        {
            get
            {
                if (_startReport != null)
                    return _startReport.DateTime_Actual;
                return null;
            }
        }

        public string Latitude
        {
            get
            {
                MainReport mr = _locationReportCore.MainReports.FirstOrDefault();
                TripReport tr = _locationReportCore.TripReports.FirstOrDefault();
                // The M2M compact record is the last resort and is used only when its Latitude has
                // a value.
                M2M_ReportCompact m2mr = _locationReportCore.M2M_ReportCompacts.FirstOrDefault();
                if (mr != null)
                {
                    return mr.Latitude;
                }
                else if (tr != null)
                {
                    return tr.End_Latitude;
                }
                else if (m2mr != null && m2mr.Latitude != null)
                {
                    // The numeric value is converted with its default ToString, whereas the
                    // MainReport and TripReport values are already strings.
                    return m2mr.Latitude.Value.ToString();
                }
                else
                {
                    return "";
                }
            }
        }

        public string StartLatitude
        {
            get
            {
                if (_startReport != null)
                {
                    // Delegates to the start row, so the start position gets the same three-source
                    // fallback.
                    return _startReport.Latitude;
                }
                return "";
            }
        }

        public string Longitude
        {
            get
            {
                MainReport mr = _locationReportCore.MainReports.FirstOrDefault();
                TripReport tr = _locationReportCore.TripReports.FirstOrDefault();
                M2M_ReportCompact m2mr = _locationReportCore.M2M_ReportCompacts.FirstOrDefault();
                if (mr != null)
                {
                    return mr.Longitude;
                }
                else if (tr != null)
                {
                    return tr.End_Longitude;
                }
                else if (m2mr != null && m2mr.Longitude != null)
                {
                    // Checked independently of Latitude, so an M2M record with only one coordinate
                    // yields a value for that one and an empty string for the other.
                    return m2mr.Longitude.Value.ToString();
                }
                else
                {
                    return "";
                }
            }
        }

        public string StartLongitude
        {
            get
            {
                if (_startReport != null)
                {
                    return _startReport.Longitude;
                }
                return "";
            }
        }

        public string Location
        {
            get
            {
                return resolveLocation(_locationReportCore);
            }
        }

        public string StartLocation
        {
            get
            {
                if (_startReport != null)
                {
                    return _startReport.Location;
                }
                return "";
            }
        }

        /// <summary>
        /// Uses the same text format as the idle listing for MainReport and TripReport records. A
        /// non-zero distance is divided by 1000, so 3000 with bearing N and landmark Depot gives
        /// "3.00 km N of Depot". A zero or missing distance gives the trimmed landmark alone.
        /// </summary>
        private static string resolveLocation(LocationReport report)
        {
            MainReport rptMain = report.MainReports.FirstOrDefault();
            TripReport rptTrip = report.TripReports.FirstOrDefault();
            M2M_ReportCompact rptM2M = report.M2M_ReportCompacts.FirstOrDefault();

            if (rptMain != null)
            {
                double distance = 0;
                if (rptMain.Distance.HasValue)
                    distance = (double)(rptMain.Distance / 1000);

                string bearing = rptMain.Bearing;

                string landmark = rptMain.Landmark.Trim();

                if (distance == 0)
                    return landmark;
                else
                    return distance.ToString("0.00") + " km " + bearing + " of " + landmark;
            }
            else if (rptTrip != null)
            {
                double distance = 0;
                if (rptTrip.End_Distance.HasValue)
                    distance = (double)(rptTrip.End_Distance / 1000);

                string bearing = rptTrip.End_Bearing;

                string landmark = rptTrip.End_Landmark.Trim();

                if (distance == 0)
                    return landmark;
                else
                    return distance.ToString("0.00") + " km " + bearing + " of " + landmark;
            }
            else if (rptM2M != null)
            {
                // An M2M record is named only when at least one of Name1, Name2 or Name3 is
                // non-empty, and its text then comes from M2MReportDisplay.LandmarkDisplay.
                // Otherwise the result falls through to an empty string.
                if (!string.IsNullOrEmpty(rptM2M.Name1) ||
                    !string.IsNullOrEmpty(rptM2M.Name2) ||
                    !string.IsNullOrEmpty(rptM2M.Name3))
                {
                    M2MReportDisplay m2mReportDisplay = new M2MReportDisplay() { M2MReportCore = rptM2M };
                    return m2mReportDisplay.LandmarkDisplay;
                }
            }
            // Also reached when there is no MainReport, TripReport or M2M record.
            return "";
        }

        public LocationReport LocationReportCore
        {
            get { return this._locationReportCore; }
        }

        public LocationReportParkedDetails StartReportCore
        {
            get { return _startReport; }
            set { _startReport = value; }
        }

        #endregion
    }
}
