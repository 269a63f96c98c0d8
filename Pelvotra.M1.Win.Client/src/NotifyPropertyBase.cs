/*
 * An abstract base for view models that provides change notification and a clean-up hook. Derived
 * classes call OnPropertyChanged after changing a property so that bindings refresh. They override
 * OnDispose to release their own resources, and Dispose simply forwards to it.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Pelvotra.M1.Win.Client
{
    public abstract class NotifyPropertyBase : INotifyPropertyChanged, IDisposable
    {
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so the method returns early instead of
            // invoking it.
            if (this.PropertyChanged == null)
                return;

            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Warns the developer if this object does not have
        /// a public property with the specified name. This
        /// method does not exist in a Release build.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.DebuggerStepThrough]
        protected void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,
            // public, instance property on this object.
            if (string.IsNullOrEmpty(propertyName))
                return;
            // TypeDescriptor looks the name up among the object's runtime properties, so
            // properties declared on derived classes pass as well.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                // The private setter is never called in this class, so this stays false unless a
                // subclass overrides it; a bad name is then ignored, and the message is used only
                // when throwing.
                if (this.ThrowOnInvalidPropertyName)
                    throw new ArgumentException(msg);
                else
                    return;
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown when an invalid
        /// property name is passed to the VerifyPropertyName method.
        /// The default value is false.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        #endregion // INotifyPropertyChanged Members

        #region IDisposable Members

        /// <summary>
        /// Invoked when this object is being removed from the application
        /// and will be subject to garbage collection.
        /// </summary>
        public void Dispose()
        {
            // Each call to Dispose runs OnDispose again, because nothing here records that
            // clean-up has already happened.
            this.OnDispose();
        }

        /// <summary>
        /// Child classes can override this method to perform 
        /// clean-up logic, such as removing event handlers.
        /// </summary>
        protected virtual void OnDispose()
        {
        }

        #endregion // IDisposable Members
    }
}
