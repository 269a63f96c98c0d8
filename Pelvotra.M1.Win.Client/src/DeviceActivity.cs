/*
 * Tracks one device's latest location report and group, and decides whether the device is active.
 * It compares the time the report was received with the current time in the server's time zone.
 * The threshold is InactivityValueReference, counted in the unit selected by InactivityType
 * (minutes, hours or days), and defaults to seven days. Assigning LocationReportCore or
 * LastDetectedLocation reruns ComputeInactivity and raises notifications for the derived report
 * fields. The server zone is static and shared by all instances, and the client's local zone is
 * used until SetServerTimeZoneInfo supplies another.
 */
using System;
using System.ComponentModel;
using Pelvotra.M1.Business;
using Pelvotra.M1.Core;
using NLog;

namespace Pelvotra.M1.Win.Client
{
    public class DeviceActivity : INotifyPropertyChanged
    {
        #region variables

        /// <summary>
        /// Starting from the local zone makes the conversion in ComputeInactivity leave the clock
        /// unchanged until a server zone is supplied.
        /// </summary>
        private static TimeZoneInfo ServerTimeZoneInfo = TimeZoneInfo.Local;


        /// <summary>
        /// Threshold in the unit held by nInactivityType; together the two defaults give seven
        /// days.
        /// </summary>
        private int nInactivityFlagDays = 7;
        private string sSMS = string.Empty;
        private int nInactivityType = (int)InactivityType_Enum.Days;
        private Device objDeviceCore;
        private LocationReport objLRCore;
        private Device_Group objGroupCore;
        private bool bIsActive;
        private string sSMSRealLoc = string.Empty;
        private string sTLD = string.Empty;
        private string zoneStatus = string.Empty;

        private LocationReport objLRLocationCore;

        private NLog.Logger objMainLogging;
        #endregion

        #region public
        /// <summary>
        /// Parses the string form written by TimeZoneInfo.ToSerializedString, and null keeps the
        /// current zone. Instances already computed keep their IsActive until ComputeInactivity
        /// runs again.
        /// </summary>
        public static void SetServerTimeZoneInfo(string serializedTimeZoneInfo)
        {
            if (serializedTimeZoneInfo != null)
            {
                ServerTimeZoneInfo = TimeZoneInfo.FromSerializedString(serializedTimeZoneInfo);
            }
        }

        public Device DeviceCore
        {
            get
            {
                return objDeviceCore;
            }
            set
            {
                objDeviceCore = value;
            }
        }

        public Device_Group DeviceGroupCore
        {
            get
            {
                return objGroupCore;
            }
            set
            {
                objGroupCore = value;
                // GroupName is read from the group record, so it is raised alongside the record
                // itself.
                NotifyPropertyChanged("DeviceGroupCore");
                NotifyPropertyChanged("GroupName");
            }
        }

        public LocationReport LocationReportCore
        {
            get
            {
                return objLRCore;
            }
            set
            {
                objLRCore = value;
                // Recomputed before the notifications so that a binding reacting to them reads the
                // new IsActive.
                ComputeInactivity();
                NotifyPropertyChanged("LocationReportCore");
                NotifyPropertyChanged("LastMessageReceivedDateTime");
                NotifyPropertyChanged("LastMessageReportType");
                NotifyPropertyChanged("LastMessageReportDateTime");
                NotifyPropertyChanged("IsActive");
            }
        }

        public LocationReport LastDetectedLocation
        {
            get
            {
                return objLRLocationCore;
            }
            set
            {
                objLRLocationCore = value;
                // ComputeInactivity reads only the report held in LocationReportCore, so this call
                // uses that report's received time and not the value just stored.
                ComputeInactivity();
                NotifyPropertyChanged("LastDetectedLocation");
                NotifyPropertyChanged("LocationReportCore");
                NotifyPropertyChanged("LastMessageReceivedDateTime");
                NotifyPropertyChanged("LastMessageReportType");
                NotifyPropertyChanged("LastMessageReportDateTime");
                NotifyPropertyChanged("IsActive");
            }
        }

