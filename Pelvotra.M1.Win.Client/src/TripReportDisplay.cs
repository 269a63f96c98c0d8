/*
 * Wraps a core TripReport for display, exposing its start and end times, places, coordinates,
 * speeds, distances and durations as bindable properties and as plain text. Distances and speeds
 * are rescaled on every read according to the global StaticFields.MeasurementType, while the
 * landmark phrases always use km. ToString joins ToStartString and ToEndString. ToEndString takes
 * its labels from WPF application resources and its unit names from MeasurementDisplay and
 * MeasurementSpeedDisplay, which the caller sets. Several getters, and so ToString, throw unless
 * TripReportCore is set.
 */
using System.Windows;

using Pelvotra.M1.Core;
using System.Text;

namespace Pelvotra.M1.Win.Client
{
    public class TripReportDisplay : LocationReportDisplay
    {
        /// <summary>
        /// Source report. It stays null until TripReportCore is assigned, and every getter reads it
        /// live, so nothing is cached.
        /// </summary>
        TripReport m_objTripReport;
        public TripReport TripReportCore
        {
            get { return m_objTripReport; }
            set { m_objTripReport = value; }
        }

        /// <summary>
        /// Throws when TripReportCore is unset or the report has no ID.
        /// </summary>
        public int Report_ID { get { return m_objTripReport.Report_ID.Value; } }
        public string Start_Time { get { return m_objTripReport.Start_Time; } }

        string sMeasurement = string.Empty;
        string sMeasurementSpeedDisplay = string.Empty;

        public string Start_TimeDisplay
        {
            get
            {
                // Removes every ".00" in the text, so 08:15:30.00 shows as 08:15:30. Unlike
                // End_TimeDisplay, it does not pass the text through Utilities.TripTimeFormat.
                if (m_objTripReport != null)
                    return m_objTripReport.Start_Time.Replace(".00", string.Empty);
                else
                    return null;
            }
        }
        public double Start_Distance
        {
            get
            {
                // A missing distance reads as 0; a missing TripReportCore throws.
                if (m_objTripReport.Start_Distance == null)
                    return 0;
                // Type 0 returns the raw value, type 1 divides it by 1000, and type 2 multiplies
                // it by 0.00062137119, the miles in a metre. So 5000 reads as 5000, 5 or about
                // 3.107. Any other type falls back to the raw value.
                switch (StaticFields.MeasurementType)
                {
                    case 0:
                        return m_objTripReport.Start_Distance.Value;
                    case 1:
                        return m_objTripReport.Start_Distance.Value / 1000;
                    case 2:
                        return m_objTripReport.Start_Distance.Value * 0.00062137119;
                    default:
                        return m_objTripReport.Start_Distance.Value;

                }
            }
        }
        public string Start_Bearing { get { if (m_objTripReport != null) return m_objTripReport.Start_Bearing; else return null; } }
        /// <summary>
        /// Builds a phrase such as 2.5 km NE of Main St from the raw distance. The distance is
        /// always shown in km whatever MeasurementType says, and the number uses the current
        /// culture, so some cultures print 2,5.
        /// </summary>
        public string Start_LandmarkDisplay
        {
            get
            {
                StringBuilder strName = new StringBuilder();
                double temp;

                if (m_objTripReport.Start_Distance != null)
                {
                    temp = m_objTripReport.Start_Distance.Value / 1000;
                    strName.Append(temp);
                    strName.Append(" ");
                    strName.Append("km");

                    if (m_objTripReport.Start_Bearing != null)
                    {
                        strName.Append(" ");
                        strName.Append(m_objTripReport.Start_Bearing);
                    }

                    strName.Append(" ");
                    strName.Append("of");
                }
                else
                {
                    // Without a distance, the text starts with a space and gets "at" unless the
                    // landmark already begins with it, giving for example " at Depot". A null
                    // landmark throws.
                    strName.Append(" ");
                    if (!m_objTripReport.Start_Landmark.StartsWith("at"))
                        strName.Append("at");
                }
                strName.Append(" ");

                // Form-feed characters are stripped from the start landmark only;
                // End_LandmarkDisplay keeps them.
                if (!m_objTripReport.Start_Landmark.Contains("\u000C"))
                    strName.Append(m_objTripReport.Start_Landmark);
                else
                    strName.Append(m_objTripReport.Start_Landmark.Replace("\u000C", string.Empty));

                // Drops empty address parts, so Main St, , City becomes Main St City.
                return strName.ToString().Replace(", ,", string.Empty);
            }
        }
        public string Start_CoordinatesDisplay
        {
            get
            {
                // Both coordinates must be present. The result is latitude,longitude with no
                // space; otherwise the getter returns null.
                if (m_objTripReport.Start_Latitude != null && m_objTripReport.Start_Longitude != null)
                {
                    StringBuilder temp = new StringBuilder();
                    temp.Append(m_objTripReport.Start_Latitude);
                    temp.Append(",");
                    temp.Append(m_objTripReport.Start_Longitude);
                    return temp.ToString();
                }
                return null;
            }
        }

