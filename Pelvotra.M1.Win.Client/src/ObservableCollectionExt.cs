namespace Pelvotra.M1.Win.Client
{
    #region Imports

    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Windows.Threading;

    #endregion

    public class ObservableCollectionExt<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Overridden so that each handler can be raised on the thread of its own dispatcher.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raises CollectionChanged; handlers whose target belongs to another thread are invoked
        /// synchronously through that target's Dispatcher.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            using (BlockReentrancy())
            {
                NotifyCollectionChangedEventHandler CollectionChanged = this.CollectionChanged;
                if (CollectionChanged == null)
                    return;

                foreach (NotifyCollectionChangedEventHandler item in CollectionChanged.GetInvocationList())
                {
                    DispatcherObject dispatcherObject = item.Target as DispatcherObject;

                    if (dispatcherObject != null && !dispatcherObject.CheckAccess())
                        dispatcherObject.Dispatcher.Invoke(DispatcherPriority.DataBind, item, this, e);
                    else
                        item(this, e);
                }
            }
        }
    }
}
