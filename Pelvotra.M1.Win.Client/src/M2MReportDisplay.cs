/*
 * Wraps a compact M2M report record and turns its raw fields into display strings and numbers for
 * a location report view. Nearly every member reads the wrapped record, so it must be assigned
 * through M2MReportCore before they are used. Type is remapped by TransformType into an icon code
 * built from heading and speed. ToString joins several of these display properties, plus labels
 * looked up from WPF application resources, into a multi-line summary. The measurement unit
 * strings and charger status names are not derived here; callers set them.
 */
using System;
using System.Linq;
using System.Text;

namespace Pelvotra.M1.Win.Client
{
    public class M2MReportDisplay : LocationReportDisplay
    {
        /// <summary>
        /// Backing record for almost every property; most getters dereference it without checking
        /// it for null.
        /// </summary>
        private Core.M2M_ReportCompact _m2mCore;
        private String sMeasurement;
        private String sMeasurementSpeedDisplay;
        private bool bIsZoneGenerated = false;
        /// <summary>
        /// Constant: every instance reports true.
        /// </summary>
        public bool IsGprs 
        {
            get 
            {
                return true;
            }
        }
        // remap to our type
        public override int Type
        {
            get
            {
                // Replaces the base type code with the heading/speed icon code; TransformType
                // still reads base.Type as an input.
                return TransformType();
            }
        }

        public Core.M2M_ReportCompact M2MReportCore
        {
            get { return _m2mCore; }
            set { _m2mCore = value; }
        }

        public int ReportTrigger
        {
            get
            {
                // Reads .Value with no null check, unlike the display properties below that test
                // their fields first.
                return _m2mCore.Report_Trigger.Value;
            }
        }

        public Double Latitude
        {
            get
            {
                return _m2mCore.Latitude.Value;
            }
        }

        public Double Longitude
        {
            get
            {
                return _m2mCore.Longitude.Value;
            }
        }

        #region Extra Properties For Presentation
        
        public String CoordinatesDisplay
        {
            get
            {
                // Both coordinates must be present, otherwise null is returned; the output has no
                // space, e.g. "51.5,-0.12".
                if (_m2mCore.Latitude != null && _m2mCore.Longitude != null)
                {
                    StringBuilder builder = new StringBuilder();
                    builder.Append(_m2mCore.Latitude.Value.ToString());
                    builder.Append(",");
                    builder.Append(_m2mCore.Longitude.Value.ToString());
                    return builder.ToString();
                }
                return null;
            }
        }

        public String BatteryVoltageDisplay
        {
            get
            {
                // Raw value plus unit, e.g. 3700 becomes "3700 mV".
                return _m2mCore.Battery_Voltage.Value.ToString() + " mV";
            }
        }

        public int BatteryVoltage
        {
            get
            {
                return _m2mCore.Battery_Voltage.Value;
            }
        }

