/*
 * Presents one device group as a node of a checkable tree, pairing the Core Device_Group with the
 * display objects of its devices, as AssetGroupDisplay does for asset groups. A device's IsChecked
 * setter calls the public NotifyPropertyChanged here to refresh HasCheckedItems.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    public class DeviceGroupDisplay : INotifyPropertyChanged
    {
        private Device_Group m_objDeviceGroup;
        private ObservableCollectionExt<DeviceDisplay> m_objDevices;
        bool bIsChecked = false;
        bool bIsSelected = false;
        bool bIsExpanded = false;
        bool? bHasAccess = true;

        /// <summary>
        /// Replacing the group raises no notification, so bindings to ID, Name and IconFile are not
        /// refreshed.
        /// </summary>
        public Device_Group Device_GroupCore
        {
            get { return m_objDeviceGroup; }
            set { m_objDeviceGroup = value; }
        }

        public ObservableCollectionExt<DeviceDisplay> Devices
        {
            get { return m_objDevices; }
            set
            {
                // Only the devices present when the collection is assigned get this group as their
                // Group. Items added to the collection later are not linked here.
                m_objDevices = value;
                if (m_objDevices != null)
                    foreach (DeviceDisplay dev in m_objDevices)
                        dev.Group = this;
                NotifyPropertyChanged("Devices");
                // DeviceCount is raised here because it is derived from Devices. Adding or
                // removing items in the collection does not raise it.
                NotifyPropertyChanged("DeviceCount");
            }
        }

        public int ID
        {
            get { return m_objDeviceGroup != null ? m_objDeviceGroup.ID : 0; }
        }

        public string Name
        {
            get { return m_objDeviceGroup != null ? m_objDeviceGroup.Name : "Unknown"; }
        }

        public string IconFile
        {
            get
            {
                // Only a null icon falls back to the default image; an empty string is returned as
                // it is.
                if (m_objDeviceGroup != null && m_objDeviceGroup.IconFile != null)
                    return m_objDeviceGroup.IconFile;
                return @"/images/asset_icons/_def_group.png";
            }
        }

        public int DeviceCount
        {
            get { return m_objDevices != null ? m_objDevices.Count : 0; }
        }

        public bool HasCheckedItems
        {
            // This is recomputed on every read from the devices' IsChecked values. Devices raise
            // it when their checked state changes.
            get { return m_objDevices != null && m_objDevices.Any(d => d.IsChecked); }
        }

        public bool IsChecked
        {
            get { return bIsChecked; }
            // Setting this does not change the devices' IsChecked, and the devices do not change
            // it either.
            set { bIsChecked = value; NotifyPropertyChanged("IsChecked"); }
        }

        public bool IsSelected
        {
            get { return bIsSelected; }
            set { bIsSelected = value; NotifyPropertyChanged("IsSelected"); }
        }

        public bool IsExpanded
        {
            get { return bIsExpanded; }
            set { bIsExpanded = value; NotifyPropertyChanged("IsExpanded"); }
        }

        public bool? HasAccess
        {
            get { return bHasAccess; }
            set { bHasAccess = value; NotifyPropertyChanged("HasAccess"); }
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
