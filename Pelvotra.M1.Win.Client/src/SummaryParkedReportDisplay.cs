/*
 * Derives parked periods from a device's location reports. The LocationReports setter wraps each
 * report in a LocationReportParkedDetails. The constructor then runs one pass that treats each run
 * of consecutive IgnitionOff reports as a parked period, links the run's last report to its first
 * and reads the parked duration from that last report. Total, last, count and average are kept in
 * fields and formatted by the read-only properties, and they are computed only in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Pelvotra.M1.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Pelvotra.M1.Business;
using System.Windows.Controls.DataVisualization.Charting.Themes;

namespace Pelvotra.M1.Win.Client
{
    public class SummaryParkedReportDisplay : INotifyPropertyChanged
    {
        private List<LocationReport> _locationReports = null;
        private List<LocationReportParkedDetails> _locationReportParkedDetails = null;
        private Device _device = null;

        private TimeSpan _maxParkedTime;
        private TimeSpan _totalParkedTime;
        private TimeSpan _averageParkedTime;
        private DateTime? _lastParkedTime = null;
        private TimeSpan _lastParkedDuration;
        private LocationReportParkedDetails _lastParkedLocationReport = null;
        private int _countParkedTime;

        private double _minSpeedKPH;

        /// <summary>
        /// Leaves the report and detail lists null and all statistics at zero until LocationReports
        /// is set; no pass runs.
        /// </summary>
        public SummaryParkedReportDisplay()
            : base()
        {
        }

        /// <summary>
        /// The reports must be set before computeParked, since the pass walks the detail list that
        /// the setter builds.
        /// </summary>
        public SummaryParkedReportDisplay(Device device, List<LocationReport> reports, double speed)
        {
            LocationReports = reports;
            DeviceCore = device;

            _minSpeedKPH = speed;
            computeParked();
        }

        public List<LocationReport> LocationReports
        {
            get { return _locationReports; }
            set
            {
                _locationReports = value;
                // A new list is made on every set, so after any set the detail list is non-null
                // even for null input. Its indexes match the report list.
                _locationReportParkedDetails = new List<LocationReportParkedDetails>();
                if (_locationReports != null && (_locationReports.Count > 0))
                {
                    initLocReportSpeedingDetails();
                }
            }
        }

        public List<LocationReportParkedDetails> LocationReportParkedDetails
        {
            get { return _locationReportParkedDetails; }
        }



        // disgnostic/meta data
        public Device DeviceCore
        {
            get { return _device; }
            set { _device = value; NotifyPropertyChanged("DeviceName"); }
        }

        public string DeviceName
        {
            get
            {

                if (_device != null)
                {
                    return _device.Name;
                }
                else
                {
                    return "";
                }
            }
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
                {
                    return "Ungroup";
                }
            }
        }

        public DateTime? LastLocationReportDateTime
        {
            get
            {
                if (_locationReports != null && _locationReports.Count > 0)
                {
                    return _locationReports[_locationReports.Count - 1].DateTime_Actual;
                }
                else
                {
                    return null;
                }
            }
        }

        public String MaxParkedTime
        {
            get
            {
                // Formats as days:hours:minutes:seconds, e.g. 2 h 5 min reads 0:02:05:00.
                return string.Format("{0:d\\:hh\\:mm\\:ss}", _maxParkedTime);

            }
        }


        public String TotalParkedTime
        {
            get
            {
                return string.Format("{0:d\\:hh\\:mm\\:ss}", _totalParkedTime);
            }
        }


        public String AverageParkedTime
        {
            get
            {
                return string.Format("{0:d\\:hh\\:mm\\:ss}", _averageParkedTime);
            }
        }

        public DateTime? LastParkedTime
        {
            get { return _lastParkedTime; }
        }

        public String LastParkedDuration
        {
            get
            {
                return string.Format("{0:d\\:hh\\:mm\\:ss}", _lastParkedDuration);
            }
        }

        public int CountParkedTime
        {
            get { return _countParkedTime; }
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        private void initLocReportSpeedingDetails()
        {
            foreach (LocationReport locReport in _locationReports)
            {
                var detail = new LocationReportParkedDetails(locReport);
                _locationReportParkedDetails.Add(detail);
            }
        }

        /// <summary>
        /// Unlike the idle pass, every report type takes part here, so any report other than
        /// IgnitionOff ends a run. A run still open at the end of the list is not totalled.
        /// </summary>
        private void computeParked()
        {
            bool currentIsCounted = false;
            bool prevIsCounted = false;

            int parkedReportStartIndex = -1;
            int parkedReportEndIndex = -1;
            int prevReportIndex = 0;

            int count = _locationReportParkedDetails.Count;
            int countParkedTimes = 0;
            for (int i = 0; i < count; i++)
            {
                LocationReportParkedDetails locRep = _locationReportParkedDetails[i];
                if (locRep.Type == LocationReport.CoreMessageType.IgnitionOff)
                {
                    currentIsCounted = true;
                    // Only the first IgnitionOff of a run sets the start index.
                    if (!prevIsCounted)
                    {
                        parkedReportStartIndex = i;
                    }
                }
                else
                {
                    currentIsCounted = false;
                    // The end is the previous report, which is the run's last IgnitionOff when
                    // this report closes it.
                    parkedReportEndIndex = prevReportIndex;
                }

                bool updateIdleTimes = (prevIsCounted && !currentIsCounted);
                // A run needs at least two IgnitionOff reports. Example: IgnitionOff at 20:00
                // (index 0), IgnitionOff at 20:30 (index 1), then IgnitionOn gives start 0 and end
                // 1, and the period is recorded. A single IgnitionOff before an IgnitionOn gives
                // start equal to end and is skipped.
                if (updateIdleTimes && (parkedReportStartIndex < parkedReportEndIndex))
                {
                    LocationReportParkedDetails parkReportStart = _locationReportParkedDetails[parkedReportStartIndex];
                    LocationReportParkedDetails parkReportEnd = _locationReportParkedDetails[parkedReportEndIndex];

                    if (parkReportStart.DateTime_Actual == null || parkReportEnd.DateTime_Actual == null) throw new Exception("No date on report.");

                     DateTime startDateTime = (DateTime)parkReportStart.DateTime_Actual;
                     DateTime endDateTime = (DateTime)parkReportEnd.DateTime_Actual;

                    // The end is linked to its start before ParkedTime is read.
                    parkReportEnd.StartReportCore = parkReportStart;

                    // Periods whose ParkedTime is null are not counted and leave the totals alone,
                    // although the end report is still linked and remembered below.
                    if ( parkReportEnd.ParkedTime != null)
                    {
                        TimeSpan parkTime = (TimeSpan)parkReportEnd.ParkedTime;
                        _totalParkedTime = _totalParkedTime.Add(parkTime);
                        if (parkTime > _maxParkedTime)
                        {
                            _maxParkedTime = parkTime;
                        }

                        _lastParkedDuration = parkTime;
                        _lastParkedTime = parkReportEnd.DateTime_Actual;

                        countParkedTimes += 1;
                    }

                    _lastParkedLocationReport = parkReportEnd;
                }

                locRep.IsCounted = currentIsCounted;
                prevReportIndex = i;
                prevIsCounted = currentIsCounted;
            }

            this._countParkedTime = countParkedTimes;
            if (countParkedTimes > 0)
            {
                // Integer tick division truncates before the floor, e.g. 10 minutes over 3 periods
                // gives 0:00:03:20. With no periods the average stays zero.
                _averageParkedTime = new TimeSpan((long)Math.Floor((double)(_totalParkedTime.Ticks / countParkedTimes)));
            }
        }


    }
}
