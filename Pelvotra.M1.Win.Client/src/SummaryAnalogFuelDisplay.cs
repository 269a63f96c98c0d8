/*
 * Turns a device's analog voltage readings over a period into fuel levels and a fuel-consumed
 * total. GetReportDisplaySync runs first: it loads the calibration into objSetup and lstRanges,
 * then pages the readings into lstAnalogReadings. GetVerifiedFuelReadings maps each reading
 * through GetFuelReadingForAnalogDataNormal into lstVerifiedFuelReadings. GetFuelConsumed builds
 * that list itself when it is empty and readings exist. Until a calibration is loaded, or when the
 * service returns none, every Is...Set property is false and no fuel level is produced.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// A device's analog fuel calibration (DeviceAnalogFuelSetup, read from the core service) and the fuel level
    /// an analog reading stands for. The calibration points are AnalogRange ("1.234 V (50%)|..."), as the fuel
    /// set-up dialog and the GPRS server write it; without points the min/max voltage stand for 0% and 100%.
    /// The fuel at 0%..100% runs from MinFuelRange to MaxFuelRange, in FuelUnit.
    /// </summary>
    public class SummaryAnalogFuelDisplay
    {
        /// <summary>
        /// Example: "1.234 V (50%)" gives Volt 1.234 and Percentage 50. The unit word and the
        /// closing parenthesis are optional, numbers take no sign, and a part that does not match
        /// is dropped.
        /// </summary>
        private static readonly Regex rgxAnalogRange = new Regex(@"^\s*(?<Volt>\d*\.?\d+)\s*\w*\s*\((?<Percentage>\d*\.?\d+)%\)?\s*$");
        /// <summary>
        /// Needs a label up to a colon, one space, then a number containing a dot with one to four
        /// decimals. Example: "label: 1.234 V" gives 1.234, "label: 1.23456" gives 1.2345, and
        /// "label: 12 V" does not match.
        /// </summary>
        private static readonly Regex rgxIdleAnalog = new Regex(@"^[^:]+: (?<AnalogValue>\d*\.\d{1,4})");

        private readonly Device objDevice;
        private readonly DateTime dtStart;
        private readonly DateTime dtEnd;
        private DeviceAnalogFuelSetup objSetup;
        /// <summary>
        /// Calibration points as (volts, percentage), kept sorted by volts because the
        /// interpolation walks them in order.
        /// </summary>
        private List<KeyValuePair<double, double>> lstRanges = new List<KeyValuePair<double, double>>();
        private List<KeyValuePair<DateTime, double>> lstAnalogReadings = new List<KeyValuePair<DateTime, double>>();
        private List<KeyValuePair<DateTime, double>> lstVerifiedFuelReadings = new List<KeyValuePair<DateTime, double>>();

        public SummaryAnalogFuelDisplay(Device device, DateTime dtStartDate, DateTime dtEndDate)
        {
            objDevice = device;
            dtStart = dtStartDate;
            dtEnd = dtEndDate;
        }

        public Device DeviceCore
        {
            get { return objDevice; }
        }

        public string FuelUnit
        {
            get { return objSetup != null ? objSetup.FuelUnit : string.Empty; }
        }

        public bool IsMinMaxRangeSet
        {
            get { return objSetup != null && ParseDouble(objSetup.MinFuelRange).HasValue && ParseDouble(objSetup.MaxFuelRange).HasValue; }
        }

        public bool IsMinMaxVoltageSet
        {
            get { return objSetup != null && ParseDouble(objSetup.MinVoltage).HasValue && ParseDouble(objSetup.MaxVoltage).HasValue; }
        }

        public bool IsAnalogCalibrationSet
        {
            // A single point is not enough: with fewer than two points, the min/max voltages must
            // be set and take the points' place.
            get { return IsMinMaxRangeSet && (lstRanges.Count >= 2 || IsMinMaxVoltageSet); }
        }

        /// <summary>Reads the device's calibration from the core service.</summary>
        public void GetAnalogFuelSetup()
        {
            BasicHttpBinding binding = Utilities.CreateMtomBinding(655360);

            MiveRio.DeviceAnalogFuelSetupClient client = new MiveRio.DeviceAnalogFuelSetupClient(binding, new EndpointAddress(StaticFields.ServiceCoreHostAddress));
            objSetup = client.GetDeviceAnalogFuelSetup(objDevice.ID);

            // A missing setup or empty AnalogRange leaves no points. Points are sorted here
            // because the text may list them in any order.
            lstRanges = (objSetup != null && !String.IsNullOrEmpty(objSetup.AnalogRange))
                ? GetAnalogListFromAnalogRange(objSetup.AnalogRange).OrderBy(kv => kv.Key).ToList()
                : new List<KeyValuePair<double, double>>();
        }

        /// <summary>The fuel an analog reading (volts) stands for, or null when the device is not calibrated.</summary>
        public double? GetFuelReadingForAnalogDataNormal(double dAnalog)
        {
            if (!IsAnalogCalibrationSet)
            {
                return null;
            }

            List<KeyValuePair<double, double>> points = lstRanges;
            if (points.Count < 2)
            {
                points = new List<KeyValuePair<double, double>>
                {
                    new KeyValuePair<double, double>(ParseDouble(objSetup.MinVoltage).Value, 0),
                    new KeyValuePair<double, double>(ParseDouble(objSetup.MaxVoltage).Value, 100)
                };
            }

            double dPercentage;
            // Readings outside the calibrated span clamp to the end points' percentages rather
            // than extrapolate.
            if (dAnalog <= points[0].Key)
            {
                dPercentage = points[0].Value;
            }
            else if (dAnalog >= points[points.Count - 1].Key)
            {
                dPercentage = points[points.Count - 1].Value;
            }
            else
            {
                int i = 1;
                // Stops at the first point whose volts are not below the reading. It cannot run
                // past the end, because this branch only runs for readings below the last key.
                while (points[i].Key < dAnalog)
                {
                    i++;
                }
                KeyValuePair<double, double> lo = points[i - 1], hi = points[i];
                // Example: points (1.0 V, 0%) and (3.0 V, 100%) with a 2.5 V reading give lo (1.0,
                // 0), hi (3.0, 100) and 0 + 1.5 × 100 / 2 = 75%.
                dPercentage = hi.Key == lo.Key ? hi.Value : lo.Value + (dAnalog - lo.Key) * (hi.Value - lo.Value) / (hi.Key - lo.Key);
            }

            double dMin = ParseDouble(objSetup.MinFuelRange).Value;
            double dMax = ParseDouble(objSetup.MaxFuelRange).Value;
            // Example: 75% with MinFuelRange 0 and MaxFuelRange 60 gives 45. Nothing clamps a
            // point's percentage, so a point above 100 yields more than MaxFuelRange.
            return dMin + dPercentage / 100.0 * (dMax - dMin);
        }

        /// <summary>The calibration points of an AnalogRange text, as (volts, percentage).</summary>
        public static List<KeyValuePair<double, double>> GetAnalogListFromAnalogRange(string sAnalogRange)
        {
            List<KeyValuePair<double, double>> lst = new List<KeyValuePair<double, double>>();
            if (String.IsNullOrEmpty(sAnalogRange))
            {
                return lst;
            }

            foreach (string sPart in sAnalogRange.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Match m = rgxAnalogRange.Match(sPart);
                if (m.Success)
                {
                    lst.Add(new KeyValuePair<double, double>(
                        double.Parse(m.Groups["Volt"].Value, CultureInfo.InvariantCulture),
                        double.Parse(m.Groups["Percentage"].Value, CultureInfo.InvariantCulture)));
                }
            }
            return lst;
        }

        /// <summary>
        /// The analog reading an idle/speeding report carries in its Info_Details ("label: 1.234 V", one of the
        /// "|"-joined parts the report parser writes), or null.
        /// </summary>
        public static double? GetAnalogDataFromIdleInfoDetails(string sInfoDetails)
        {
            if (String.IsNullOrEmpty(sInfoDetails))
            {
                return null;
            }

            // Only the first matching part counts; Trim lets a part that starts with spaces still
            // match from its label.
            foreach (string sPart in sInfoDetails.Split('|'))
            {
                Match m = rgxIdleAnalog.Match(sPart.Trim());
                if (m.Success)
                {
                    return double.Parse(m.Groups["AnalogValue"].Value, CultureInfo.InvariantCulture);
                }
            }
            return null;
        }

        /// <summary>
        /// The analog readings (time, volts) of the device's reports in the period, read from the core service: the
        /// compact reports with analog and the idle/speeding reports, whose Info_Details carry the reading.
        /// </summary>
        public void GetAnalogReadings()
        {
            BasicHttpBinding binding = Utilities.CreateMtomBinding(int.MaxValue);

            MiveRio.LocationReportServiceClient client = new MiveRio.LocationReportServiceClient(binding, new EndpointAddress(StaticFields.ServiceCoreHostAddress));
            int[] types = new int[] { (int)EReportType.M2MReportCompactWithAnalog, (int)EReportType.M2MReportCompactWithAnalogOdo,
                (int)EReportType.IdleStart, (int)EReportType.IdlePeriodic, (int)EReportType.IdleEnd,
                (int)EReportType.SpeedStart, (int)EReportType.SpeedPeriodic, (int)EReportType.SpeedEnd };

            // The list is replaced before the first call, so an exception from the service leaves
            // only the readings gathered so far and reaches the caller.
            lstAnalogReadings = new List<KeyValuePair<DateTime, double>>();
            // Counts first, then fetches pages of 500 by offset: a count of 1234 gives calls at 0,
            // 500 and 1000. An empty page ends the loop early.
            int nCount = client.GetCountFilteredLocationReportDevice(objDevice.ID, dtStart, dtEnd, types);
            const int nPage = 500;
            for (int nCursor = 0; nCursor < nCount; nCursor += nPage)
            {
                LocationReport[] reports = client.GetFilteredLocationReportDevice(objDevice.ID, nCursor, nPage, dtStart, dtEnd, types, true);
                if (reports == null || reports.Length == 0)
                {
                    break;
                }
                foreach (LocationReport rep in reports)
                {
                    // Only the first MainReport is read; a report without a parsable value or
                    // without DateTime_Actual adds nothing.
                    MainReport mainRep = rep.MainReports != null ? rep.MainReports.FirstOrDefault() : null;
                    double? dAnalog = mainRep != null ? GetAnalogDataFromIdleInfoDetails(mainRep.Info_Details) : null;
                    if (dAnalog.HasValue && rep.DateTime_Actual.HasValue)
                    {
                        lstAnalogReadings.Add(new KeyValuePair<DateTime, double>(rep.DateTime_Actual.Value, dAnalog.Value));
                    }
                }
            }
        }

        /// <summary>Reads the calibration and the readings of the period.</summary>
        public void GetReportDisplaySync()
        {
            GetAnalogFuelSetup();
            GetAnalogReadings();
        }

        /// <summary>The fuel levels of the readings under the device's calibration; none when it is not calibrated.</summary>
        public void GetVerifiedFuelReadings()
        {
            lstVerifiedFuelReadings = new List<KeyValuePair<DateTime, double>>();
            // Sorted by time so GetFuelConsumed compares consecutive levels. Readings that give no
            // fuel level are left out, so an uncalibrated device gets an empty list.
            foreach (KeyValuePair<DateTime, double> reading in lstAnalogReadings.OrderBy(kv => kv.Key))
            {
                double? dFuel = GetFuelReadingForAnalogDataNormal(reading.Value);
                if (dFuel.HasValue)
                {
                    lstVerifiedFuelReadings.Add(new KeyValuePair<DateTime, double>(reading.Key, dFuel.Value));
                }
            }
        }

        /// <summary>After the calibration changed: reads it again and recomputes the fuel levels.</summary>
        public void RecomputeVerifiedFuelReadings()
        {
            // Rereads only the calibration; the readings already fetched are reused, not fetched
            // again.
            GetAnalogFuelSetup();
            GetVerifiedFuelReadings();
        }

        /// <summary>The fuel used between two times: the sum of the drops between consecutive fuel levels.</summary>
        public double GetFuelConsumed(DateTime dtFrom, DateTime dtTo)
        {
            // Fills the levels lazily when readings exist but none were computed. For an
            // uncalibrated device the list stays empty, so this repeats on every call.
            if (lstVerifiedFuelReadings.Count == 0 && lstAnalogReadings.Count > 0)
            {
                GetVerifiedFuelReadings();
            }
            double dTotal = 0;
            List<KeyValuePair<DateTime, double>> lst = lstVerifiedFuelReadings.Where(kv => kv.Key >= dtFrom && kv.Key <= dtTo).ToList();
            for (int i = 1; i < lst.Count; i++)
            {
                // Only drops count; a rise such as a refuel adds nothing. Example: levels 50, 45,
                // 60, 52 give 5 + 8 = 13. Both time bounds are inclusive.
                if (lst[i].Value < lst[i - 1].Value)
                {
                    dTotal += lst[i - 1].Value - lst[i].Value;
                }
            }
            return dTotal;
        }

        public List<KeyValuePair<DateTime, double>> AnalogReadings
        {
            // Returns the current list. GetAnalogReadings assigns a new one, so a reference held
            // from before does not see later readings.
            get { return lstAnalogReadings; }
        }

        public List<KeyValuePair<DateTime, double>> VerifiedFuelReadings
        {
            get { return lstVerifiedFuelReadings; }
        }

        public string DeviceName
        {
            get { return objDevice.Name; }
        }

        public double TotalFuelConsumed
        {
            get { return Math.Round(GetFuelConsumed(dtStart, dtEnd), 2); }
        }

        public double TotalFuelCost
        {
            // Uses the consumption already rounded to two places; a null FuelCost counts as 0,
            // giving a cost of 0.
            get { return Math.Round(TotalFuelConsumed * FuelCost.GetValueOrDefault(), 2); }
        }

        public double? FuelCost { get; set; }

        public string FuelCostUnit { get; set; }

        /// <summary>
        /// Not computed here; these hold whatever a caller sets.
        /// </summary>
        public double TotalMonthlyFuelConsumption { get; set; }

        public double AverageMonthlyFuelConsumption { get; set; }

        private static double? ParseDouble(string sValue)
        {
            double d;
            // NumberStyles.Float with the invariant culture accepts a dot decimal, a sign and an
            // exponent; null, empty or unparsable text gives null, which the Is...Set properties
            // treat as unset.
            if (!String.IsNullOrEmpty(sValue) && double.TryParse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return d;
            }
            return null;
        }
    }
}
