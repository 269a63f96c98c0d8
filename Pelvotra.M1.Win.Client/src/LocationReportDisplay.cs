/*
 * Presents one location report to WPF bindings by forwarding each property to the wrapped
 * LocationReport and filling in fallback values where data is missing. LocationReportCore must be
 * assigned first, because every property reads from that single reference. Most properties check
 * for a missing report and return -1, false, null or the current time. HeaderString is built from
 * the report type, the application's resources and the current culture. Only IsAnAlert raises
 * PropertyChanged when it is written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Globalization;
using System.Threading;
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Display class for Location Reports
    /// </summary>
    public class LocationReportDisplay : INotifyPropertyChanged
    {
        #region Variables

        private bool bDummyOldPosition;
        /// <summary>
        /// The wrapped report; every property below reads from it, and IsAnAlert also writes to it.
        /// </summary>
        private LocationReport m_objLRReference;
        private bool bIsGprs;
        private int nReferenceId;

        #endregion

        #region Properties

        /// <summary>
        /// Get/Set the location Report reference
        /// </summary>
        public LocationReport LocationReportCore
        {
            get { return m_objLRReference; }
            set 
            {
                // Assigning a new report raises no PropertyChanged, so bound views refresh only if
                // they rebind.
                m_objLRReference = value;
            }
        }

        /// <summary>
        /// ID Location Report (redirect)
        /// </summary>
        public int ID
        {
            get
            {
                if (m_objLRReference != null)
                {
                    return m_objLRReference.ID;
                }
                return -1;
            }
        }

        /// <summary>
        /// Device ID (redirect)
        /// </summary>
        public int Device_ID
        {
            get
            {
                if (m_objLRReference != null)
                {
                    return m_objLRReference.Device_ID;
                }
                return -1;
            }
        }

        /// <summary>
        /// Type of Location Report Redirect
        /// </summary>
        public virtual int Type
        {
            get
            {
                if (m_objLRReference != null)
                    return m_objLRReference.Type;
                else
                    return -1;
            }
        }

        /// <summary>
        /// Is the Location Report Gprs?
        /// </summary>
        public bool IsGprs
        {
            get
            {
                if (m_objLRReference != null)
                {
                    if (m_objLRReference != null)
                    {
                        // The lifted comparison is false when Sequence is null, so the result is
                        // true only for a positive sequence; for example, 0 or null gives false.
                        int? val = m_objLRReference.Sequence; return val > 0 && val.HasValue;
                    }
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Get the reference ID (Sequence) of Location Report
        /// </summary>
        public int? ReferenceID
        {
            get
            {
                if (m_objLRReference != null)
                {
                    // A sequence counts as a reference only when it is positive, matching IsGprs;
                    // for example, Sequence 7 returns 7, while 0 or null returns null.
                    int? val = m_objLRReference.Sequence; if (val > 0 && val.HasValue)
                    {
                        return m_objLRReference.Sequence;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Header Of location Report (Redirect)
        /// </summary>
        public virtual string HeaderString
        {
            get
            {
                if (m_objLRReference != null)
                {
                    // The report type is mapped to its EReportType name, which is then used as a
                    // resource key in the application's resources.
                    EReportType aux = (EReportType)m_objLRReference.Type;

                    // With no resource for this type, the report's own header is shown as is, and
                    // the enum name is used when the header is null.
                    if (Application.Current.TryFindResource(aux.ToString()) == null)
                    {
                        return m_objLRReference.HeaderString!=null?m_objLRReference.HeaderString:aux.ToString();
                    }
                    else
                    {
                        // With a resource present, an empty or null header becomes "Info"; any
                        // other header is title-cased in the current thread's culture, so "engine
                        // on" becomes "Engine On".
                        if (m_objLRReference.HeaderString == string.Empty || m_objLRReference.HeaderString==null)
                            return "Info";
                        CultureInfo cultInfo = Thread.CurrentThread.CurrentCulture;
                        TextInfo textInfo = cultInfo.TextInfo;
                        return textInfo.ToTitleCase(m_objLRReference.HeaderString);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Actual date of location report (redirect)
        /// </summary>
        public DateTime DateTime_Actual
        {
            get
            {
                // Falls back to the current local time when no report is set.
                if (m_objLRReference != null)
                    return m_objLRReference.DateTime_Actual.Value;
                else
                    return DateTime.Now;
            }
        }

        /// <summary>
        ///  Check if Location Report is old position
        /// </summary>
        public bool IsOldPosition
        {
            get
            {
                // The getter reads only the report's flag, so values written through the setter
                // never change what it returns.
                return (m_objLRReference != null && m_objLRReference.IsOldPositionFlag);
            }

            set
            {
                bDummyOldPosition = value;
            }
        }

        /// <summary>
        /// Reference id of the asset at the time of the report
        /// </summary>
        public int AssetId
        {
            get
            {
                // The nullable value is turned into an int by formatting it and parsing it back;
                // -1 means the report has no asset. This reads the report directly, so
                // LocationReportCore must already be set.
                if (m_objLRReference.AssetId.HasValue)
                    return int.Parse(m_objLRReference.AssetId.ToString());
                else
                    return -1;
            }
        }

        /// <summary>
        /// Is this an alert (redirect)
        /// </summary>
        public bool? IsAnAlert
        {
            get
            {
                if (m_objLRReference.AlertFlag.HasValue)
                {
                    bool? val=m_objLRReference.AlertFlag;
                    return val.Value;
                }
                else
                    return null;
            }

            set
            {
                // Writes through to the underlying report and then notifies bindings, so views
                // showing the alert state refresh.
                m_objLRReference.AlertFlag = value;
                NotifyPropertyChanged("IsAnAlert");
            }
        }

        /// <summary>
        /// Has OneWire sensors data?
        /// </summary>
        public virtual bool HasOneWireData
        {
            get
            {
                if (m_objLRReference != null)
                {
                    // True when a driver ID is present or at least one temperature sensor reading
                    // exists.
                    return m_objLRReference.DriverID != null
                        || (m_objLRReference.TempSensorsDisplay != null && m_objLRReference.TempSensorsDisplay.Count > 0);

                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Get driver display string
        /// </summary>
        public String DriverDisplay
        {
            get
            {
                String strDrv = "";

                if (m_objLRReference.DriverID != null)
                {
                    // Produces "Name (actualId)". A null name leaves a leading space, so
                    // DriverName null with DriverActualID 42 gives " (42)". With no DriverID the
                    // result is an empty string.
                    strDrv = ((m_objLRReference.DriverName != null) ? m_objLRReference.DriverName : "") +
                        " (" + m_objLRReference.DriverActualID + ")";
                }

                return strDrv;
            }
        }
        #endregion

        #region InpyNotifyProperty Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            // With no subscribers the event is null and the notification is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        public List<TempSensor> TempSensors
        {
            // Returns the report's own sensor list, so callers see and share that list.
            get { return m_objLRReference.TempSensorsDisplay; }
        }
        
        public override string ToString()
        {
            // Shows the same text as HeaderString, which is null when no report is set.
            return HeaderString;
        }
    }
}