        public string End_Time { get { if (m_objTripReport != null) return m_objTripReport.End_Time; else return null; } }
        /// <summary>
        /// Throws when the report exists but End_Time is null.
        /// </summary>
        public string End_TimeDisplay { get { if (m_objTripReport != null) return Utilities.TripTimeFormat(m_objTripReport.End_Time.Replace(".00", string.Empty)); else return null; } }
        public double End_Distance
        {
            get
            {
                if (m_objTripReport.End_Distance == null)
                    return 0;
                switch (StaticFields.MeasurementType)
                {
                    case 0:
                        return m_objTripReport.End_Distance.Value;
                    case 1:
                        return m_objTripReport.End_Distance.Value / 1000; ;
                    case 2:
                        return m_objTripReport.End_Distance.Value * 0.00062137119;
                    default:
                        return m_objTripReport.End_Distance.Value;
                }
            }
        }
        public string End_Bearing { get { if (m_objTripReport != null) return m_objTripReport.End_Bearing; else return null; } }

        /// <summary>
        /// Same layout as Start_LandmarkDisplay, built from the end distance, bearing and landmark.
        /// </summary>
        public string End_LandmarkDisplay
        {
            get
            {
                StringBuilder strName = new StringBuilder();
                double temp;

                if (m_objTripReport.End_Distance != null)
                {
                    temp = m_objTripReport.End_Distance.Value / 1000;
                    strName.Append(temp);
                    strName.Append(" ");
                    strName.Append("km");

                    if (m_objTripReport.End_Bearing != null)
                    {
                        strName.Append(" ");
                        strName.Append(m_objTripReport.End_Bearing);
                    }

                    strName.Append(" ");
                    strName.Append("of");
                }
                else
                {
                    strName.Append(" ");
                    if (!m_objTripReport.End_Landmark.StartsWith("at"))
                        strName.Append("at");
                }
                strName.Append(" ");
                strName.Append(m_objTripReport.End_Landmark);
                return strName.ToString().Replace(", ,", string.Empty);
            }
        }
        public string End_CoordinatesDisplay
        {
            get
            {
                if (m_objTripReport.End_Latitude != null && m_objTripReport.End_Longitude != null)
                {
                    StringBuilder temp = new StringBuilder();
                    temp.Append(m_objTripReport.End_Latitude);
                    temp.Append(",");
                    temp.Append(m_objTripReport.End_Longitude);
                    return temp.ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// Uses the same unit factors as the distances. A missing report or speed reads as 0.0.
        /// </summary>
        public double Avg_Speed
        {
            get
            {
                if (m_objTripReport != null && m_objTripReport.Avg_Speed != null)
                {
                    switch (StaticFields.MeasurementType)
                    {
                        // The default label sits on case 0, so any unknown type returns the raw
                        // speed.
                        default:
                        case 0:
                            return m_objTripReport.Avg_Speed.Value;
                        case 1:
                            return m_objTripReport.Avg_Speed.Value / 1000;
                        case 2:
                            return m_objTripReport.Avg_Speed.Value * 0.00062137119;
                    }
                }
                return 0.0;
            }
        }

        public double Max_Speed
        {
            get
            {
                if (m_objTripReport != null && m_objTripReport.Max_Speed != null)
                {
                    switch (StaticFields.MeasurementType)
                    {
                        default:
                        case 0:
                            return m_objTripReport.Max_Speed.Value;
                        case 1:
                            return m_objTripReport.Max_Speed.Value / 1000;
                        case 2:
                            return m_objTripReport.Max_Speed.Value * 0.00062137119;
                    }
                }

                return 0.0;
            }
        }

        /// <summary>
        /// Gives the same text as Trip_TimeDisplay. Both remove ".00" before formatting and return
        /// null when no time is stored.
        /// </summary>
        public string Trip_Time
        {
            get
            {
                if (m_objTripReport != null && m_objTripReport.Trip_Time != null)
                    return Utilities.TripTimeFormat(m_objTripReport.Trip_Time.Replace(".00", string.Empty));


                else
                    return null;
            }
        }

        public string Idle_Time
        {
            get
            {
                if (m_objTripReport != null && m_objTripReport.Idle_Time != null)
                    return Utilities.TripTimeFormat(m_objTripReport.Idle_Time.Replace(".00", string.Empty));

                else
                    return null;
            }
        }

        public string Trip_TimeDisplay
        {
            get
            {
                if (m_objTripReport != null)
                {
                    if (m_objTripReport.Trip_Time != null)
                        return Utilities.TripTimeFormat(m_objTripReport.Trip_Time.Replace(".00", string.Empty));
                    else
                        return null;
                }
                else
                    return null;
            }
        }

        public string Idle_TimeDisplay
        {
            get
            {
                if (m_objTripReport != null)
                {
                    if (m_objTripReport.Idle_Time != null)
                        return Utilities.TripTimeFormat(m_objTripReport.Idle_Time.Replace(".00", string.Empty));
                    else
                        return null;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// A missing report or distance reads as 0, so this getter works without TripReportCore.
        /// </summary>
        public double Trip_Distance
        {
            get
            {
                if (m_objTripReport != null && m_objTripReport.Trip_Distance != null)
                {
                    switch (StaticFields.MeasurementType)
                    {
                        default:
                        case 0:
                            return m_objTripReport.Trip_Distance.Value;
                        case 1:
                            return m_objTripReport.Trip_Distance.Value / 1000;
                        case 2:
                            return m_objTripReport.Trip_Distance.Value * 0.00062137119;
                        // -1 is listed here but returns the raw value, just as default does.
                        case -1:
                            return m_objTripReport.Trip_Distance.Value;
                    }
                }


                return 0;
            }
        }

        /// <summary>
        /// Unit labels appended after the numbers in ToEndString. Both start empty, so values print
        /// without units until they are set.
        /// </summary>
        public string MeasurementDisplay { get { return sMeasurement; } set { sMeasurement = value; } }
        public string MeasurementSpeedDisplay { get { return sMeasurementSpeedDisplay; } set { sMeasurementSpeedDisplay = value; } }
        public override string ToString()
        {
            // The start block ends in a line break, so the end block begins on a fresh line.
            return this.ToStartString() + this.ToEndString();
        }

        public string ToStartString()
        {
            StringBuilder strTripStart = new StringBuilder();

            // The date comes from DateTime_Actual in the current culture's short format. Every
            // line ends in CRLF, and a null part such as missing coordinates leaves an empty line.
            strTripStart.Append(DateTime_Actual.ToShortDateString() + " " + this.Start_TimeDisplay + "\r\n");
            strTripStart.Append("Trip Start" + "\r\n");
            strTripStart.Append(this.Start_LandmarkDisplay + "\r\n");
            strTripStart.Append(this.Start_CoordinatesDisplay + "\r\n");

            return strTripStart.ToString();
        }

        public string ToEndString()
        {
            StringBuilder strTripEnd = new StringBuilder();

            strTripEnd.Append(DateTime_Actual.ToShortDateString() + " " + this.End_TimeDisplay + "\r\n");
            strTripEnd.Append("Trip End" + "\r\n");
            strTripEnd.Append(this.End_LandmarkDisplay + "\r\n");
            strTripEnd.Append(this.End_CoordinatesDisplay + "\r\n");

            //Common Resources - TotalTime
            if (Application.Current.TryFindResource("TotalTime") != null)
                strTripEnd.Append(Application.Current.TryFindResource("TotalTime").ToString());

            // Each label is fetched from Application.Current resources and skipped when absent,
            // while its value is still written. Labels are joined to values with no separator, and
            // this code needs a running WPF Application.
            strTripEnd.Append(this.Trip_TimeDisplay + " ");
            //Common Resources - IdleTime
            if (Application.Current.TryFindResource("IdleTime") != null)
                strTripEnd.Append(Application.Current.TryFindResource("IdleTime").ToString());
            strTripEnd.Append(this.Idle_TimeDisplay + "\r\n");
            //Common Resources - AvgSpeed
            if (Application.Current.TryFindResource("AvgSpeed") != null)
                strTripEnd.Append(Application.Current.TryFindResource("AvgSpeed").ToString());
            // Speeds and distance print with the default double formatting, followed by the unit
            // label.
            strTripEnd.Append(this.Avg_Speed + " " + this.MeasurementSpeedDisplay + " ");
            //Common Resources - MaxSpeed
            if (Application.Current.TryFindResource("MaxSpeed") != null)
                strTripEnd.Append(Application.Current.TryFindResource("MaxSpeed").ToString());
            strTripEnd.Append(this.Max_Speed + " " + this.MeasurementSpeedDisplay + "\r\n");
            //Common Resources - Distance
            if (Application.Current.TryFindResource("Distance") != null)
                strTripEnd.Append(Application.Current.TryFindResource("Distance").ToString());
            // The distance line has no trailing CRLF, so the block ends without a line break.
            strTripEnd.Append(this.Trip_Distance + " " + this.MeasurementDisplay);

            return strTripEnd.ToString();
        }
    }
}
