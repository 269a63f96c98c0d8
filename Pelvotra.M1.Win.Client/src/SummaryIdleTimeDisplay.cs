/*
 * Turns a device's location reports into idle-time statistics for the client to bind to. The
 * LocationReports setter wraps each report in a LocationReportIdleDetails, and every detail shares
 * one SummaryAnalogFuelDisplay. The constructor then runs one of two passes over that list, chosen
 * by the display mode: one pairs idle start and end messages, the other derives idle runs from
 * ignition and movement reports. Both passes fill the same max, total, average, last and count
 * fields and mark or link the detail objects, which the read-only properties then format. The
 * statistics are computed only in the constructor.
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
    public class SummaryIdleTimeDisplay : INotifyPropertyChanged
    {

        private List<LocationReport> _locationReports = null;
        private List<LocationReportIdleDetails> _locationReportIdleDetails = null;
        private Device _device = null;

        /// <summary>
        /// Shortest idle span kept by the ignition and movement pass, compared in ticks. The
        /// default of zero lets every span of at least one second through.
        /// </summary>
        private TimeSpan _minTimeSpan = new TimeSpan(0);
        private TimeSpan _maxIdleTime;
        private TimeSpan _totalIdleTime;
        private TimeSpan _averageIdleTime;
        /// <summary>
        /// Stays null, and the duration fields stay at zero, until a pass records an idle period.
        /// </summary>
        private DateTime? _lastIdleTime = null;
        private TimeSpan _lastIdleTimeDuration;
        private LocationReportIdleDetails _lastIdleTimeLocationReport = null;

        private int _countIdleTime;


        private SummaryIdleTimeDisplayMode _displayMode;

        // fuel
        SummaryAnalogFuelDisplay _summaryAnalogFuel = null;

        /// <summary>
        /// The order matters. The fuel display must exist before LocationReports is set, because
        /// building the detail list hands that instance to every detail. The minimum span must also
        /// be stored before either pass runs.
        /// </summary>
        public SummaryIdleTimeDisplay(Device device, List<LocationReport> reports, TimeSpan minTimeSpan, SummaryIdleTimeDisplayMode displayMode)
        {
            _displayMode = displayMode;

            _summaryAnalogFuel = new SummaryAnalogFuelDisplay(device, DateTime.Now, DateTime.Now);
            _summaryAnalogFuel.GetAnalogFuelSetup();

            LocationReports = reports;
            DeviceCore = device;
            _minTimeSpan = minTimeSpan;

            // IdleReports mode uses paired idle start and end messages; every other mode value
            // falls through to the ignition and movement pass.
            if (displayMode == SummaryIdleTimeDisplayMode.IdleReports)
                computeIdleTimeIdleReports();
            else
                computeIdleTimeIgitionAndMovementReports();
        }

        public List<LocationReport> LocationReports
        {
            get { return _locationReports; }
            set
            {
                _locationReports = value;
                // A fresh list is made on every set, even for null or empty input, so it is never
                // null afterwards and TotalFuelConsumption can always iterate it. The idle
                // statistics are not recomputed here.
                _locationReportIdleDetails = new List<LocationReportIdleDetails>();
                if (_locationReports != null && (_locationReports.Count > 0)) {
                    initLocRepIdleDetails();
                }
                NotifyPropertyChanged("TotalFuelConsumption");
                NotifyPropertyChanged("TotalFuelConsumptionWithUnit");
            }
        }

        public TimeSpan MinTimeSpan
        {
            get { return _minTimeSpan; }
            // Setting this after construction leaves the statistics already computed unchanged.
            set { _minTimeSpan = value;  }
        }

        public List<LocationReportIdleDetails> LocationReportIdleDetailsCore
        {
            get { return _locationReportIdleDetails; }
        }


        // disgnostic/meta data
        public Device DeviceCore
        {
            get { return _device; }
            set { _device = value; NotifyPropertyChanged("DeviceName"); }
        }

        public string DeviceName
        {
            get {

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
                    // Returned when there is no device or the device has no group.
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
                    // Gives the last report in list order, or null when the list is null or empty.
                    return _locationReports[_locationReports.Count - 1].DateTime_Actual;
                }
                else
                {
                    return null;
                }
            }
        }

        public String MaxIdleTime
        {
            get
            {
                // Formats as days:hours:minutes:seconds, so 1 day 2 h 3 min 4 s reads 1:02:03:04.
                // The other duration properties use the same pattern.
                return string.Format("{0:d\\:hh\\:mm\\:ss}", _maxIdleTime);

            }
        }


        public String TotalIdleTime
        {
            get
            {
                return string.Format("{0:d\\:hh\\:mm\\:ss}", _totalIdleTime);
            }
        }


        public String AverageIdleTime
        {
            get
            {
                return string.Format("{0:d\\:hh\\:mm\\:ss}", _averageIdleTime);
            }
        }

        public DateTime? LastIdleTime
        {
            get { return _lastIdleTime; }
        }

        public String LastIdleTimeDuration
        {
            get
            {
                return string.Format("{0:d\\:hh\\:mm\\:ss}", _lastIdleTimeDuration);
            }
        }

        public int CountIdleTime
        {
            get { return _countIdleTime; }
        }

        public double TotalFuelConsumption
        {
            get
            {
                // Sums FuelConsumption over all details and rounds to two places, e.g. 1.234 + 0.5
                // = 1.734 gives 1.73. An empty list gives 0.
                double _totalConsumption = 0;
                foreach(LocationReportIdleDetails repDetails in _locationReportIdleDetails)
                {
                    _totalConsumption += repDetails.FuelConsumption;
                }
                return Math.Round(_totalConsumption, 2);
            }
        }

        public string TotalFuelConsumptionWithUnit
        {
            get
            {
                if (_summaryAnalogFuel == null) return null;
                // Returns null with no fuel display and "---" when IsAnalogCalibrationSet is
                // false, so a number with its unit appears only when calibration is reported set.
                if (!_summaryAnalogFuel.IsAnalogCalibrationSet) return "---";

                double _totalConsumption = TotalFuelConsumption;
                return string.Format("{0} {1}", _totalConsumption, _summaryAnalogFuel.FuelUnit);
            }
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

        /// <summary>
        /// Builds one detail per report in the same order, so indexes in the detail list match the
        /// report list. Each detail gets the shared fuel display.
        /// </summary>
        private void initLocRepIdleDetails()
        {
            LocationReportIdleDetails locReportIdleDetail;
            foreach (LocationReport locReport in _locationReports)
            {
                locReportIdleDetail = new LocationReportIdleDetails(locReport);
                locReportIdleDetail.SummaryAnalogFuel = _summaryAnalogFuel;
                _locationReportIdleDetails.Add(locReportIdleDetail);
            }
        }

        /// <summary>
        /// Walks the details once, marking each as counted or not, and treats a run of consecutive
        /// counted reports as one idle period. A period closes when a counted report is followed by
        /// an uncounted one. It runs from the first counted report of the run to the last one, not
        /// to the report that ended it. A run still counted when the list ends is not totalled.
        /// </summary>
        private void computeIdleTimeIgitionAndMovementReports()
        {
            bool currentIsCounted = false;
            bool prevIsCounted = false;
            bool isMoving = false;

            int idleReportStartIndex = -1;
            int idleReportEndIndex = -1;
            int prevReportIndex = 0;

            bool ignoreMovmentReports = false;
            int countIdleTimes = 0;

            for (int i = 0, n = _locationReportIdleDetails.Count; i < n; i++) {
                LocationReportIdleDetails locRep = _locationReportIdleDetails[i];

                // Heartbeat, all-rights and GPS fault messages copy the current counted state and
                // skip the bookkeeping below. So they neither open nor close a period and never
                // become a period's end.
                if (locRep.Type == LocationReport.CoreMessageType.AllRightsMessage ||
                    locRep.Type == LocationReport.CoreMessageType.HeartbeatMessage ||
                    locRep.Type == LocationReport.CoreMessageType.Gps1AntennaShortCircuit ||
                    locRep.Type == LocationReport.CoreMessageType.Gps1AntennaOpenCircuit ||
                    locRep.Type == LocationReport.CoreMessageType.Gps2AntennaShortCircuit ||
                    locRep.Type == LocationReport.CoreMessageType.Gps2AntennaOpenCircuit ||
                    locRep.Type == LocationReport.CoreMessageType.DeviceGps1FailedMessage ||
                    locRep.Type == LocationReport.CoreMessageType.DeviceGps2FailedMessage ||
                    locRep.Type == LocationReport.CoreMessageType.Gps1GpsLogFailed ||
                    locRep.Type == LocationReport.CoreMessageType.Gps2GpsLogFailed ||
                    locRep.Type == LocationReport.CoreMessageType.Gps2Gps1DeactivetedByGPS2
                    )
                {
                    locRep.IsCounted = currentIsCounted;
                }
                else
                {
                    // MovementEnd and NewReport set the ignore flag, so IgnitionOn reports right
                    // after them do not start a period. IgnitionOn leaves the flag as it is, and
                    // any other non-status type clears it.
                    if (locRep.Type == LocationReport.CoreMessageType.MovementStart) {
                        isMoving = true;
                        ignoreMovmentReports = false;
                    } else if ((locRep.Type == LocationReport.CoreMessageType.MovementEnd) || (locRep.Type == LocationReport.CoreMessageType.NewReport)) {
                        isMoving = false;
                        ignoreMovmentReports = true;
                    } else if (locRep.Type != LocationReport.CoreMessageType.IgnitionOn)
                    {
                        ignoreMovmentReports = false;
                    }

                    // A report counts if it is an IgnitionOn not suppressed by the flag, an
                    // IgnitionOff while moving, or any MovementStart.
                    if ((locRep.Type == LocationReport.CoreMessageType.IgnitionOn && !ignoreMovmentReports) ||
                        (isMoving && locRep.Type == LocationReport.CoreMessageType.IgnitionOff) ||
                        (locRep.Type == LocationReport.CoreMessageType.MovementStart)
                        )
                    {
                        currentIsCounted = true;
                        if (!prevIsCounted)
                        {
                            // Only the first counted report of a run sets the start; later counted
                            // reports just extend the run.
                            idleReportStartIndex = i;
                        }
                    }
                    else
                    {
                        currentIsCounted = false;
                        // The end becomes the previous non-status report, which is the last
                        // counted one when this report closes a run.
                        idleReportEndIndex = prevReportIndex;
                    }
                    bool updateIdleTimes = (prevIsCounted && !currentIsCounted);
                    if (updateIdleTimes)
                    {
                        // Start must lie before end, so a run of a single counted report records
                        // nothing. Example: IgnitionOn at 10:00 (index 0), IgnitionOn at 10:05
                        // (index 1), then IgnitionOff at 10:12 while not moving. Index 2 is
                        // uncounted, the end is 1, and the period is 5 minutes.
                        if (idleReportStartIndex < idleReportEndIndex)
                        {
                            LocationReportIdleDetails _idleReportStart = _locationReportIdleDetails[idleReportStartIndex];
                            LocationReportIdleDetails _idleReportEnd = _locationReportIdleDetails[idleReportEndIndex];

                            DateTime startDateTime, endDateTime;
                            if ((_idleReportStart.DateTime_Actual != null) && (_idleReportEnd.DateTime_Actual != null))
                            {
                                startDateTime = (DateTime)_idleReportStart.DateTime_Actual;
                                endDateTime = (DateTime)_idleReportEnd.DateTime_Actual;
                            }
                            else
                            {
                                throw new Exception("No date on report.");
                            }

                            TimeSpan _idleTimeSpan = endDateTime.Subtract(startDateTime);

                            // Spans under one second or under the minimum span are dropped: they
                            // neither count nor change the totals.
                            if ((_idleTimeSpan.TotalSeconds >= 1) && (_idleTimeSpan.Ticks >= _minTimeSpan.Ticks))
                            {
                                // The end report is linked to its start and given the span, so the
                                // detail list itself carries each recorded period.
                                _idleReportEnd.StartReportCore = _idleReportStart;
                                _idleReportEnd.IdleTime = _idleTimeSpan;
                                countIdleTimes += 1;

                                if (_idleTimeSpan > _maxIdleTime)
                                {
                                    _maxIdleTime = _idleTimeSpan;
                                }

                                _totalIdleTime = _totalIdleTime.Add(_idleTimeSpan);

                                _lastIdleTimeDuration = _idleTimeSpan;

                                _lastIdleTime = _idleReportEnd.DateTime_Actual;
                                _lastIdleTimeLocationReport = _idleReportEnd;
                            }
                        }
                    }

                    locRep.IsCounted = currentIsCounted;
                    prevReportIndex = i;
                    prevIsCounted = currentIsCounted;
                }
            }

            this._countIdleTime = countIdleTimes;
            if (countIdleTimes > 0)
            {
                // Ticks are divided as integers before the floor, so any remainder is dropped; 10
                // minutes over 4 periods gives 0:00:02:30. With no periods the average stays zero.
                _averageIdleTime = new TimeSpan((long)Math.Floor((double)(_totalIdleTime.Ticks / countIdleTimes)));
            }
        }

        /// <summary>
        /// Pairs each CoreIdleEnd with the most recent CoreIdleStart before it. The duration comes
        /// from the end report's info details rather than from the two timestamps.
        /// </summary>
        private void computeIdleTimeIdleReports()
        {
            LocationReportIdleDetails idleReportStart = null;
            int count = _locationReportIdleDetails.Count;
            int countIdle = 0;

            for (int i = 0; i < count; i++)
            {
                LocationReportIdleDetails locRepDetail = _locationReportIdleDetails[i];
                if (locRepDetail.Type == LocationReport.CoreMessageType.CoreIdleStart)
                {
                    // A second start before any end replaces the first, so only the latest start
                    // is paired.
                    idleReportStart = locRepDetail;
                    continue;
                }
                else if ((locRepDetail.Type == LocationReport.CoreMessageType.CoreIdleEnd) && (idleReportStart != null))
                {
                
                    // An end with no pending start is skipped. Clearing the start after pairing
                    // means each start is used at most once.
                    locRepDetail.StartReportCore = idleReportStart;
                    idleReportStart = null;

                    // get cycle time 
                    TimeSpan idleTime = (TimeSpan)locRepDetail.GetDurationFromInfoDetails();
                    if (idleTime > _maxIdleTime)
                    {
                        _maxIdleTime = idleTime;
                    }
                    _totalIdleTime = _totalIdleTime.Add(idleTime);

                    _lastIdleTimeDuration = idleTime;
                    _lastIdleTime = locRepDetail.DateTime_Actual;
                    _lastIdleTimeLocationReport = locRepDetail;
                    
                    countIdle++;
                }
            }

            this._countIdleTime = countIdle;
            if (countIdle > 0)
            {
                // Same truncating average as the other pass; zero paired periods leaves it at
                // zero.
                _averageIdleTime = new TimeSpan((long)Math.Floor((double)(_totalIdleTime.Ticks / countIdle)));
            }
        }

    }

}
