/*
 * Wraps one device for display as a checkable leaf under a DeviceGroupDisplay, as
 * BusinessDisplayObject does for an asset. It holds the Core device, the asset it is assigned to,
 * its quick-button settings and a DeviceActivity that follows its latest report; a change of that
 * activity is handed on through ActivityChanged. IsChecked tells the owning group that its checked
 * state may have changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Pelvotra.M1.Core;
using Pelvotra.M1.Business;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Unknown is the starting value; this class sets no other value itself.
    /// </summary>
    public enum StateDisplay
    {
        Unknown,
        Active,
        Inactive
    }

    public class DeviceDisplay : INotifyPropertyChanged
    {
        #region variables
        private Device m_objDevice;
        private Asset m_objAssetAssigned;
        private DeviceActivity m_objActivity;
        private DeviceGroupDisplay devGroup;
        private List<RL_Device_GlobalSetting> arrQBSettings;
        private string sAssignedString = string.Empty;

        bool bIsChecked = false;
        bool bHasAlerts = false;
        bool bIsSelected = false;
        /// <summary>
        /// Access starts granted; the nullable type allows a third, undecided value.
        /// </summary>
        bool? bHasAccess = true;
        bool bIsAssigned = false;
        bool bIsActive = false;
        StateDisplay eState = StateDisplay.Unknown;
        #endregion

        /// <summary>Raised when a property of the device's activity changes (new report, active state).</summary>
        public event PropertyChangedEventHandler ActivityChanged;

        /// <summary>
        /// The setter needs no null check on the device because every property that reads it copes
        /// with null.
        /// </summary>
        public Device DeviceCore
        {
            get { return m_objDevice; }
            set
            {
                m_objDevice = value;
                // The activity is created and subscribed only on the first assignment. Later
                // assignments reuse it and only swap its device, so the handler is never attached
                // twice.
                if (m_objActivity == null)
                {
                    m_objActivity = new DeviceActivity();
                    m_objActivity.PropertyChanged += h_Activity_PropertyChanged;
                }
                m_objActivity.DeviceCore = value;
                NotifyPropertyChanged("DeviceCore");
            }
        }

        /// <summary>
        /// This is null until DeviceCore has been assigned once.
        /// </summary>
        public DeviceActivity Activity
        {
            get { return m_objActivity; }
        }

        public Asset AssetCoreAssigned
        {
            get { return m_objAssetAssigned; }
            set { m_objAssetAssigned = value; NotifyPropertyChanged("AssetCoreAssigned"); }
        }

        public string AssignedString
        {
            get { return sAssignedString; }
            set { sAssignedString = value; NotifyPropertyChanged("AssignedString"); }
        }

        public List<RL_Device_GlobalSetting> QuickButtonsSettings
        {
            get { return arrQBSettings; }
            set { arrQBSettings = value; }
        }

        public DeviceGroupDisplay Group
        {
            get { return devGroup; }
            set { devGroup = value; }
        }

        /// <summary>
        /// ID, Name, IMEI, Mobile_No and Group_ID fall back to 0, empty or null while no device is
        /// set.
        /// </summary>
        public int ID
        {
            get { return m_objDevice != null ? m_objDevice.ID : 0; }
        }

        public string Name
        {
            get { return m_objDevice != null ? m_objDevice.Name : string.Empty; }
        }

        public string IMEI
        {
            get { return m_objDevice != null ? m_objDevice.IMEI : string.Empty; }
        }

        public string Mobile_No
        {
            get { return m_objDevice != null ? m_objDevice.Mobile_No : string.Empty; }
        }

        public int? Group_ID
        {
            get { return m_objDevice != null ? m_objDevice.Group_ID : null; }
        }

        /// <summary>
        /// The getter returns 0 when there is no device or the device has no medium. The setter
        /// writes to the device directly, so DeviceCore must be set first.
        /// </summary>
        public int CommMedium
        {
            get
            {
                if (m_objDevice != null && m_objDevice.CommMedium.HasValue)
                    return m_objDevice.CommMedium.Value;
                return 0;
            }
            set
            {
                m_objDevice.CommMedium = value;
                NotifyPropertyChanged("CommMedium");
            }
        }

        public string IconFile
        {
            get
            {
                // A null or an empty icon name both fall back to the default device image.
                if (m_objDevice != null && !string.IsNullOrEmpty(m_objDevice.IconFile))
                    return m_objDevice.IconFile;
                return @"/images/asset_icons/_def_device.png";
            }
        }

        public bool IsChecked
        {
            get { return bIsChecked; }
            set
            {
                bIsChecked = value;
                NotifyPropertyChanged("IsChecked");
                // Group is linked by DeviceGroupDisplay.Devices. Telling the group lets it
                // recompute HasCheckedItems; a device with no group only notifies about itself.
                if (devGroup != null)
                    devGroup.NotifyPropertyChanged("HasCheckedItems");
            }
        }

        public bool IsSelected
        {
            get { return bIsSelected; }
            set { bIsSelected = value; NotifyPropertyChanged("IsSelected"); }
        }

        public bool HasAlerts
        {
            get { return bHasAlerts; }
            set { bHasAlerts = value; NotifyPropertyChanged("HasAlerts"); }
        }

        public bool? HasAccess
        {
            get { return bHasAccess; }
            set { bHasAccess = value; NotifyPropertyChanged("HasAccess"); }
        }

        public bool IsAssigned
        {
            get { return bIsAssigned; }
            set { bIsAssigned = value; NotifyPropertyChanged("IsAssigned"); }
        }

        public bool IsActive
        {
            get { return bIsActive; }
            set { bIsActive = value; NotifyPropertyChanged("IsActive"); }
        }

        public StateDisplay StateDisplay
        {
            get { return eState; }
            set { eState = value; NotifyPropertyChanged("StateDisplay"); }
        }

        /// <summary>
        /// The activity's event arguments are passed on unchanged with this device as sender, so
        /// listeners see the activity's property names.
        /// </summary>
        private void h_Activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ActivityChanged != null)
                ActivityChanged(this, e);
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
        #endregion
    }
}
