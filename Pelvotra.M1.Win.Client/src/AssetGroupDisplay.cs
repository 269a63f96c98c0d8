/*
 * Presents one asset group as a node of a checkable tree, pairing the business AssetGroup with the
 * display objects of its member assets. Assigning the member array links every child back to this
 * group, so a child's IsChecked setter can call the public NotifyPropertyChanged here to refresh
 * HasCheckedItems. Only IsChecked, IsSelected and IsExpanded raise their own notifications. The
 * other properties are computed on read from the wrapped group and the member array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Pelvotra.M1.Business;

namespace Pelvotra.M1.Win.Client
{
    public class AssetGroupDisplay : INotifyPropertyChanged
    {
        private string sGroupDescriptionCount = string.Empty;

        private AssetGroup m_objAssetGroup;
        /// <summary>
        /// Member displays; null until BusinessObjectsDisplays is set, which AssetCount, Visible
        /// and HasCheckedItems treat as an empty group.
        /// </summary>
        private BusinessDisplayObject[] m_objVehicleDisplays;

        
        public AssetGroup AssetGroupCore
        {
            get
            {
                return m_objAssetGroup;
            }
            set
            {
                m_objAssetGroup = value;
            }
        }

        public BusinessDisplayObject[] BusinessObjectsDisplays
        {
            get
            {
                return m_objVehicleDisplays;    
            }
            set
            {
                // No change notification is raised here, so bindings on AssetCount, Visible and
                // HasCheckedItems pick up the new array only when they are read again.
                m_objVehicleDisplays = value;

                //set linking
                foreach (BusinessDisplayObject obj in m_objVehicleDisplays)
                {
                    // Overwrites any group the child was linked to before, so a child placed in
                    // two groups reports only to the last one assigned.
                    obj.Group = this;
                }
            }
        }

        public string DisplayString
        {
            get 
            {
                // Falls back to "Unknown" so a node without a wrapped group still shows a label.
                if (m_objAssetGroup != null)
                    return m_objAssetGroup.Name;
                return "Unknown";    
            }
        }

        public string Description
        {
            get
            {
                if (this.m_objAssetGroup != null)
                    return this.m_objAssetGroup.Description;
                return string.Empty;
            }
        }

        public string IconFile
        {
            get
            {
                // A group without its own icon gets the shared default group image; the setter
                // writes straight to the wrapped AssetGroup.
                if (this.m_objAssetGroup != null && this.m_objAssetGroup.IconFile != null)
                    return this.m_objAssetGroup.IconFile;
                else
                    return @"/images/asset_icons/_def_group.png"; 
                
            }
            set
            {
                this.m_objAssetGroup.IconFile = value;
               
            }
        }

        public int ID
        {
            get
            {
                if (m_objAssetGroup != null)
                    return m_objAssetGroup.ID;
                return 0;
            }
        }

        bool bIsChecked = false;
        public bool IsChecked
        {
            get
            { return bIsChecked; }

            set
            {
                bIsChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }

        public int AssetCount
        {
            get
            {
                if (m_objVehicleDisplays != null)
                    return m_objVehicleDisplays.Count();

                return 0;
            }
        }

        bool bIsSelected = false;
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

        bool bIsExpanded = false;
        public bool IsExpanded
        {
            get
            {
                return bIsExpanded;
            }
            set
            {
                bIsExpanded = value;
                NotifyPropertyChanged("IsExpanded");
            }
        }

        public bool HasCheckedItems
        {
            get
            {
                return HasCheckedChildItems();
            }
        }

        private bool HasCheckedChildItems()
        {
            if (m_objVehicleDisplays != null)
            {
                // Where is lazy, so Count enumerates the members and reads each IsChecked at the
                // moment HasCheckedItems is read. The result is true when at least one member is
                // checked, and false for a null or empty array.
                IEnumerable<BusinessDisplayObject> checkedChildItems = m_objVehicleDisplays.Where(d => d.IsChecked);

                if (checkedChildItems != null && checkedChildItems.Count() > 0)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        public System.Windows.Visibility Visible
        {
            get
            {
                // Hidden, unlike Collapsed, keeps the element's layout space, so an empty group
                // leaves a blank slot rather than shifting its neighbours.
                if (m_objVehicleDisplays != null && m_objVehicleDisplays.Count() > 0)
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Stored as given and raises no notification, so a change after binding is not pushed to
        /// the view.
        /// </summary>
        public string GroupDescriptionCount
        {
            get
            {
                return sGroupDescriptionCount;
            }
            set
            {
                sGroupDescriptionCount = value;
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public so member BusinessDisplayObject instances can raise HasCheckedItems on their
        /// group; does nothing when no handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }
}
