/*
 * Wraps a MainReport and exposes its fields as bindable properties for a location report: distance
 * and speed scaled by the global StaticFields.MeasurementType, heading, landmark, coordinates,
 * force and zone details. Most getters read the wrapped report set through MainReportCore. Several
 * getters fall back to -1, 0 or an empty string when no report is set, but Speed, LandmarkDisplay,
 * CoordinatesDisplay and the Type override read it directly, so it must be assigned before
 * binding. Unit labels and zone fields are plain values set from outside, and ToString joins the
 * display properties into a multi-line text block.
 */
using System;
using System.Linq;
using System.Text;
using Pelvotra.M1.Core;
using System.Windows;

namespace Pelvotra.M1.Win.Client
{
    public class MainReportDisplay : LocationReportDisplay
    {
        #region Members
        /// <summary>
        /// Backing field for MeasurementDisplay; nothing in this class fills it, so it stays empty
        /// until a caller sets it.
        /// </summary>
        string sMeasurement = string.Empty;
        /// <summary>
        /// Backing field for MeasurementSpeedDisplay, which ToString appends after the speed value
        /// as its unit label.
        /// </summary>
        string sMeasurementSpeedDisplay = string.Empty;

        string sZoneName = string.Empty;
        string sZoneType = string.Empty;

        /// <summary>
        /// The wrapped report that every derived property reads; it stays null until MainReportCore
        /// is set.
        /// </summary>
        MainReport m_objMainReport;
        bool bIsZoneGenerated = false;
        #endregion

        #region Properties

