/*
 * Exposes a help-tip name as a WPF dependency property, so its value lives in the dependency
 * property system rather than in a field.
 */
using System;
using System.Windows;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Help tips wrapper class
    /// </summary>
    public class BaseHelpTips : DependencyObject
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public BaseHelpTips()
        { }
        #endregion

        #region Dependency Properties
        public String Name
        {
            get { return (String)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>
        /// The metadata default is an empty string, so Name reads as empty, not null, until it is
        /// set.
        /// </summary>
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(String), typeof(BaseHelpTips), new UIPropertyMetadata(""));
        #endregion
    }
}