        public String LandmarkDisplay
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                // With a positive reference distance, metres are shown as km to two decimals, e.g.
                // 2500 becomes "2.50 km", then an optional compass word and "of".
                if (_m2mCore.Distance_Ref != null && _m2mCore.Distance_Ref > 0)
                {
                    Double distance = _m2mCore.Distance_Ref.Value / 1000.0;
                    builder.Append(String.Format("{0:N2}", distance));
                    builder.Append(" " + "km");
                    if (_m2mCore.Bearing != null)
                    {
                        String[] bearingNames = { "N", "NE", "E", "SE", "S", "SW", "W", "NW", "N" };
                        // Each 45-degree sector maps to one name, e.g. bearing 100 gives 100 / 45
                        // = 2, so "E", and the text reads "2.50 km E of ...".
                        int index = (_m2mCore.Bearing.Value % 360) / 45;
                        builder.Append(" " + bearingNames[index]);
                        builder.Append(" " + "of" + " ");
                    }
                }
                else
                {
                    // With no positive distance the landmark is introduced with "at " instead.
                    builder.Append("at" + " ");
                }
                // Name1 is appended whenever it is non-null; Name2 and Name3 are added
                // comma-separated only when non-empty.
                if (_m2mCore.Name1 != null)
                {
                    builder.Append(_m2mCore.Name1);
                }
                if (_m2mCore.Name2 != null && _m2mCore.Name2.Length > 0)
                {
                    builder.Append(",");
                    builder.Append(_m2mCore.Name2);
                }
                if (_m2mCore.Name3 != null && _m2mCore.Name3.Length > 0)
                {
                    builder.Append(",");
                    builder.Append(_m2mCore.Name3);
                }
                return builder.ToString();
            }
        }

        public String DirectionDisplay
        {
            get
            {
                if (_m2mCore.Direction != null)
                {
                    String[] directionNames = { "N", "NE", "E", "SE", "S", "SW", "W", "NW", "N" };
                    // Same 45-degree bucketing as LandmarkDisplay, e.g. 350 gives index 7, so
                    // "NW".
                    int index = (_m2mCore.Direction.Value % 360) / 45;
                    return directionNames[index];
                }
                // When no direction is present the result is the literal text N\A, so this
                // property never yields null or an empty string.
                return "N\\A";
            }
        }

        public override String HeaderString
        {
            get
            {
                return base.HeaderString;
            }
        }

        public String MeasurementDisplay
        {
            get
            {
                return sMeasurement;
            }
            set
            {
                sMeasurement = value;
            }
        }

        public String MeasurementSpeedDisplay
        {
            get
            {
                return sMeasurementSpeedDisplay;
            }
            set
            {
                sMeasurementSpeedDisplay = value;
            }
        }

        public Double Speed
        {
            get
            {
                if (_m2mCore.Speed != null)
                {
                    // The conversion follows the global StaticFields.MeasurementType; KM and any
                    // unrecognised setting return the raw value.
                    switch (StaticFields.MeasurementType)
                    {
                        case MeasurementTypes.MeasurementKM:
                            return _m2mCore.Speed.Value;
                        case MeasurementTypes.MeasurementMile:
                            return _m2mCore.Speed.Value * 0.1 * 3600 / 1000;
                        case MeasurementTypes.MeasurementNM:
                            return _m2mCore.Speed.Value * 0.1 * 3600 * 0.00062137119;
                        default:
                            return _m2mCore.Speed.Value;
                    }
                }
                // A missing speed is reported as 0, which makes ToString leave out the speed part.
                return 0.0;
            }
        }

        public bool IsZoneGenerated
        {
            get { return bIsZoneGenerated; }
            set { bIsZoneGenerated = value; }
        }

        private String[] _stringBatteryChargerStatus;
        public String[] StringBatteryChargerStatus
        {
            get { return _stringBatteryChargerStatus; }
            set { _stringBatteryChargerStatus = value; }
        }
        
        public String BatteryChargerStatusDisplay
        {
            get
            {
                // The charger status value is used as an index into the externally supplied name
                // array.
                if (_stringBatteryChargerStatus.Count() > 0)
                    return _stringBatteryChargerStatus[_m2mCore.Battery_ChargerStatus.Value].ToString();
                else
                    return "N\\A";
            }
        }

        public override bool HasOneWireData
        {
            get
            {
                // True when the base report has one-wire data or the record carries analog data.
                if (!base.HasOneWireData)
                {
                    if (_m2mCore.AnalogData != null)
                        return true;
                    else
                        return false;
                }
                else
                    return base.HasOneWireData;
            }
        }

        public String SatelliteDisplay
        {
            get
            {
                if (_m2mCore.Satellite_Fix != null)
                {
                    // Formatted as fix/track, e.g. "7/9"; only Satellite_Fix is tested for null.
                    return _m2mCore.Satellite_Fix.Value + "/" + _m2mCore.Satellite_Track.Value.ToString();
                }
                return string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Picks an icon code from the record's heading and speed. For a direction of 100 the index
        /// is 100 / 45 = 2, giving 122, and with speed 5 that code is returned. With a speed of
        /// zero or null the result is 13. Both branches of the base.Type test end with the same
        /// result.
        /// </summary>
        public int TransformType()
        {
            // Stays 0 when Direction is null, so a moving report with no heading returns 0.
            int cogType = 0;      
            // get the COG color
            if (_m2mCore.Direction != null)
            {
                int[] directionColors = { 120, 121, 122, 123, 124, 125, 126, 127, 128 };
                int index = (_m2mCore.Direction.Value % 360) / 45;
                cogType = directionColors[index];
            }
            // report_stationary = FULL MOON 13
            if (base.Type >= 256)
            {
                // Only a positive speed shows the heading icon; zero or null speed falls back to
                // 13.
                if (_m2mCore.Speed != null && _m2mCore.Speed > 0)
                    return cogType;
                else
                    return 13;
            }
            else
            {
                // Same lookup as above, so cogType ends up with the same value either way.
                if (_m2mCore.Direction != null)
                {
                    int[] directionColors = { 120, 121, 122, 123, 124, 125, 126, 127 , 128};
                    int index = (_m2mCore.Direction.Value % 360) / 45;
                    cogType = directionColors[index];
                }
                if (_m2mCore.Speed != null && _m2mCore.Speed > 0)
                    return cogType;
                else
                    return 13;
            }
        }

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Date, header and landmark each take their own CRLF-terminated line.
            builder.Append(DateTime_Actual.ToString() + "\r\n");
            builder.Append(HeaderString + "\r\n");
            builder.Append(LandmarkDisplay + "\r\n");
            if (Speed > 0)
            {
                // The localised label comes from WPF application resources and is prepended only
                // if the key resolves; Application.Current must exist.
                if (System.Windows.Application.Current.TryFindResource("Speed") != null)
                {
                    builder.Append(System.Windows.Application.Current.TryFindResource("Speed").ToString() + ": ");
                }
                // Speed and its unit text end with a space rather than a newline, so the direction
                // follows on the same line.
                builder.Append(Speed.ToString() + " " + MeasurementSpeedDisplay);
                builder.Append(" ");
            }
            // Because DirectionDisplay always returns non-empty text, this block always runs.
            if (DirectionDisplay != null && DirectionDisplay.Length > 0)
            {
                if (System.Windows.Application.Current.TryFindResource("Direction") != null)
                {
                    builder.Append(System.Windows.Application.Current.TryFindResource("Direction").ToString());
                }
                builder.Append(DirectionDisplay + "\r\n");
            }
            // Coordinates end the text with no trailing newline; if they are null, nothing is
            // appended.
            builder.Append(CoordinatesDisplay);
            return builder.ToString();
        }
    }
}
