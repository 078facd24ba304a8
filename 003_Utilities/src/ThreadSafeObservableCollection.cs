using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Threading;

namespace Utilities
{
    /// <summary>
    /// Creates a thread safe observable collection
    /// </summary>
    /// <typeparam name="T">Collection type</typeparam>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Captured at construction, so the collection must be created on the thread that owns the
        /// bound UI. Every change is then run on that thread.
        /// </summary>
        readonly Dispatcher _dispatcher;
        readonly ReaderWriterLockSlim _lock;

        /// <summary>
        /// Creates a new thread safe observable collection
        /// </summary>
        public ThreadSafeObservableCollection()
            : base()
        {
            // CurrentDispatcher creates a dispatcher for the calling thread if it has none, so
            // constructing on a worker thread binds all changes to that worker.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _lock = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Clears all items from the collection
        /// </summary>
        protected override void ClearItems()
        {
            // Every override goes through the dispatcher at DataBind priority, so change
            // notifications are raised on the owning thread. Callers on other threads block until
            // the change is applied.
            _dispatcher.InvokeIfRequired(() =>
                {
                    _lock.EnterWriteLock();
                    try
                    {
                        base.ClearItems();
                    }
                    finally
                    {
                        _lock.ExitWriteLock();
                    }
                }, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Inserts an item to the collection
        /// </summary>
        /// <param name="index">Index for the item</param>
        /// <param name="item">Item to insert</param>
        protected override void InsertItem(int index, T item)
        {
            _dispatcher.InvokeIfRequired(() =>
                {
                    // An index past the end is dropped without throwing, while index equal to
                    // Count appends.
                    if (index > Count)
                        return;
                    _lock.EnterWriteLock();
                    try
                    {
                        base.InsertItem(index, item);
                    }
                    finally
                    {
                        _lock.ExitWriteLock();
                    }
                }, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Moves an item in the collection to new index
        /// </summary>
        /// <param name="oldIndex">Old index</param>
        /// <param name="newIndex">New index</param>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            _dispatcher.InvokeIfRequired(() =>
                {
                    _lock.EnterReadLock();
                    var count = Count;
                    _lock.ExitReadLock();
                    // Out-of-range and same-index moves are ignored, so they raise no
                    // CollectionChanged event.
                    if (oldIndex >= count || newIndex >= count || oldIndex == newIndex)
                        return;
                    _lock.EnterWriteLock();
                    try
                    {
                        base.MoveItem(oldIndex, newIndex);
                    }
                    finally
                    {
                        _lock.ExitWriteLock();
                    }
                }, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Removes an item from the collection
        /// </summary>
        /// <param name="index">Index of the item to delete</param>
        protected override void RemoveItem(int index)
        {
            _dispatcher.InvokeIfRequired(() =>
                {
                    // Removing at or beyond Count does nothing, so removing from an empty
                    // collection is a no-op.
                    if (index >= Count)
                        return;
                    _lock.EnterWriteLock();
                    try
                    {
                        base.RemoveItem(index);
                    }
                    finally
                    {
                        _lock.ExitWriteLock();
                    }
                }, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Sets a value to the collection
        /// </summary>
        /// <param name="index">Item index</param>
        /// <param name="item">Item to insert</param>
        protected override void SetItem(int index, T item)
        {
            _dispatcher.InvokeIfRequired(() =>
                {
                    _lock.EnterWriteLock();
                    try
                    {
                        base.SetItem(index, item);
                    }
                    finally
                    {
                        _lock.ExitWriteLock();
                    }
                }, DispatcherPriority.DataBind);
        }
    }

    /// <summary>
    /// WPF Control threading helper
    /// </summary>
    public static class WPFControlThreadingExtensions
    {
        /// <summary>
        /// Invokes the action if dispatcher is required
        /// </summary>
        /// <param name="disp"></param>
        /// <param name="dotIt"></param>
        public static void InvokeIfRequired(this Dispatcher disp, Action dotIt, DispatcherPriority priority)
        {
            // On the owning thread the action runs inline. Other threads wait for the dispatcher
            // to run it.
            if (disp.Thread != Thread.CurrentThread)
                disp.Invoke(priority, dotIt);
            else
                dotIt();
        }
    }
}
