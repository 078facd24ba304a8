using System;
using System.Threading;
using System.Threading.Tasks;

namespace Utilities
{
    public static class ThreadHelper
    {
        static ThreadHelper()
        {
            IsInitialized = false;
        }

        /// <summary>
        /// Null until SetUIContext has been called.
        /// </summary>
        private static TaskScheduler UIScheduler { get; set; }

        private static int UIThreadId { get; set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Must be called on the UI thread. TaskScheduler.FromCurrentSynchronizationContext throws
        /// if the thread has no synchronization context.
        /// </summary>
        public static void SetUIContext()
        {
            UIScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            UIThreadId = Thread.CurrentThread.ManagedThreadId;
            IsInitialized = true;
        }

        public static Task ExecuteInUIContext(Action action)
        {
            var currentScheduler = TaskScheduler.Current;
            // Compares task schedulers, not threads, so plain UI-thread code outside a task still
            // has its action queued.
            if (currentScheduler != UIScheduler)
            {
                var task = new Task(action);
                task.Start(UIScheduler);
                return task;
            }
            action();
            // Returns null when the action has already run inline.
            return null;
        }

        /// <summary>
        /// Runs asynchronous work in the UI context; the returned task ends when the work has ended.
        /// </summary>
        public static Task ExecuteInUIContext(Func<Task> action)
        {
            if (TaskScheduler.Current != UIScheduler)
                return Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, UIScheduler).Unwrap();
            return action();
        }

        public static void ExecuteInUIContextAndWait(Action action)
        {
            if (Thread.CurrentThread.ManagedThreadId == UIThreadId)
            {
                action();
                return;
            }
            var task = ExecuteInUIContext(action);
            // On the UI thread the action has run inline above, so no queued work is waited on there.
            if (task != null)
                task.Wait();
        }
    }
}