        /// <summary>
        /// Reads base.Type rather than the overridden Type, so the direction remapping in
        /// TransformType never changes this result; types 17 and 18 hide speed and every other type
        /// shows it.
        /// </summary>
        public Visibility IsSpeedVisible
        {
            get
            {
                if ((base.Type == 17) || (base.Type == 18))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Exact inverse of IsSpeedVisible: force is shown only for base types 17 and 18, so a view
        /// that binds both shows exactly one of the two.
        /// </summary>
        public Visibility IsForceVisible
        {
            get
            {
                if ((base.Type == 17) || (base.Type == 18))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Replaces the base type with the result of TransformType, which can swap type 12 for a
        /// direction-specific code; for type 12 this reads the wrapped report, so MainReportCore
        /// must be set first.
        /// </summary>
        public override int Type
        {
            get
            {
                return TransformType();
            }
        }

        public MainReport MainReportCore
        {
            get { return m_objMainReport; }
            set { m_objMainReport = value; }
        }

        /// <summary>
        /// -1 stands for no wrapped report, which lets callers tell an unassigned display from a
        /// real ID.
        /// </summary>
        public int ReportID
        {
            get 
            {
                if (m_objMainReport != null)
                {
                    return m_objMainReport.ID;
                }
                else
                {
                    return -1;
                }
            }
        }

        public double Distance
        {
            get
            {
                if (m_objMainReport != null)
                {
                    if (m_objMainReport.Distance == null)
                        return 0;

                    // The stored distance is scaled by the global setting; for example, a stored
                    // 5000 gives 5000 for KM, 5 for Meters and about 3.107 for Miles (5000 ×
                    // 0.00062137119).
                    switch (StaticFields.MeasurementType)
                    {
                        case (int)MeasurementTypes.KM:
                            return (double)m_objMainReport.Distance;
                        case (int)MeasurementTypes.Meters:
                            return (double)m_objMainReport.Distance / 1000;
                        case (int)MeasurementTypes.Miles:
                            return (double)m_objMainReport.Distance * 0.00062137119;
                        default:
                            // Any other setting sends the value through its string form and parses
                            // it with StaticFields.EnglishCultureInfo instead of casting it.
                            return double.Parse(((double)m_objMainReport.Distance).ToString(StaticFields.EnglishCultureInfo), StaticFields.EnglishCultureInfo);
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

        public string Bearing
        {
            get 
            {
                if (m_objMainReport != null)
                {
                    return m_objMainReport.Bearing;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string Landmark
        {
            get
            {
                if (m_objMainReport != null)
                {
                    // Removes every ', ,' sequence from the landmark text, so 'Main St, , Town'
                    // becomes 'Main St Town'.
                    return m_objMainReport.Landmark.Replace(", ,", string.Empty);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string Latitude
        {
            get
            {
                if (m_objMainReport != null)
                {
                    return m_objMainReport.Latitude;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string Longitude
        {
            get
            {
                if (m_objMainReport != null)
                {
                    return m_objMainReport.Longitude;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public double Speed
        {
            get
            {
                // Checks the report's Speed for null but not the report itself, so this getter
                // needs MainReportCore assigned; a missing speed yields 0, which ToString treats
                // as nothing to show.
                if (m_objMainReport.Speed != null)
                {
                    // Uses the same scaling as Distance, but an unrecognised setting returns the
                    // raw value cast directly.
                    switch (StaticFields.MeasurementType)
                    {
                        case (int)MeasurementTypes.KM:
                            return (double)m_objMainReport.Speed;
                        case (int)MeasurementTypes.Meters:
                            return (double)m_objMainReport.Speed / 1000;
                        case (int)MeasurementTypes.Miles:
                            return (double)m_objMainReport.Speed * 0.00062137119;
                        default:
                            return (double)m_objMainReport.Speed;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

        public string Direction
        {
            get
            {
                if (m_objMainReport != null)
                {
                    return m_objMainReport.Direction;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string Force
        {
            get
            {
                if (m_objMainReport != null)
                {
                    return m_objMainReport.Force;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The zone flag and zone names are plain stored values; nothing in this class computes
        /// them.
        /// </summary>
        public bool IsZoneGenerated
        {
            get { return bIsZoneGenerated; }
            set { bIsZoneGenerated = value; }
        }

        public string ZoneName
        {
            get { return sZoneName; }
            set { sZoneName = value; }
        }

        public string ZoneType
        {
            get { return sZoneType; }
            set { sZoneType = value; }
        }

        /// <summary>
        /// Always divides the stored distance by 1000 and labels it km, whatever
        /// StaticFields.MeasurementType says; for example, 2500 with bearing 'NE' and landmark
        /// 'Depot' gives '2.5 km NE Depot'. Without a distance, the text is a single space followed
        /// by the landmark, and the landmark is used as stored, without the filtering done by the
        /// Landmark property.
        /// </summary>
        public string LandmarkDisplay
        {
            get
            {
                StringBuilder sbLandmark = new StringBuilder();

                if (m_objMainReport.Distance != null)
                {
                    double dDistance = (double)m_objMainReport.Distance / 1000;
                    sbLandmark.Append(dDistance);
                    sbLandmark.Append(" ");

                    sbLandmark.Append("km");

                    // The bearing is shown only next to a distance; a bearing with no distance is
                    // dropped.
                    if (m_objMainReport.Bearing != null)
                    {
                        sbLandmark.Append(" ");
                        sbLandmark.Append(m_objMainReport.Bearing);
                    }
                }

                sbLandmark.Append(" ");
                sbLandmark.Append(m_objMainReport.Landmark);
                return sbLandmark.ToString();
            }
        }

        public string CoordinatesDisplay
        {
            get
            {
                // Returns null unless both coordinates exist; ToString appends that null as
                // nothing, so the text then has no coordinate line.
                if (m_objMainReport.Latitude != null && m_objMainReport.Longitude != null)
                {
                    StringBuilder sbCoord = new StringBuilder();
                    sbCoord.Append(m_objMainReport.Latitude);
                    sbCoord.Append(",");
                    sbCoord.Append(m_objMainReport.Longitude);
                    return sbCoord.ToString();
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion

        /// <summary>
        /// For base type 12 only, maps the report's Direction to a code from 120 (N) through 127
        /// (NW) in clockwise order, treating SO, O and NO as the same points as SW, W and NW. An
        /// unmatched or null direction keeps the base type unchanged, and so does every other base
        /// type.
        /// </summary>
        private int TransformType()
        {
            if (base.Type != 12)
            {
                return base.Type;
            }
            else
            {
                if (m_objMainReport.Direction == "N")
                {
                    return 120;
                }
                else if (m_objMainReport.Direction == "NE")
                {
                    return 121;
                }
                else if (m_objMainReport.Direction == "E")
                {
                    return 122;
                }
                else if (m_objMainReport.Direction == "SE")
                {
                    return 123;
                }
                else if (m_objMainReport.Direction == "S")
                {
                    return 124;
                }
                else if (m_objMainReport.Direction == "SW" || m_objMainReport.Direction == "SO")
                {
                    return 125;
                }
                else if (m_objMainReport.Direction == "W" || m_objMainReport.Direction == "O")
                {
                    return 126;
                }
                else if (m_objMainReport.Direction == "NW" || m_objMainReport.Direction == "NO")
                {
                    return 127;
                }
                else
                {
                    return base.Type;
                }
            }
        }

        public string MeasurementDisplay
        {
            get { return sMeasurement; }
            set { sMeasurement = value; }
        }

        public string MeasurementSpeedDisplay
        {
            get { return sMeasurementSpeedDisplay; }
            set { sMeasurementSpeedDisplay = value; }
        }

        /// <summary>
        /// Builds a plain-text summary: timestamp, header, landmark line, then speed and direction
        /// on one shared line, then coordinates. The labels come from application resources named
        /// Speed and Direction and are skipped when a resource is missing, so the text still builds
        /// without them.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();

            text.Append(DateTime_Actual.ToString() + "\r\n");
            text.Append(HeaderString + "\r\n");
            text.Append(LandmarkDisplay + "\r\n");
            // A zero or missing speed is left out entirely; otherwise the value is printed with
            // default number formatting, followed by the unit from MeasurementSpeedDisplay.
            if (Speed > 0)
            {
                if (Application.Current.TryFindResource("Speed") != null)
                    text.Append(Application.Current.TryFindResource("Speed").ToString() + ": ");

                text.Append(Speed.ToString() + " " + MeasurementSpeedDisplay);
                text.Append(" ");
            }
            // Only this branch ends the speed and direction line with a line break; with no
            // direction, the coordinates follow the speed text on the same line.
            if (Direction != null && Direction.Length > 0)
            {
                if (Application.Current.TryFindResource("Direction") != null)
                    text.Append(Application.Current.TryFindResource("Direction").ToString());

                text.Append(Direction + "\r\n");
            }
            text.Append(CoordinatesDisplay);

            return text.ToString();
        }
    }
}