        public string DeviceName
        {
            get
            {
                return this.objDeviceCore.Name;
            }
        }

        public string GroupName
        {
            get
            {
                return this.objGroupCore.Name;
            }
        }

        public DateTime? LastMessageReceivedDateTime
        {
            get
            {
                if (objLRCore != null)
                {
                    // Unwraps the report's received time; null is returned only when there is no
                    // report at all.
                    return new DateTime?(objLRCore.DateTime_Received.Value);
                }
                else
                    return null;
            }
        }

        public DateTime? LastMessageReportDateTime
        {
            get
            {
                if (objLRCore != null)
                {
                    return new DateTime?(objLRCore.DateTime_Actual.Value);
                }
                else
                    return null;
            }
        }

        public EReportType? LastMessageReportType
        {
            get
            {
                if (objLRCore != null)
                {
                    // The report's numeric Type is cast straight to EReportType.
                    return new EReportType?((EReportType)objLRCore.Type);
                }
                else
                    return null;
            }
        }

        public int InactivityValueReference
        {
            get { return nInactivityFlagDays; }
            // Neither this setter nor InactivityType's recomputes the flag, so call
            // ComputeInactivity after changing either of them.
            set { nInactivityFlagDays = value; }
        }

        public int InactivityType
        {
            get { return nInactivityType; }
            set { nInactivityType = value; }
        }

        public string SMSDetails
        {
            get { return sSMS; }
            set 
            { 
                sSMS = value;
                NotifyPropertyChanged("SMSDetails");
            }
        }

        public string SMSRealLocation
        {
            get { return sSMSRealLoc; }
            set
            {
                sSMSRealLoc = value;
                NotifyPropertyChanged("SMSRealLocation");
            }
        }

        public string TLD
        {
            get { return sTLD; }
            set
            {
                sTLD = value;
                NotifyPropertyChanged("TLD");
            }

        }

        public bool IsActive
        {
            get { return bIsActive; }
        }

        public string ZoneStatus
        {
            get { return zoneStatus; }
            set
            {
                zoneStatus = value;
                NotifyPropertyChanged("ZoneStatus");
            }
        }

        public NLog.Logger Logger
        {
            get
            {
                return objMainLogging;
            }
            set
            {
                objMainLogging = value;
            }
        }

       

        #endregion


        #region public methods

        public void ComputeInactivity()
        {
            if (objLRCore != null)
            {
                // DateTime.Now is local wall-clock time, and converting it yields server
                // wall-clock time for the comparison. For example, 14:00 on a client at UTC+2 with
                // the server at UTC becomes 12:00, so a report received at 11:00 is 1 hour old.
                DateTime timeDiff = DateTime.Now;
                timeDiff = TimeZoneInfo.ConvertTime(timeDiff, TimeZoneInfo.Local, ServerTimeZoneInfo);

                TimeSpan dif = timeDiff.Subtract(objLRCore.DateTime_Received.Value);

                // The comparison is strict: with Hours and a reference of 24, a report 24 hours
                // old still counts as active and one 30 hours old does not. A type outside the
                // three cases leaves the previous IsActive unchanged.
                switch (nInactivityType)
                {
                    case ((int)InactivityType_Enum.Minutes):
                        if (dif.TotalMinutes > nInactivityFlagDays)
                            bIsActive = false;
                        else
                            bIsActive = true;
                        break;
                    case ((int)InactivityType_Enum.Hours):
                        if (dif.TotalHours > nInactivityFlagDays)
                            bIsActive = false;
                        else
                            bIsActive = true;
                        break;
                    case ((int)InactivityType_Enum.Days):
                        if (dif.TotalDays > nInactivityFlagDays)
                            bIsActive = false;
                        else
                            bIsActive = true;
                        break;
                }
            }
            else
                bIsActive = false;

            // Also raised here so that a direct call, for example after changing the threshold,
            // updates bindings.
            NotifyPropertyChanged("IsActive");
        }


        #endregion

        #region change notification events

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
        #endregion
    }
}
