/*
 * Extends a security Permission with a nullable HasAccess flag that raises PropertyChanged, so WPF
 * elements bound to these objects update when access is assigned.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;

using Microsoft.Expression.Drawing;

namespace Pelvotra.M1.Win.Client
{
    public class PermissionDisplay : Pelvotra.M1.Security.Permission, INotifyPropertyChanged
    {
        #region Members

        bool? bHasAccess;

        #endregion

        #region Properties

        public bool? HasAccess
        {
            get { return bHasAccess; }
            // Raises the notification on every assignment, even when the value is unchanged; null
            // is accepted as a third state alongside true and false.
            set
            {
                bHasAccess = value;
                NotifyPropertyChanged("HasAccess");
            }
        }
        #endregion


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }
}
