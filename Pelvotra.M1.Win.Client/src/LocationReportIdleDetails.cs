/*
 * Adapts one LocationReport for an idle-time listing. Position, location text, timestamp and type
 * label are read from the first MainReport, falling back to the first TripReport's end values.
 * Callers pair each row with a start row through StartReportCore and attach a
 * SummaryAnalogFuelDisplay, and the Start* properties and FuelConsumption then compare the two
 * rows. Idle duration comes either from a value the caller sets or, for INFO_IDLE_END reports,
 * from the duration text in the report's details. Fuel figures need the calibration object to turn
 * an analog reading into a fuel level.
 */
using System;
using Pelvotra.M1.Core;
using System.Linq;

namespace Pelvotra.M1.Win.Client
{
    public class LocationReportIdleDetails
    {
        /// <summary>
        /// Idle and counted flags are plain caller-set state, and nothing in this class reads them.
        /// </summary>
        private bool _isIdle;
        private bool _isCounted;
        /// <summary>
        /// Only used when the report is not INFO_IDLE_END; otherwise IdleTime ignores it.
        /// </summary>
        private TimeSpan? _idleTime = null;
        private LocationReport _locationReportCore;
        /// <summary>
        /// Row for the start of the same idle period. While it is null, every Start* property
        /// returns its empty value and FuelConsumption is 0.
        /// </summary>
        private LocationReportIdleDetails _startReport;
        /// <summary>
        /// Calibration used to convert analog readings to fuel; when it is null, Fuel is 0.
        /// </summary>
        private SummaryAnalogFuelDisplay _summaryAnalogFuel;

        /// <summary>
        /// The wrapped report is fixed at construction; only the start row, flags, idle time and
        /// fuel calibration can change afterwards.
        /// </summary>
        public LocationReportIdleDetails(LocationReport locrep)
        {
            _locationReportCore = locrep;
        }

