/*
 * Summarizes trips for one device. Each location report is wrapped in a LocationReportTripDetails
 * and treated as one trip, and the constructor sums trip time, distance and per-trip average speed
 * in a single pass. The properties expose these totals for binding, formatted like the speeding
 * summary. Only the two-argument constructor computes totals; the parameterless one leaves the
 * lists null and every total zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Pelvotra.M1.Win.Client
{
    public class SummaryTripDisplay : INotifyPropertyChanged
    {
        #region Decelare variable
        List<Core.LocationReport> _locationReports;
        List<LocationReportTripDetails> _locationReportTripDetails;

        Core.Device _device;
        TimeSpan _maxTripTime;
        TimeSpan _totalTripTime;
        TimeSpan _averageTripTime;
        double _averageSpeed;
        double _totalDistance;
        DateTime? _lastTripTime;
        TimeSpan _lastTripTimeDuration;
        LocationReportTripDetails _lastTripTimeLocationReport;
        int _countTripTime;
        #endregion

        #region Constructor
        /// <summary>
        /// Leaves _locationReportTripDetails null, so LocationReportTripDetails returns null until
        /// LocationReports is set.
        /// </summary>
        public SummaryTripDisplay() { }

        public SummaryTripDisplay(Core.Device device, List<Core.LocationReport> reports)
        {
            this.LocationReports = reports;
            this.DeviceCore = device;
            computeTrip();
        }
        #endregion

        public List<Core.LocationReport> LocationReports
        {
            get { return _locationReports; }
            // Rebuilds the details list for any input, including null, but does not rerun
            // computeTrip.
            set
            {
                _locationReports = value;
                _locationReportTripDetails = new List<LocationReportTripDetails>();

                if (_locationReports != null && _locationReports.Count > 0)
                {
                    initLocReportTripDetails();
                }
            }
        }

        public List<LocationReportTripDetails> LocationReportTripDetails
        {
            get { return _locationReportTripDetails; }
        }

        #region Property Decelare
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public Core.Device DeviceCore
        {
            get { return _device; }
            set { _device = value; NotifyPropertyChanged("DeviceName"); }
        }

        public string DeviceName
        {
            get { if (_device != null) return _device.Name; else return ""; }
        }

        public string DeviceGroupName
        {
            get
            {
                if (_device != null && _device.Device_Group != null)
                {
                    return _device.Device_Group.Name;
                }
                else
                    return "Ungroup";
            }
        }

        public DateTime? LastLocationReportDateTime
        {
            get
            {
                // Uses the last report in list order, not the latest timestamp.
                if (_locationReports != null && _locationReports.Count > 0)
                {                    
                    return _locationReports[_locationReports.Count - 1].DateTime_Actual;
                }

                return null;                
            }
        }

        public string MaxTripTime
        {
            get { return String.Format("{0:d\\:hh\\:mm\\:ss}", _maxTripTime); }
        }

        public string TotalTripTime
        {
            get { return String.Format("{0:d\\:hh\\:mm\\:ss}", _totalTripTime); }
        }

        public double AverageSpeed
        {
            get { return _averageSpeed; }//In KPH
        }

        public DateTime? LastTripReport
        {
            get { return _lastTripTime; }
        }

        public string LastTripReportDuration
        {
            get { return String.Format("{0:d\\:hh\\:mm\\:ss}", _lastTripTimeDuration); }
        }

        public int CountTripReport
        {
            get { return _countTripTime; }
        }

        public double TotalDistance
        {
            get { return Math.Round(_totalDistance, 2); } //In KMs
        }
        #endregion

        #region Function Private
        private void initLocReportTripDetails()
        {
            foreach (Core.LocationReport report in _locationReports)
            {
                _locationReportTripDetails.Add(new LocationReportTripDetails(report));
            }
        }

        /// <summary>
        /// Every detail counts as a trip, so the trip count always equals the number of reports.
        /// </summary>
        private void computeTrip()
        {
            int count = _locationReportTripDetails.Count;
            double totalSpeed = 0.0;

            for (int index = 0; index < count; index++)
            {
                var detail = _locationReportTripDetails[index];
                TimeSpan durationSpan;

                // A report with no actual time aborts the whole summary with an exception.
                if (detail.LocationReportCore.DateTime_Actual == null || detail.LocationReportCore.DateTime_Actual == null)
                {
                    throw new Exception("No date on report.");
                }

                durationSpan = detail.TripTimeSpan;

                _totalTripTime = _totalTripTime.Add(durationSpan);
                if (durationSpan > _maxTripTime) _maxTripTime = durationSpan;
                // The "last" values are overwritten on each pass, so they end up holding the final
                // report in list order.
                _lastTripTimeDuration = durationSpan;
                _lastTripTime = detail.DateTime_Actual;
                // Sums per-trip average speeds. The mean below is unweighted, so trips at 60 and
                // 30 KPH give 45 even if one lasted far longer.
                totalSpeed += detail.AverageSpeed;
                _totalDistance += detail.TripDistance;
                _lastTripTimeLocationReport = detail;
            }

            _countTripTime = _locationReportTripDetails.Count;

            if (_countTripTime > 0)
            {
                // Integer tick division truncates before Floor is applied: 7 minutes over 2 trips
                // gives 3 min 30 s.
                _averageTripTime = new TimeSpan((long)Math.Floor((double)(_totalTripTime.Ticks / _countTripTime)));
                // The count check means an empty list leaves both averages at zero instead of
                // dividing by zero.
                _averageSpeed = Math.Round((double)(totalSpeed / (double)_countTripTime), 2);
            }
        }
        #endregion
    }
}
