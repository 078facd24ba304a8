using System;
using System.Timers;
using LogFramework;
using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// Class for creating windows environment timeouts
    /// </summary>
    public static class TimeoutHelper
    {
        /// <summary>
        /// Keyed by the GUID string each TimeOut generates. Entries leave only through
        /// DeleteTimeOut, which a fired timer also calls.
        /// </summary>
        static readonly Dictionary<string, TimeOut> TimeOuts;
        static TimeoutHelper()
        {
            TimeOuts = new Dictionary<string, TimeOut>();
        }

        /// <summary>
        /// Registers a timeout to the timeout handler
        /// </summary>
        /// <param name="milliseconds">timeout milliseconds</param>
        /// <param name="action">Callback action</param>
        /// <returns>Handler identifier</returns>
        public static string RegisterTimeOut(int milliseconds, Action action)
        {
            // A zero delay runs the action inside this constructor, before the entry is added.
            // Such an entry stays until DeleteTimeOut is called.
            TimeOut newTimeout = new TimeOut(milliseconds, action);
            lock (TimeOuts)
                TimeOuts.Add(newTimeout.ID, newTimeout);
            return newTimeout.ID;
        }

        /// <summary>
        /// Resets a timeout so it will restart at new initialization
        /// </summary>
        /// <param name="id">Timeout handling id</param>
        public static void ResetTimeOut(string id)
        {
            // A null or empty id is ignored without logging, unlike an unknown id.
            if (string.IsNullOrEmpty(id))
                return;
            lock (TimeOuts)
            {
                if (!TimeOuts.ContainsKey(id))
                {
                    Logger.LogFatalError("Can't find timeout! ID: " + id);
                    return;
                }
                TimeOut timeOut = TimeOuts[id];
                timeOut.ResetTimer();
            }
        }

        /// <summary>
        /// Deletes a timeout from the timeout handler
        /// </summary>
        /// <param name="id">Timeout handling id</param>
        public static void DeleteTimeOut(string id)
        {
            lock (TimeOuts)
            {
                if (!TimeOuts.ContainsKey(id))
                {
                    Logger.LogFatalError("Can't find timeout! ID: " + id);
                    return;
                }
                // Delete stops the timer and drops the callback before removal, so a pending Elapsed
                // does not run the action.
                TimeOuts[id].Delete();
                TimeOuts.Remove(id);
            }
        }
    }

    /// <summary>
    /// Timer for handling timeouts
    /// </summary>
    public class TimeOut
    {
        readonly Timer Timer;
        Action Action;
        bool Executed;
        public string ID { get; private set; }

        /// <summary>
        /// Initializes a timeout
        /// </summary>
        /// <param name="milliseconds">Timeout milliseconds</param>
        /// <param name="action">Callback action</param>
        public TimeOut(int milliseconds, Action action)
        {
            // Negative delays are clamped to 0, which runs the action synchronously here and
            // creates no timer.
            if (milliseconds < 0)
                milliseconds = 0;
            ID = Guid.NewGuid().ToString();
            Action = action;
            Executed = false;
            if (milliseconds == 0)
            {
                Executed = true;
                if (Action != null)
                    Action();
                return;
            }
            // AutoReset false makes it one-shot. ResetTimer restarts the full interval with Stop
            // then Start.
            Timer = new Timer(milliseconds) { AutoReset = false };
            Timer.Elapsed += Timer_Elapsed;
            Timer.Start();
        }

        /// <summary>
        /// Resets the timeout
        /// </summary>
        public void ResetTimer()
        {
            // Once fired or deleted, a timeout cannot be restarted.
            if (Executed)
                return;
            if (Timer != null)
            {
                Timer.Stop();
                Timer.Start();
            }
        }

        /// <summary>
        /// Deletes the timeout
        /// </summary>
        public void Delete()
        {
            Executed = true;
            Action = null;
            if(Timer != null)
            {
                Timer.Stop();
                Timer.Elapsed -= Timer_Elapsed;
            }
        }

        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Executed keeps the action from running twice. The handler runs on a thread-pool
            // thread, not the caller's.
            if(!Executed)
            {
                Executed = true;
                Timer.Stop();
                if (Action != null)
                    Action();

                // The timeout removes itself after the callback, so later resets with this ID log
                // an error.
                TimeoutHelper.DeleteTimeOut(ID);
            }
        }
    }
}
