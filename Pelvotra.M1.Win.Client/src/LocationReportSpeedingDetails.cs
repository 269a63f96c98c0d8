/*
 * Wraps one LocationReport as a speeding event and, once an earlier wrapper is linked through
 * StartReportCore, works out values that span the two readings. Position and location text come
 * from the report's first MainReport, falling back to the end fields of its first TripReport.
 * Distance is the difference between odometer values parsed from each report's Info_Details. Fuel
 * consumption is the drop between two fuel readings, each converted by its own wrapper's
 * SummaryAnalogFuelDisplay. Duration is parsed from Info_Details for reports of type 29, and
 * otherwise is the gap between the two timestamps.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    public class LocationReportSpeedingDetails
    {
        /// <summary>
        /// Nothing in this class sets or reads this flag or _isCounted apart from their own
        /// properties.
        /// </summary>
        private bool _isSpeeding;
        private bool _isCounted;
        private LocationReport _locationReportCore;
        /// <summary>
        /// The earlier wrapper that opens this event. It is null until StartReportCore is assigned,
        /// and while it is null the Start* properties, Distance and FuelConsumption return "", null
        /// or 0.
        /// </summary>
        private LocationReportSpeedingDetails _startReport;
        /// <summary>
        /// Stays null until AddIntermediateReport is called for the first time, which creates the
        /// list.
        /// </summary>
        private List<LocationReport> _intermediateReports;
        /// <summary>
        /// SpeedingTime reads this value only when the core report's Type is not 29. For type 29
        /// the getter parses Info_Details and ignores whatever was set.
        /// </summary>
        private Nullable<TimeSpan> _speedingTime = null;
        private Logger objMainLogging;
        /// <summary>
        /// For "Odometer 1234.5 km|..." this captures Odometer "1234.5" and Unit "km". The number
        /// needs a decimal point, so "Odometer 1234 km" does not match.
        /// </summary>
        private const string kOdometerInfoDetailsPattern = @"Odometer\s(?<Odometer>\d+\.\d*?)\s(?<Unit>.*?)($|\|)";
        /// <summary>
        /// Built on the first call to GetOdometerFromInfoDetails and then shared by all instances.
        /// </summary>
        private static Regex rgxOdometerInfoDetailsPattern;
        private SummaryAnalogFuelDisplay _summaryAnalogFuel;

        public LocationReportSpeedingDetails(LocationReport locrep)
        {
            objMainLogging = TMClientSettings.Logger;
            _locationReportCore = locrep;
        }

        public bool IsSpeeding
        {
            get { return _isSpeeding; }
            set { _isSpeeding = value; }
        }

        public bool IsCounted
        {
            get { return _isCounted; }
            set { _isCounted = value; }
        }

        public Nullable<TimeSpan> SpeedingTime
        {
            get {
                if (_locationReportCore.Type == 29)
                {
                    return GetDurationFromInfoDetails();
                }
                else
                {
                    return _speedingTime;
                }                
            }
            set { _speedingTime = value; }
        }

        public int Type
        {
            get {
                if (_locationReportCore != null)
                {
                    return _locationReportCore.Type;
                }

                return 0;

            }
        }

        public List<LocationReport> IntermediateReports
        {
            get { return _intermediateReports; }
            set { _intermediateReports = value; }
        }

        public Nullable<DateTime> DateTime_Actual
        {
            get 
            {
                if (_locationReportCore != null) return _locationReportCore.DateTime_Actual; 
                return null;
            }
        }

        public Nullable<DateTime> StartDateTime_Actual
        {
            get 
            { 
                if (_startReport != null) return _startReport.DateTime_Actual; 
                return null;
            }
        }

        public string Latitude
        {
            get 
            {

                
                // MainReport takes priority over TripReport, and the TripReport fallback gives the
                // end latitude. The result is "" when the report has neither.
                var MainReport = _locationReportCore.MainReports.FirstOrDefault();
                var TripReport = _locationReportCore.TripReports.FirstOrDefault();
                if (MainReport != null)
                {
                    return MainReport.Latitude;
                }
                else if (TripReport != null)
                {
                    return TripReport.End_Latitude;
                }
                else {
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

                    // Uses the same MainReport-then-TripReport fallback on the start wrapper's
                    // core report. The fallback still reads End_Latitude, not a start field.
                    var MainReport = _startReport.LocationReportCore.MainReports.FirstOrDefault();
                    var TripReport = _startReport.LocationReportCore.TripReports.FirstOrDefault();
                    if (MainReport != null)
                    {
                        return MainReport.Latitude;
                    }
                    else if (TripReport != null)
                    {
                        return TripReport.End_Latitude;
                    }
                }
                return "";
            }
        }

        public string Longitude
        {
            get
            {
                var MainReport = _locationReportCore.MainReports.FirstOrDefault();
                var TripReport = _locationReportCore.TripReports.FirstOrDefault();
                if (MainReport != null)
                {
                    return MainReport.Longitude;
                }
                else if (TripReport != null)
                {
                    return TripReport.End_Longitude;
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
                    // Mirrors StartLatitude, and likewise falls back to the TripReport's
                    // End_Longitude.
                    var MainReport = _startReport.LocationReportCore.MainReports.FirstOrDefault();
                    var TripReport = _startReport.LocationReportCore.TripReports.FirstOrDefault();
                    if (MainReport != null)
                    {
                        return MainReport.Longitude;
                    }
                    else if (TripReport != null)
                    {
                        return TripReport.End_Longitude;
                    }
                }
                return "";
            }
        }

        public string Location
        {
            get 
            {
                // The text is built by resolveLocation, for example "2.45 km NE of Depot", or just
                // the landmark when the distance is zero.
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

        public double Distance
        {
            get
            {
                if (_startReport != null)
                {
                    // The result is 0 unless both reports have a MainReport to read Info_Details
                    // from.
                    var mainReport_LocationA = _startReport.LocationReportCore.MainReports.FirstOrDefault();
                    var mainReport_LocationB = _locationReportCore.MainReports.FirstOrDefault();
                    if (mainReport_LocationA == null || mainReport_LocationB == null)
                    {
                        return 0;
                    }

                    string infoDetailsA = mainReport_LocationA.Info_Details;
                    string infoDetailsB = mainReport_LocationB.Info_Details;

                    try
                    {
                        Nullable<double> odomA = GetOdometerFromInfoDetails(infoDetailsA);
                        Nullable<double> odomB = GetOdometerFromInfoDetails(infoDetailsB);

                        if(odomA.HasValue && odomB.HasValue)
                        {
                            // Start "Odometer 100.50 km" and end "Odometer 112.756 km" give
                            // Math.Round(12.256, 2) = 12.26, in whatever unit the readings use.
                            // The result is 0 if either reading fails to match, and a parse
                            // exception is logged before 0 is returned.
                            return Math.Round(odomB.Value - odomA.Value, 2);
                        }
                        return 0;
                    }
                    catch (Exception exp)
                    {
                        objMainLogging.Error("An error occured at LocationReportSpeedingDetails.Distance: " + exp.Message);
                    }
                    return 0;
                }
                return 0;
            }
        }

        private static Nullable<double> GetOdometerFromInfoDetails(string infoDetails)
        {
            // The Regex is compiled on the first call and reused for every later call.
            if (rgxOdometerInfoDetailsPattern == null)
            {
                rgxOdometerInfoDetailsPattern = new Regex(kOdometerInfoDetailsPattern, RegexOptions.Compiled);
            }

            Match mtch = rgxOdometerInfoDetailsPattern.Match(infoDetails);
            if (mtch.Success)
            {
                string odom = mtch.Groups["Odometer"].Value;
                if (!string.IsNullOrEmpty(odom))
                {
                    // The invariant culture makes '.' the decimal separator whatever the machine's
                    // locale is.
                    double num = Convert.ToDouble(odom, CultureInfo.InvariantCulture);
                    return num;
                }
            }

            return null;
        }

        public TimeSpan Duration
        {
            get 
            {
                // For type 29, a duration found in Info_Details wins. If none is found, the code
                // falls through to the timestamp difference.
                if (_locationReportCore.Type == 29)
                {
                    var durationFromInfoDetails = GetDurationFromInfoDetails();
                    if (durationFromInfoDetails.HasValue)
                    {
                        return durationFromInfoDetails.Value;
                    }
                }

                // Both timestamps must have values, so StartReportCore must be set. Otherwise
                // .Value throws InvalidOperationException. Example: start 10:00:00 and end
                // 10:04:30 give 00:04:30.
                DateTime StartTime = StartDateTime_Actual.Value;
                DateTime EndTime = DateTime_Actual.Value;
                TimeSpan durationTimeSpan = EndTime.Subtract(StartTime);

                return durationTimeSpan;
            }
        }

        public void AddIntermediateReport(LocationReport lr)
        {
            if (_intermediateReports == null)
            {
                _intermediateReports = new List<LocationReport>();
            }
            _intermediateReports.Add(lr);
        }

        static String resolveLocation(LocationReport report)
        {
            var mainReportLocation = report.MainReports.FirstOrDefault();
            var tripReportLocation = report.TripReports.FirstOrDefault();
            if (mainReportLocation != null)
            {
                // The stored distance is divided by 1000 and labelled km. A null or zero distance
                // returns only the trimmed landmark.
                double distance = 0;
                if (mainReportLocation.Distance != null)
                    distance = (double)(mainReportLocation.Distance / 1000.0);
                string bearing = mainReportLocation.Bearing;
                string landmark = mainReportLocation.Landmark.Trim();
                if (distance == 0)
                {
                    return landmark;
                }
                // A Distance of 2450 with Bearing "NE" and Landmark "Depot" gives "2.45 km NE of
                // Depot". The number uses the current culture's decimal separator.
                return distance.ToString("0.00") + " km "
                            + bearing + " of "
                            + landmark;
            } //assuming single detail.
            else if (tripReportLocation != null)
            {
                // The TripReport branch builds the same text from the End_* fields.
                double distance = 0;
                if (tripReportLocation.End_Distance != null)
                    distance = (double)(tripReportLocation.End_Distance / 1000.0);
                string bearing = tripReportLocation.End_Bearing;
                string landmark = tripReportLocation.End_Landmark.Trim();
                if (distance == 0)
                {
                    return landmark;
                }
                return distance.ToString("0.00") + " km "
                            + bearing + " of "
                            + landmark;
            } //assuming single detail.
            else {
                return "";
            }
        }

        public LocationReport LocationReportCore
        {
            get { return _locationReportCore; }
        }

        public LocationReportSpeedingDetails StartReportCore
        {
            get { return _startReport; }
            set { _startReport = value; }
        }

        /// <summary>
        /// Returns SpeedKPH
        /// </summary>
        public Nullable<double> SpeedKPH
        {
            get
            {
                MainReport mainReport = null;
                // Prefers the start report's MainReport. If that MainReport exists but has a null
                // Speed, the current report is not consulted and the result is null.
                if (_startReport != null && _startReport.LocationReportCore != null)
                {
                    mainReport = _startReport.LocationReportCore.MainReports.FirstOrDefault();
                }

                if(mainReport == null)
                {
                    mainReport = _locationReportCore.MainReports.FirstOrDefault();
                }

                if (mainReport != null)
                {
                    
                    // The stored speed is divided by 1000, so 85000 gives 85.
                    if (mainReport.Speed != null)
                        return mainReport.Speed / 1000;
                }
                return null;
            }
        }
        
        /// <summary>
        /// Returns Fuel in Litre
        /// </summary>
        public double Fuel
        {
            get 
            {
                var MainReport = _locationReportCore.MainReports.FirstOrDefault();
                // A result of 0 can mean an empty tank or missing data. This includes the case
                // where no SummaryAnalogFuel has been assigned to this wrapper.
                if (MainReport == null || string.IsNullOrEmpty(MainReport.Info_Details) || _summaryAnalogFuel == null)
                {
                    return 0;
                }
                else {
                    //get FuelReading
                    var analogData = SummaryAnalogFuelDisplay.GetAnalogDataFromIdleInfoDetails(MainReport.Info_Details);
                    if (!analogData.HasValue)
                    {
                        return 0;
                    }
                    else {
                        var fuelLevel = _summaryAnalogFuel.GetFuelReadingForAnalogDataNormal(analogData.Value);
                        if (!fuelLevel.HasValue)
                        {
                            return 0;
                        }
                        else {
                            return fuelLevel.Value;
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Fuel consumed since the start report
        /// </summary>
        public double FuelConsumption
        {
            get
            {
                if (_startReport != null)
                {
                    // The start reading uses the start wrapper's own SummaryAnalogFuel. If that
                    // wrapper has none, its reading is 0 and the result is 0.
                    double startFuelReading = _startReport.Fuel;
                    double stopFuelReading = Fuel;
                    double difference = startFuelReading - stopFuelReading;
                    // Start 52.3 and end 47.85 give 4.45. A rise in level between the two readings
                    // gives a negative difference, which is clamped to 0.
                    if (difference < 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return Math.Round(difference, 2);
                    }
                }
                return 0;
            }
        }

        public string FuelConsumptionWithUnit {
            get {
                // SummaryAnalogFuel must be assigned before this getter is read. Without
                // calibration it returns "---", otherwise the consumption followed by the
                // display's FuelUnit.
                if (!_summaryAnalogFuel.IsAnalogCalibrationSet)
                {
                    return "---";
                }
                var fuelConsumption = FuelConsumption;
                return String.Format("{0} {1}", fuelConsumption, _summaryAnalogFuel.FuelUnit);
            }
        }

        public SummaryAnalogFuelDisplay SummaryAnalogFuel
        {
            get { return _summaryAnalogFuel; }
            set { _summaryAnalogFuel = value; }
        }

        public Nullable<System.TimeSpan> GetDurationFromInfoDetails() 
        {
            var MainReport = _locationReportCore.MainReports.FirstOrDefault();
            if(MainReport == null || string.IsNullOrEmpty(MainReport.Info_Details)) {
                return null;
            }

            Nullable<System.TimeSpan> duration = null;            ;
            const string kDurationKey = "duration";
            
            if (MainReport != null && MainReport.Info_Details.Contains(kDurationKey))
            {
                string speedingInfo = MainReport.Info_Details;
                // Takes the text between the first "duration" and the next "|", trims it and
                // parses it as a TimeSpan. For example, "...|duration 00:03:15|..." gives
                // 00:03:15.
                int start = speedingInfo.IndexOf("duration");
                int end = speedingInfo.IndexOf("|", start);

                // If no "|" follows the key, end is -1 and the result stays null. A malformed
                // value makes TimeSpan.Parse throw a FormatException, which is not caught here.
                if (end >= 0 && start >= 0)
                {
                    // Despite its name, length is the index just past the key, and calLength is
                    // the number of characters up to the "|".
                    int length = start + kDurationKey.Length;
                    int calLength = end - length;
                    string duration_string = speedingInfo.Substring(length, calLength).Trim();
                    duration = System.TimeSpan.Parse(duration_string);
                }
            }
            return duration;
        }
    }
}
