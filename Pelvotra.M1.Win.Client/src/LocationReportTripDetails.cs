/*
 * Wraps one LocationReport as a trip and reads nearly everything from its first TripReport. Time
 * strings have ".00" removed and are then normalised by Utilities.TripTimeFormat. Positions and
 * location text are read directly, while distance and average speed are divided by 1000 and
 * rounded to two places. Full start and end DateTimes combine the date of the report's
 * DateTime_Actual with the trip's time-of-day fields, and the start moves back one day when it
 * would otherwise fall after the end. Most members require a TripReport to exist, and those that
 * build dates also require DateTime_Actual to have a value.
 */
using System;
using System.Linq;
using Pelvotra.M1.Configuration;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    public class LocationReportTripDetails
    {
        private LocationReport _locationReportCore;

        public LocationReportTripDetails(LocationReport locrep)
        {
            _locationReportCore = locrep;
        }

        public string TripTime
        {
            // "00:11:07.00" becomes "00:11:07" before formatting. Replace removes every ".00" in
            // the string, not only a trailing one.
            get
            {
                //"00:11:07.00"
                return Utilities.TripTimeFormat(_locationReportCore.TripReports.FirstOrDefault().Trip_Time.Replace(".00", string.Empty));

            }
        }

        /// <summary>
        /// Returns trip time in timespan
        /// </summary>
        public TimeSpan TripTimeSpan
        { 
            get 
            {
                // Parses the same string that TripTime returns. It throws FormatException if the
                // formatted text is not a valid TimeSpan.
                return TimeSpan.Parse(Utilities.TripTimeFormat(_locationReportCore.TripReports.FirstOrDefault().Trip_Time.Replace(".00", string.Empty)));
            }
        }

        public DateTime DateTime_Actual
        {
            // Throws InvalidOperationException when the report has no DateTime_Actual.
            get { return _locationReportCore.DateTime_Actual.Value; }
        }

        public int Type
        {
            get
            {
                if (_locationReportCore != null)
                {
                    return _locationReportCore.Type;
                }

                return 0;

            }
        }

        //StartTime
        public string StartDateTime_Actual
        {
            get {
                //"17:30:52.00" is the format of Start_Time
                return Utilities.TripTimeFormat(_locationReportCore.TripReports.FirstOrDefault().Start_Time.Replace(".00",string.Empty));
            }
        }

        public DateTime StartDateTime_ActualDT
        {
            get {
                DateTime locationRepDateTime = this._locationReportCore.DateTime_Actual.Value;
                int year = locationRepDateTime.Year;
                int month = locationRepDateTime.Month;
                int day = locationRepDateTime.Day;
                
                TimeSpan ts = TimeSpan.Parse(Utilities.TripTimeFormat(_locationReportCore.TripReports.FirstOrDefault().Start_Time.Replace(".00", string.Empty)));
                // Only Hours, Minutes and Seconds are taken from the parsed time, so any day or
                // fractional part is dropped.
                DateTime rtrDateTime = new DateTime(year, month, day, ts.Hours, ts.Minutes, ts.Seconds);

                DateTime endDateTime = EndDateTime_ActualDT;

                // Example: the report is dated the 2nd, Start_Time is "23:50:10.00" and End_Time
                // is "00:20:05.00". The start is first built as the 2nd at 23:50:10, which is
                // after the end on the 2nd at 00:20:05, so it becomes the 1st at 23:50:10.
                if (rtrDateTime > endDateTime)
                {
                    //rtrDateTime > EndDateTime => start time is prev day
                    rtrDateTime = rtrDateTime.AddDays(-1);
                }
                return rtrDateTime;
            }
        }


        //EndTime
        public string EndDateTime_Actual
        { 
            get {
                if (_locationReportCore != null)
                {
                    //"17:30:52.00" is the format of End_Time
                    return Utilities.TripTimeFormat(_locationReportCore.TripReports.FirstOrDefault().End_Time.Replace(".00", string.Empty));
                }
                return null;
            }
        }

        
        public DateTime EndDateTime_ActualDT
        {
            get
            {
                DateTime locationRepDateTime = this._locationReportCore.DateTime_Actual.Value;
                int year = locationRepDateTime.Year;
                int month = locationRepDateTime.Month;
                int day = locationRepDateTime.Day;

                TimeSpan ts = TimeSpan.Parse(Utilities.TripTimeFormat(_locationReportCore.TripReports.FirstOrDefault().End_Time.Replace(".00", string.Empty)));

                // The end time always takes the report's own date and is never shifted.
                // StartDateTime_ActualDT relies on this when it decides to move the start back a
                // day.
                return new DateTime(year, month, day, ts.Hours, ts.Minutes, ts.Seconds);
            }
        }
        
        public string StartLatitude
        {
            // This and the other coordinate properties return the TripReport's raw strings without
            // any conversion.
            get { return _locationReportCore.TripReports.FirstOrDefault().Start_Latitude; }
        }

        public string EndLatitude
        {
            get { return _locationReportCore.TripReports.FirstOrDefault().End_Latitude; }
        }

        public string StartLongitude
        {
            get { return _locationReportCore.TripReports.FirstOrDefault().Start_Longitude; }
        }

        

        public string EndLongitude
        {
            get { return _locationReportCore.TripReports.FirstOrDefault().End_Longitude; }
        }

        public string StartLocation
        {
            get 
            {
                return resolveStartLocation(_locationReportCore);
            }
        }

        static String resolveStartLocation(LocationReport report)
        {
            var tripReportLocation = report.TripReports.FirstOrDefault();
            if (tripReportLocation != null)
            {
                // Start_Distance is divided by 1000 and labelled km. A Start_Distance of 1500 with
                // Start_Bearing "W" and Start_Landmark "Depot" gives "1.50 km W of Depot", while a
                // null or zero distance gives only the landmark.
                double distance = 0;
                if (tripReportLocation.Start_Distance != null)
                    distance = (double)(tripReportLocation.Start_Distance / 1000.0);
                string bearing = tripReportLocation.Start_Bearing;
                string landmark = tripReportLocation.Start_Landmark.Trim();
                if (distance == 0)
                {
                    return landmark;
                }
                return distance.ToString("0.00") + " km "
                            + bearing + " of "
                            + landmark;
            } //assuming single detail.
            return "";
        }

        public double TripDistance
        {
            get
            {
                // Trip_Distance is divided by 1000 and rounded, so 15432 gives 15.43.
                var tripDistance = _locationReportCore.TripReports.FirstOrDefault().Trip_Distance / 1000.0;
                return Math.Round((double)tripDistance,2);                
            }
        } //km

        public double AverageSpeed
        {
            get
            {
                // Avg_Speed is divided by 1000 and rounded, so 64250 gives 64.25.
                var avgSpeed = _locationReportCore.TripReports.FirstOrDefault().Avg_Speed/1000.0;
                return Math.Round((double)avgSpeed, 2);
            }
        }
        

        public string EndLocation
        {
            get
            {
                return resolveEndLocation(_locationReportCore);
            }
        }

        static String resolveEndLocation(LocationReport report)
        {
            // Builds the same text from the End_* fields as the TripReport branch of
            // LocationReportSpeedingDetails.resolveLocation. It returns "" when there is no
            // TripReport.
            var tripReportLocation = report.TripReports.FirstOrDefault();
            if (tripReportLocation != null)
            {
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
            else
            {
                return "";
            }
        }

        public LocationReport LocationReportCore
        {
            get { return _locationReportCore; }
        }

    }
}
