/*
 * Wraps a User_Group for WPF binding, exposing its description, notes and ID as read-only
 * pass-through properties plus a selection flag. Replacing the wrapped group raises change
 * notifications for it and all three derived properties, so bound controls refresh together.
 */
using System.ComponentModel;
using Pelvotra.M1.Security;


namespace Pelvotra.M1.Win.Client
{
    public class UserGroupDisplay : INotifyPropertyChanged
    {
        private User_Group objUserGroupCore;
        private bool bIsSelected;

        public UserGroupDisplay()
        {
        }

        public Pelvotra.M1.Security.User_Group UserGroupCore
        {
            get
            {
                return objUserGroupCore;
            }

            set
            {
                objUserGroupCore = value;
                // All four names are raised because the derived properties change with the group;
                // each string must match a property name exactly or that binding will not refresh.
                NotifyPropertyChanged("UserGroupCore");
                NotifyPropertyChanged("Description");
                NotifyPropertyChanged("Notes");
                NotifyPropertyChanged("GroupID");
                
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

        
        /// <summary>
        /// These getters read through to the current group with no null check, so UserGroupCore
        /// must be set before any binding reads them.
        /// </summary>
        public string Description
        {
            get
            {
                return objUserGroupCore.User_Group_Desc;
            }
        }

        public int GroupID
        {
            get
            {
                return objUserGroupCore.User_Group_ID;
            }
        }

        public string Notes
        {
            get
            {
                return objUserGroupCore.User_Group_Notes;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    
    
    }
}
