/*
 * Summarizes speeding for one device from its location reports. The constructor wraps each report
 * in a LocationReportSpeedingDetails, and every detail shares one SummaryAnalogFuelDisplay. The
 * display mode then picks one of two passes to find speeding episodes. Each pass records an
 * episode on its closing detail (start detail, intermediate reports, duration) and adds to the
 * count, total, last and average duration and the distance. The read-only properties format these
 * values for binding, with durations shown as d:hh:mm:ss. Totals are computed once, in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace Pelvotra.M1.Win.Client
{
    public class SummarySpeedingDisplay : INotifyPropertyChanged
    {
        List<Core.LocationReport> _locationReports;
        /// <summary>
        /// Holds one detail per report in the same order, so index k in the compute passes points
        /// to the same position in both lists.
        /// </summary>
        List<LocationReportSpeedingDetails> _locationReportSpeedingDetails;

        Core.Device _device;
        TimeSpan _maxSpeedingTime;
        TimeSpan _totalSpeedingTime;
        double _totalDistance;
        TimeSpan _averageSpeedingTime;
        DateTime? _lastSpeedingTime;
        TimeSpan _lastSpeedingTimeDuration;
        LocationReportSpeedingDetails _lastSpeedingTimeLocationReport;
        int _countSpeedingTime;
        /// <summary>
        /// Threshold in KPH for the ignition and movement pass. A report qualifies when its speed
        /// is at least this value, so equal speed counts as speeding.
        /// </summary>
        double _minSpeedKPH;
        SummarySpeedingDisplayMode _displayMode;

        SummaryAnalogFuelDisplay _summaryAnalogFuel;

        public SummarySpeedingDisplay(Core.Device device, List<Core.LocationReport> reports, double speed, SummarySpeedingDisplayMode displayMode)
        {
            // Both dates are the current time, and the instance is used for the fuel setup that
            // every detail shares. It must exist before LocationReports is set, because the setter
            // hands it to each detail.
            _summaryAnalogFuel = new SummaryAnalogFuelDisplay(device, DateTime.Now, DateTime.Now);
            _summaryAnalogFuel.GetAnalogFuelSetup();

            this.LocationReports = reports;
            this.DeviceCore = device;
            // Must be set before the pass runs. Only the ignition and movement pass reads it; the
            // speed-report pass ignores it.
            this._minSpeedKPH = speed;
            this._displayMode = displayMode;

            // SpeedReports mode relies on report types that open and close an episode. Any other
            // mode infers episodes from each report's type and speed.
            if (displayMode == SummarySpeedingDisplayMode.SpeedReports)
            {
                computeSpeedingReports();
            }
            else
            {
                computeSpeedingIgnitionAndMovementReports();
            }
        }

        public List<Core.LocationReport> LocationReports
        {
            get { return _locationReports; }
            // Replaces the details list even for null or empty input, so
            // LocationReportSpeedingDetails is never null afterwards. It does not rerun the
            // totals.
            set
            {
                _locationReports = value;
                _locationReportSpeedingDetails = new List<LocationReportSpeedingDetails>();

                if (_locationReports != null && _locationReports.Count > 0)
                {
                    initLocReportSpeedingDetails();
                }
            }
        }

        public List<LocationReportSpeedingDetails> LocationReportSpeedingDetails
        {
            get { return _locationReportSpeedingDetails; }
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
                // Takes the last report in list order, which is the latest time only if the
                // reports are sorted by time.
                if (_locationReports != null && _locationReports.Count > 0)
                {
                    return _locationReports[_locationReports.Count - 1].DateTime_Actual;
                }

                return null;
            }
        }

        public double TotalDistance
        {
            get { return Math.Round(_totalDistance, 2); } //In KMs
        }

        public string MaxSpeedingTime
        {
            // Custom TimeSpan format with escaped colons: 1 day 2 h 3 min 4 s shows as 1:02:03:04.
            get { return String.Format("{0:d\\:hh\\:mm\\:ss}", _maxSpeedingTime); }
        }

        public string TotalSpeedingTime
        {
            get { return String.Format("{0:d\\:hh\\:mm\\:ss}", _totalSpeedingTime); }
        }

        public string AverageSpeedingTime
        {
            get { return String.Format("{0:d\\:hh\\:mm\\:ss}", _averageSpeedingTime); }
        }

        public DateTime? LastSpeedingTime
        {
            get { return _lastSpeedingTime; }
        }

        public string LastSpeedingTimeDuration
        {
            get { return String.Format("{0:d\\:hh\\:mm\\:ss}", _lastSpeedingTimeDuration); }
        }

        public int CountSpeedingTime
        {
            get { return _countSpeedingTime; }
        }

        public double TotalFuelConsumption
        {
            get
            {
                // Sums fuel over every detail, not only those inside speeding episodes, then
                // rounds to two decimals.
                double totalConsumptionInLiter = 0;

                foreach (var details in _locationReportSpeedingDetails)
                {
                    totalConsumptionInLiter += details.FuelConsumption;
                }

                return Math.Round(totalConsumptionInLiter, 2);
            }
        }

        public string TotalFuelConsumptionWithUnit
        {
            get 
            {
                // Null means no fuel display exists, while "---" means analog calibration is
                // missing, so no amount is shown.
                if (_summaryAnalogFuel == null)
                {
                    return null;
                }

                if (!_summaryAnalogFuel.IsAnalogCalibrationSet)
                {
                    return "---";
                }

                var amount = TotalFuelConsumption;

                return String.Format("{0} {1}", amount, _summaryAnalogFuel.FuelUnit);
            }
        }
        #endregion
        #region Function Private
        private void initLocReportSpeedingDetails()
        {
            foreach (Core.LocationReport report in _locationReports)
            {
                LocationReportSpeedingDetails details = new LocationReportSpeedingDetails(report);
                details.SummaryAnalogFuel = this._summaryAnalogFuel;

                _locationReportSpeedingDetails.Add(details);
            }
        }

        /// <summary>
        /// Finds episodes as runs of consecutive reports of type 12 or 10 whose speed meets the
        /// threshold. speedStarted holds the current report's state and speedStarted0 the previous
        /// one's. A run opens at the first qualifying report after a non-qualifying one and closes
        /// at the next non-qualifying report. Example: flags F,T,T,F give start 1, end 3,
        /// intermediate reports 1 and 2, and duration time(3) minus time(1). A run still open at
        /// the last report is never counted.
        /// </summary>
        private void computeSpeedingIgnitionAndMovementReports()
        {
            bool speedStarted = false;
            bool speedStarted0 = false;
            int speedStartMark = -1;
            int speedEndMark = -1;
            int count = 0;

            int countLocReportSpeedDetails = _locationReportSpeedingDetails.Count;

            for (int k = 0; k < countLocReportSpeedDetails; k++)
            {
                LocationReportSpeedingDetails detail = _locationReportSpeedingDetails[k];

                // A null speed makes the report non-qualifying, so it ends any open run.
                if ((detail.Type == 12 || detail.Type == 10) &&
                    detail.SpeedKPH != null && _minSpeedKPH <= detail.SpeedKPH)
                {
                    speedStarted = true;

                    // Only the first report of a run sets the start; later qualifying reports
                    // leave it unchanged.
                    if (!speedStarted0)
                    {
                        speedStartMark = k;
                    }
                }
                else
                {
                    speedStarted = false;
                    speedEndMark = k;
                }

                if (speedStarted0 && speedStarted == false && speedStartMark < speedEndMark)
                {
                    LocationReportSpeedingDetails detailStart = _locationReportSpeedingDetails[speedStartMark];
                    LocationReportSpeedingDetails detailEnd = _locationReportSpeedingDetails[speedEndMark];

                    // Skip and Take keep the start report and leave out the closing one: start 1
                    // and end 3 take indexes 1 and 2.
                    List<LocationReportSpeedingDetails> intermediateReports = _locationReportSpeedingDetails
                        .Skip(speedStartMark)
                        .Take(speedEndMark - speedStartMark)
                        .ToList();

                    detailEnd.IntermediateReports = intermediateReports
                        .Cast<LocationReportSpeedingDetails>()
                        .Select(r => r.LocationReportCore)
                        .ToList();

                    // An episode whose start or end has no time aborts the whole summary.
                    if (detailStart.DateTime_Actual == null || detailEnd.DateTime_Actual == null)
                    {
                        throw new Exception("No date on report.");
                    }

                    DateTime csef1 = detailStart.DateTime_Actual.Value;
                    DateTime csef2 = detailEnd.DateTime_Actual.Value;

                    TimeSpan duration1 = csef2.Subtract(csef1);

                    detailEnd.StartReportCore = detailStart;
                    detailEnd.SpeedingTime = duration1;

                    // Distance comes from the closing detail alone and is not summed over the run.
                    _totalDistance += detailEnd.Distance;

                    count++;

                    _totalSpeedingTime = _totalSpeedingTime.Add(duration1);
                    _lastSpeedingTimeDuration = duration1;
                    _maxSpeedingTime = duration1 > _maxSpeedingTime ? duration1 : _maxSpeedingTime;
                    _lastSpeedingTime = detailEnd.DateTime_Actual;
                    _lastSpeedingTimeLocationReport = detailEnd;
                }

                // Set after the check, so each report is flagged by whether it qualified itself,
                // and the closing report is left unflagged.
                detail.IsCounted = speedStarted;
                speedStarted0 = speedStarted;
            }

            _countSpeedingTime = count;

            if (count > 0)
            {
                // Ticks divided by count is integer division, so it already truncates: 10 minutes
                // over 3 episodes gives 3 min 20 s.
                _averageSpeedingTime = new TimeSpan((long)Math.Floor((double)(_totalSpeedingTime.Ticks / count)));
            }
        }

        /// <summary>
        /// Pairs a report of type 27, which opens an episode, with the next type 29 report, which
        /// closes it. A second 27 before a 29 moves the start to the later report, and a 29 with no
        /// open start is ignored. Duration comes from the closing detail's info rather than from
        /// timestamps, and the speed threshold is not used.
        /// </summary>
        private void computeSpeedingReports()
        {
            LocationReportSpeedingDetails speedStarted = null;

            int count = _locationReportSpeedingDetails.Count;
            int totSpeedingTime = 0;
            int speedStartMark = -1;
            int speedEndMark = -1;

            for (int k = 0; k < count; k++)
            {
                LocationReportSpeedingDetails detail = _locationReportSpeedingDetails[k];

                if (detail.Type == 27)
                {
                    speedStarted = detail;

                    speedStartMark = k;
                }
                else if (detail.Type == 29 && speedStarted != null)
                {
                    detail.StartReportCore = speedStarted;

                    speedStarted = null;

                    speedEndMark = k;

                    // Intermediate reports are attached only when the close comes after the start.
                    // They include the opening report but not the closing one.
                    if (speedEndMark > speedStartMark)
                    {
                        List<LocationReportSpeedingDetails> intermediateReports = _locationReportSpeedingDetails
                            .Skip(speedStartMark)
                            .Take(speedEndMark - speedStartMark)
                            .ToList();

                        detail.IntermediateReports = intermediateReports
                            .Cast<LocationReportSpeedingDetails>()
                            .Select(r => r.LocationReportCore)
                            .ToList();
                    }

                    _totalDistance += detail.Distance;

                    TimeSpan finalSpeedingTime = (TimeSpan)detail.GetDurationFromInfoDetails();
                    _totalSpeedingTime = _totalSpeedingTime.Add(finalSpeedingTime);
                    _lastSpeedingTimeDuration = finalSpeedingTime;
                    _maxSpeedingTime = finalSpeedingTime > _maxSpeedingTime ? finalSpeedingTime : _maxSpeedingTime;
                    _lastSpeedingTime = detail.DateTime_Actual;
                    _lastSpeedingTimeLocationReport = detail;

                    totSpeedingTime++;
                }
            }

            _countSpeedingTime = totSpeedingTime;

            if (totSpeedingTime > 0)
            {
                _averageSpeedingTime = new TimeSpan((long)Math.Floor((double)(_totalSpeedingTime.Ticks / totSpeedingTime)));
            }
        }
        #endregion
    }
}
