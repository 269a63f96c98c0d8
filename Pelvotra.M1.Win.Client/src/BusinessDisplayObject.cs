/*
 * Wraps one tracked asset for display as a checkable leaf under an AssetGroupDisplay. It holds the
 * generic Asset, the typed record that matches its Type (vehicle, personnel or other) and an
 * optional tracking device. DisplayString and IconFile switch on AssetCore.Type to pick the typed
 * record or a default image, so AssetCore must be set before either is read. The owning group
 * comes in through Group, which AssetGroupDisplay.BusinessObjectsDisplays fills in. IsChecked uses
 * that link to tell the group its checked state may have changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Pelvotra.M1.Core;
using Pelvotra.M1.Business;

namespace Pelvotra.M1.Win.Client
{
    public class BusinessDisplayObject : INotifyPropertyChanged
    {
        private string m_sTypeDisplayString = string.Empty;

        #region variables
        private Asset m_objAsset;
        private Vehicle m_objVehicle;
        private Device m_objDevice;
        private Personnel m_objPersonnel;
        private OtherAsset m_objOther;

        bool bIsChecked = false;
        bool bHasAlerts = false;
        bool bHasDevice = false;
        bool bIsSelected = false;

        int nCommMedium;

        List<RL_Device_GlobalSetting> arrQBSettings;

        /// <summary>
        /// Owning group node; while it is null, IsChecked notifies only this object's own
        /// listeners.
        /// </summary>
        AssetGroupDisplay assGroup;
        #endregion

        public List<RL_Device_GlobalSetting> QuickButtonSettings
        {
            get
            { return arrQBSettings; }

            set
            { arrQBSettings = value; }
        }

        public Asset AssetCore
        {
            get
            {
                return m_objAsset;
            }
            set
            {
                m_objAsset = value;
            }
        }

        public Vehicle VehicleCore
        {
            get
            {
                return m_objVehicle;
            }
            set
            {
                m_objVehicle = value;
            }
        }

        public Personnel PersonnelCore
        {
            get
            {
                return m_objPersonnel;
            }
            set
            {
                m_objPersonnel = value;
            }
        }

        public OtherAsset OtherAssetCore
        {
            get
            {
                return m_objOther;
            }
            set
            {
                m_objOther = value;
            }
        }

        public Device DeviceCore
        {
            get
            {
                return m_objDevice;
            }
            set
            {
                m_objDevice = value;
                // HasDevice is computed from this field, so its binding is refreshed whenever a
                // device is attached or removed.
                this.NotifyPropertyChanged("HasDevice");
            }
        }


        public string DisplayString
        {
            get
            {

                // Only the record matching the type is consulted. For a Vehicle type with only
                // PersonnelCore set, the result is "Unknown", and any type outside the three cases
                // also gives "Unknown".
                switch (m_objAsset.Type)
                {
                    case ((int)AssetType_Enum.Vehicle):
                        if (m_objVehicle != null)
                            return m_objVehicle.PlateNo;
                        else
                            return "Unknown";
                    case ((int)AssetType_Enum.Expanded_User):
                        if (m_objPersonnel != null)
                            return m_objPersonnel.Alias;
                        else
                            return "Unknown";
                    case ((int)AssetType_Enum.Other):
                        if (m_objOther != null)
                            return m_objOther.Name;
                        else
                            return "Unknown";
                }

                return "Unknown";

            }
        }

        public string DeviceDisplay
        {
            get
            {
                // Returns an empty string rather than null when no device is attached.
                if (m_objDevice != null)
                    return m_objDevice.Name;
                else
                    return string.Empty;

            }
        }

        public string IconFile
        {
            get
            {
                // An icon set on the asset wins. Otherwise the default depends on the asset type,
                // and a type outside the three cases gets the device image.
                if (this.m_objAsset.IconFile != null)
                    return this.m_objAsset.IconFile;
                else
                    switch (m_objAsset.Type)
                    {
                        case ((int)AssetType_Enum.Vehicle):
                            return @"/images/asset_icons/_def_vehicle.png";
                        case ((int)AssetType_Enum.Expanded_User):
                            return @"/images/asset_icons/_def_personnel.png";
                        case ((int)AssetType_Enum.Other):
                            return @"/images/asset_icons/_def_other.png";
                    }

                return @"/images/asset_icons/_def_device.png";
            }
            set
            {
                // Writes to the wrapped Asset object, so every holder of that same Asset instance
                // sees the new icon.
                this.m_objAsset.IconFile = value;
            }
        }


        public bool IsChecked
        {
            get
            { return bIsChecked; }

            set
            {
                bIsChecked = value;
                this.NotifyPropertyChanged("IsChecked");
                // Raising HasCheckedItems on the group lets a group header bound to it update when
                // a single member is ticked or unticked.
                if (assGroup != null)
                    this.assGroup.NotifyPropertyChanged("HasCheckedItems");
            }
        }

        public string TypeDisplayString
        {
            get
            {
                return m_sTypeDisplayString;
            }
            set
            {
                m_sTypeDisplayString = value;
            }
        }

        public bool HasAlerts
        {
            get
            {
                return bHasAlerts;
            }
            set
            {
                bHasAlerts = value;
                NotifyPropertyChanged("HasAlerts");
            }
        }

        public bool HasDevice
        {
            get
            {
                // Derived from DeviceCore on every read, which is why the DeviceCore setter raises
                // its notification.
                return (this.m_objDevice != null);
            }
        }

        public bool IsSelected
        {
            get
            {
                return bIsSelected;
            }
            set
            {
                bIsSelected = value;
                NotifyPropertyChanged("IsSelected");

            }
        }

        public AssetGroupDisplay Group
        {
            get
            {
                return assGroup;
            }
            set
            {
                assGroup = value;
            }
        }

        public int CommMedium
        {
            get
            {
                // A device with no stored medium reads as 0; DeviceCore must be set before this
                // property is read or written.
                if (m_objDevice.CommMedium.HasValue)
                    return (int)m_objDevice.CommMedium.Value;
                return 0;
            }
            set
            {
                nCommMedium = value;
                // The value is written through to the Device record itself, so it is kept on that
                // object and not only in this view model.
                this.m_objDevice.CommMedium = (int)value;
                NotifyPropertyChanged("CommMedium");
            }
        }

        #region change notification events
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private, unlike the group's method, so outside code cannot raise change events for this
        /// object.
        /// </summary>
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
