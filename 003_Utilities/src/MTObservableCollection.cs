/*
 * Raises collection-change events on each subscriber's own thread. Every handler is stored with
 * the Dispatcher of the thread that subscribed. On a change, each handler is called through that
 * Dispatcher synchronously at DataBind priority, or inline on the changing thread if the
 * subscribing thread had no Dispatcher. The handler table is locked and copied before the calls,
 * so handlers may subscribe or unsubscribe while a change is being raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace Utilities
{
    public class MTObservableCollection<T> : ObservableCollection<T>
    {
        private readonly Dictionary<NotifyCollectionChangedEventHandler, CollectionChangedWrapperEventData>
            collectionChangedHandlers;

        public MTObservableCollection()
        {
            collectionChangedHandlers = new Dictionary<NotifyCollectionChangedEventHandler, CollectionChangedWrapperEventData>();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            KeyValuePair<NotifyCollectionChangedEventHandler, CollectionChangedWrapperEventData>[] pairs;
            lock (collectionChangedHandlers)
            {
                pairs = collectionChangedHandlers.ToArray();
            }
            if (pairs.Length > 0)
            {
                foreach (var pair in pairs)
                {
                    if (pair.Value.Dispatcher == null)
                    {
                        pair.Value.Action(e);
                    }
                    else
                    {
                        pair.Value.Dispatcher.Invoke(pair.Value.Action, DispatcherPriority.DataBind, e);
                    }
                }
            }
        }

        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                var dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
                lock (collectionChangedHandlers)
                {
                    // Adding the same handler twice throws, since the handler is the dictionary
                    // key; removing a handler that is not present does nothing.
                    collectionChangedHandlers.Add(value,
                        new CollectionChangedWrapperEventData(dispatcher, args => value(this, args)));
                }
            }

            remove
            {
                lock (collectionChangedHandlers)
                {
                    collectionChangedHandlers.Remove(value);
                }
            }
        }
    }
}