        public bool IsIdle
        {
            get
            {
                return _isIdle;
            }
            set
            {
                _isIdle = value;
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

        public TimeSpan? IdleTime
        {
            get 
            {
                // INFO_IDLE_END reports carry their own duration, so the parsed value wins over
                // any assigned IdleTime and is parsed again on each read.
                if (_locationReportCore.Type == (int)Constants.msgType.INFO_IDLE_END)
                {
                    return GetDurationFromInfoDetails();
                }

                return _idleTime;
            }
            set
            {
                _idleTime = value;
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

        public string StringType
        {
            get
            {
                if (_locationReportCore != null)
                {
                    // Maps the numeric message type to a label. Any code not listed here,
                    // including INFO_IDLE_END, falls through to "Info", as does a null report.
                    if (_locationReportCore.Type == (int)Constants.msgType.INFO)
                        return "Info";
                    else if (_locationReportCore.Type == (int)Constants.msgType.TRIP)
                        return "Trip";
                    else if (_locationReportCore.Type == (int)Constants.msgType.TRIP_START)
                        return "TripStart";
                    else if (_locationReportCore.Type == (int)Constants.msgType.MOTION_ALARM)
                        return "MotionAlarm";
                    else if (_locationReportCore.Type == (int)Constants.msgType.POWER)
                        return "Power";
                    else if (_locationReportCore.Type == (int)Constants.msgType.IGNITION_ON)
                        return "IgnitionOn";
                    else if (_locationReportCore.Type == (int)Constants.msgType.IGNITION_OFF)
                        return "IgnitionOff";
                    else if (_locationReportCore.Type == (int)Constants.msgType.SENSOR_ON)
                        return "SensorOn";
                    else if (_locationReportCore.Type == (int)Constants.msgType.SENSOR_OFF)
                        return "SensorOff";
                    else if (_locationReportCore.Type == (int)Constants.msgType.SOS)
                        return "SOS";
                    else if (_locationReportCore.Type == (int)Constants.msgType.SPEEDING)
                        return "Speed";
                    else if (_locationReportCore.Type == (int)Constants.msgType.STOPPED)
                        return "Stopped";
                    else if (_locationReportCore.Type == (int)Constants.msgType.MOVING)
                        return "Moving";
                    else if (_locationReportCore.Type == (int)Constants.msgType.PARKED)
                        return "Parked";
                    else if (_locationReportCore.Type == (int)Constants.msgType.DISABLE_ON)
                        return "DisableOn";
                    else if (_locationReportCore.Type == (int)Constants.msgType.DISABLE_OFF)
                        return "DisableOff";
                    else if (_locationReportCore.Type == (int)Constants.msgType.ZONE)
                        return "Zone";
                    else if (_locationReportCore.Type == (int)Constants.msgType.ACCEL)
                        return "Accel";
                    else if (_locationReportCore.Type == (int)Constants.msgType.DECEL)
                        return "Decel";
                    else if (_locationReportCore.Type == (int)Constants.msgType.NEAREST_LOCATION)
                        return "NearestLocation";
                    else if (_locationReportCore.Type == (int)Constants.msgType.TILT_ALARM)
                        return "TiltAlarm";
                    else if (_locationReportCore.Type == (int)Constants.msgType.IDLE_ALARM)
                        return "IdleAlarm";
                    else if (_locationReportCore.Type == (int)Constants.msgType.INPUT_ON)
                        return "InputOn";
                    else if (_locationReportCore.Type == (int)Constants.msgType.INPUT_OFF)
                        return "InputOff";
                }
                return "Info";
            }
        }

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
                // Reads the start row's own timestamp, so a start row without a report also yields
                // null.
                if (_startReport != null)
                    return _startReport.DateTime_Actual;
                return null;
            }
        }

        public string Latitude
        {
            get
            {
                // A MainReport position is preferred and a TripReport supplies its end point
                // instead; with neither, the result is an empty string.
                MainReport mr = _locationReportCore.MainReports.FirstOrDefault();
                TripReport tr = _locationReportCore.TripReports.FirstOrDefault();
                if (mr != null)
                {
                    return mr.Latitude;
                }
                else if (tr != null)
                {
                    return tr.End_Latitude;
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
                    // Looks at the start row's underlying report directly rather than through its
                    // Latitude property, using the same MainReport-then-TripReport order.
                    MainReport mr = _startReport.LocationReportCore.MainReports.FirstOrDefault();
                    TripReport tr = _startReport.LocationReportCore.TripReports.FirstOrDefault();

                    if (mr != null)
                    {
                        return mr.Latitude;
                    }
                    else if (tr != null)
                    {
                        return tr.End_Latitude;
                    }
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
                if (mr != null)
                {
                    return mr.Longitude;
                }
                else if (tr != null)
                {
                    return tr.End_Longitude;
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
                    MainReport mr = _startReport.LocationReportCore.MainReports.FirstOrDefault();
                    TripReport tr = _startReport.LocationReportCore.TripReports.FirstOrDefault();

                    if (mr != null)
                    {
                        return mr.Longitude;
                    }
                    else if (tr != null)
                    {
                        return tr.End_Longitude;
                    }
                }
                return "";
            }
        }

        public string Location
        {
            get
            {
                // Formatted by resolveLocation, which holds the distance, bearing and landmark
                // rules.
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
        /// Builds a readable place from the first MainReport, or else from the first TripReport's
        /// end fields. With a distance, the text gives the distance in km, the bearing and the
        /// landmark: Distance 3000 with bearing N and landmark Depot gives "3.00 km N of Depot". A
        /// missing or zero distance gives just the trimmed landmark, and a report with neither
        /// record gives an empty string.
        /// </summary>
        private static string resolveLocation(LocationReport report)
        {
            MainReport rptMain = report.MainReports.FirstOrDefault();
            TripReport rptTrip = report.TripReports.FirstOrDefault();

            if (rptMain != null)
            {
                double distance = 0;
                // Distance is divided by 1000 to match the " km " text; a null Distance leaves it
                // at 0.
                if (rptMain.Distance.HasValue)
                    distance = (double)(rptMain.Distance / 1000);

                string bearing = rptMain.Bearing;


                string landmark = rptMain.Landmark.Trim();

                // Only an exact 0 drops the distance and bearing prefix.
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
            else
            {
                return "";
            }
        }

        public LocationReport LocationReportCore
        {
            get { return this._locationReportCore; }
        }

        public LocationReportIdleDetails StartReportCore
        {
            get { return _startReport; }
            set { _startReport = value; }
        }

        /// <summary>
        /// Fuel level at this row: the analog value is pulled from the first MainReport's
        /// Info_Details and then mapped through the calibration. Any missing piece yields 0: no
        /// MainReport, empty details, no calibration object, an unparsable reading or no mapped
        /// level.
        /// </summary>
        public double Fuel
        {
            get
            {
                MainReport mainRep = _locationReportCore.MainReports.FirstOrDefault();
                if (mainRep == null || (string.IsNullOrEmpty(mainRep.Info_Details) || _summaryAnalogFuel == null))
                    return 0;

                double? analogReading = SummaryAnalogFuelDisplay.GetAnalogDataFromIdleInfoDetails(mainRep.Info_Details);

                if (analogReading == null)
                    return 0;

                double? fuelReading = _summaryAnalogFuel.GetFuelReadingForAnalogDataNormal((double)analogReading);

                if (fuelReading == null)
                    return 0;
                else
                    return (double)fuelReading;
            }
        }

        /// <summary>
        /// Fuel used since the start row is the start level minus the current level, floored at 0
        /// and rounded to two places. For example, 40.256 at start and 35.1 now gives 5.156,
        /// returned as 5.16.
        /// </summary>
        public double FuelConsumption
        {
            get
            {
                if (_startReport == null)
                    return 0;
                double startReportFuelLevel = this._startReport.Fuel;
                double currentReportFuelLevel = this.Fuel;

                double consumptionResult = startReportFuelLevel - currentReportFuelLevel;
                // A current level higher than the start level is reported as 0 rather than as
                // negative consumption.
                if (consumptionResult < 0)
                    return 0;
                else
                    return Math.Round(consumptionResult, 2);
            }
        }

        /// <summary>
        /// Display text for consumption with the calibration's unit, or "---" when no analog
        /// calibration is set. SummaryAnalogFuel must be assigned before this is read.
        /// </summary>
        public string FuelConsumptionWithUnit
        {
            get
            {
                if (!this._summaryAnalogFuel.IsAnalogCalibrationSet)
                    return "---";

                double theFuelConsumption = this.FuelConsumption;
                // Joins the number and the unit with one space, so 5.16 and unit L give "5.16 L".
                return string.Format("{0} {1}", theFuelConsumption, this._summaryAnalogFuel.FuelUnit);
            }
        }

        public SummaryAnalogFuelDisplay SummaryAnalogFuel
        {
            get { return this._summaryAnalogFuel; }
            set { this._summaryAnalogFuel = value; }
        }

        /// <summary>
        /// Extracts the idle duration from the first MainReport's Info_Details. The text between
        /// the word "duration" and the next "|" after it is trimmed and parsed as a TimeSpan, so
        /// "duration 00:12:30|" gives 12 minutes 30 seconds.
        /// </summary>
        public TimeSpan? GetDurationFromInfoDetails()
        {
            MainReport mainRep = _locationReportCore.MainReports.FirstOrDefault();
            // No MainReport or empty details means no duration, returned as null.
            if (mainRep == null || string.IsNullOrEmpty(mainRep.Info_Details)) 
                return null;

            TimeSpan? result = null;

            string durationTag = "duration";

            if (mainRep != null && mainRep.Info_Details.Contains(durationTag))
            {
                string infoDetails = mainRep.Info_Details;

                int durationTagIndex = infoDetails.IndexOf(durationTag);
                // The separator search starts at the tag, so earlier "|" characters are ignored;
                // with no "|" after the tag, the result stays null.
                int indexFirstSeparator = infoDetails.IndexOf("|", durationTagIndex);

                if (indexFirstSeparator >= 0 && durationTagIndex >= 0)
                {
                    // The value starts right after the eight-character tag and runs up to, but not
                    // including, the separator.
                    int idleDurationStart = durationTagIndex + durationTag.Length;
                    int idleDurationLength = indexFirstSeparator - idleDurationStart;

                    string idleDurationString = infoDetails.Substring(idleDurationStart, idleDurationLength).Trim();
                    // Text that is not a valid TimeSpan makes TimeSpan.Parse throw a
                    // FormatException, which this method does not catch.
                    result = TimeSpan.Parse(idleDurationString);
                }
            }

            return result;
        }
    }
}
