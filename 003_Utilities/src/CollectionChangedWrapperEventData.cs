using System;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace Utilities
{
    /// <summary>
    /// A CollectionChanged subscriber of MTObservableCollection with the dispatcher of the thread that
    /// subscribed (null for threads without one).
    /// </summary>
    public class CollectionChangedWrapperEventData
    {
        public CollectionChangedWrapperEventData(Dispatcher dispatcher, Action<NotifyCollectionChangedEventArgs> action)
        {
            Dispatcher = dispatcher;
            Action = action;
        }

        public Dispatcher Dispatcher { get; private set; }

        public Action<NotifyCollectionChangedEventArgs> Action { get; private set; }
    }
}
