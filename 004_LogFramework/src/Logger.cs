/*
 * Sends every log call through Log, which tags it with the caller's file name and member name,
 * wraps it in a LogMessage and hands it to the LogMessage event's subscribers. Messages logged
 * while nobody is subscribed wait in a queue and are delivered in order before the next message
 * once a handler exists. The stopwatch methods time code by token: StartPerformanceLogger creates
 * a running stopwatch under a new GUID, and LogPerformance stops it, logs the elapsed milliseconds
 * as a Debug message tagged "PERF" and removes the token.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace LogFramework
{
    public static class Logger
    {
        /// <summary>
        /// Guards the stopwatch dictionary; C# lock is reentrant, so StartPerformanceLogger can
        /// call StartStopwatch while already holding it.
        /// </summary>
        private static readonly object _locker = new object();
        /// <summary>
        /// Holds messages created while the event had no subscriber, until a later Log call finds
        /// one.
        /// </summary>
        private static readonly ConcurrentQueue<LogMessage> QueuedMessages;

        private static readonly Dictionary<string, Stopwatch> Stopwatches; // foreign key: token

        /// <summary>
        /// Subscribing is the only way messages leave the logger; nothing is written anywhere by
        /// this class itself.
        /// </summary>
        public static event Action<LogMessage> LogMessage;

        #region Constructor

        static Logger()
        {
            Stopwatches = new Dictionary<string, Stopwatch>();
            QueuedMessages = new ConcurrentQueue<LogMessage>();
        }
        #endregion

        #region Log methods

        /// <summary>
        /// The compiler fills filePath and memberName at each call site, and the wrapper passes
        /// them on so Log records the original caller rather than this method.
        /// </summary>
        public static void LogSuccess(string msg,
            string tag = "",
            [CallerFilePath] string filePath = "",
            [CallerMemberName] string memberName = "")
        {
            Log(msg, LogState.Success, tag, filePath, memberName);
        }

        public static void LogWarning(string msg,
            string tag = "",
            [CallerFilePath] string filePath = "",
            [CallerMemberName] string memberName = "")
        {
            Log(msg, LogState.Warning, tag, filePath, memberName);
        }

        public static void LogDebug(string msg,
            string tag = "",
            [CallerFilePath] string filePath = "",
            [CallerMemberName] string memberName = "")
        {
            Log(msg, LogState.Debug, tag, filePath, memberName);
        }

        public static void LogError(string msg,
            string tag = "",
            [CallerFilePath] string filePath = "",
            [CallerMemberName] string memberName = "")
        {
            Log(msg, LogState.Error, tag, filePath, memberName);
        }

        /// <summary>
        /// Fatal messages always carry the "FATAL" tag, so this overload offers no tag parameter.
        /// </summary>
        public static void LogFatalError(string msg,
            [CallerFilePath] string filePath = "",
            [CallerMemberName] string memberName = "")
        {
            Log(msg, LogState.FatalError, "FATAL", filePath, memberName);
        }

        public static void LogFatalError(Exception e,
            [CallerFilePath] string filePath = "",
            [CallerMemberName] string memberName = "")
        {
            // Each piece of the exception becomes its own fatal entry: the message first, then one
            // entry per stack trace line, then the inner exception recursively, outermost first.
            LogFatalError(e.Message, filePath, memberName);
            if (e.StackTrace != null)
            {
                // Only "\r\n" is a separator, so a trace using bare "\n" line endings stays one
                // entry.
                string[] split = e.StackTrace.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string s in split)
                {
                    LogFatalError(s, filePath, memberName);
                }
            }
            if (e.InnerException != null)
            {
                LogFatalError("Inner Exception:", filePath, memberName);
                LogFatalError(e.InnerException, filePath, memberName);
            }
        }

        public static void Log(string msg,
            LogState state = LogState.Normal,
            string tag = "",
            [CallerFilePath] string filePath = "",
            [CallerMemberName] string memberName = "")
        {
            // For example filePath "C:\src\Program.cs" and memberName "Main" give "Program.Main".
            string caller = GetCaller(filePath, memberName);

            LogMessage message = new LogMessage(msg, state, caller, tag);
            // Copying the event to a local keeps the null check and the calls on the same handler
            // list even if subscribers change meanwhile.
            Action<LogMessage> handler = LogMessage;
            if (handler != null)
            {
                LogMessage queuedMessage;
                // Queued messages are flushed before the current one so subscribers see them in
                // creation order.
                while (QueuedMessages.TryDequeue(out queuedMessage))
                {
                    handler(queuedMessage);
                }
                handler(message);
            }
            else
            {
                QueuedMessages.Enqueue(message);
            }
        }

        private static string GetCaller(string filePath,
            string memberName)
        {
            string file = Path.GetFileNameWithoutExtension(filePath);
            return file + "." + memberName;
        }

        #endregion

        #region Stopwatch

        /// <summary>
        /// Starts a stopwatch for performance tracking
        /// </summary>
        public static string StartPerformanceLogger()
        {
            lock (_locker)
            {
                // A fresh GUID per call keeps concurrent timings from sharing a stopwatch.
                string token = Guid.NewGuid().ToString();
                StartStopwatch(token);
                return token;
            }
        }

        /// <summary>
        /// Stops and logs a stopwatches performance
        /// </summary>
        /// <param name="token">performance token</param>
        /// <param name="name">performance name</param>
        public static void LogPerformance(string token, string name)
        {
            lock (_locker)
            {
                if (!Stopwatches.ContainsKey(token))
                {
                    // An unknown token produces a fatal log entry and no timing output.
                    LogFatalError("Can't find stop watch to log performance for!");
                    return;
                }
            }
            StopStopwatch(token);

            Stopwatch sw = Stopwatches[token];
            LogDebug(string.Format("{0}: {1}ms", name, sw.ElapsedMilliseconds), "PERF");
            // Removing the token means a second LogPerformance with it reports a missing
            // stopwatch.
            DeletePerformanceToken(token);
        }

        public static void DeletePerformanceToken(string token)
        {
            lock (_locker)
            {
                if (Stopwatches.ContainsKey(token))
                {
                    Stopwatches.Remove(token);
                }
            }
        }

        /// <summary>
        /// Gets the elapsed milliseconds for a stopwatch
        /// </summary>
        /// <param name="token">performance token</param>
        /// <returns>elapsed milliseconds or -1 if stopwatch with the token does not exits</returns>
        public static long GetElapsed(string token)
        {
            // Returns -1 for an unknown token; for a running stopwatch the value keeps growing
            // between calls.
            if (!Stopwatches.ContainsKey(token))
            {
                return -1;
            }
            return Stopwatches[token].ElapsedMilliseconds;
        }

        private static void StartStopwatch(string name)
        {
            lock (_locker)
            {
                if (!Stopwatches.ContainsKey(name))
                {
                    Stopwatches.Add(name, new Stopwatch());
                }
                // Start resumes an existing stopwatch without resetting it, so a reused name keeps
                // accumulating time.
                Stopwatches[name].Start();
            }
        }

        private static void StopStopwatch(string name)
        {
            lock (_locker)
            {
                if (!Stopwatches.ContainsKey(name))
                {
                    LogFatalError("Can't find stopwatch to stop!");
                    return;
                }
                Stopwatches[name].Stop();
            }

        }

        #endregion
    }
}
