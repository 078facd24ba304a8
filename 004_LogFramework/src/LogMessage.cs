using System;

namespace LogFramework
{
    /// <summary>
    /// Class containing all information of a log message
    /// </summary>
    public class LogMessage
    {
        /// <summary>
        /// Message of the log
        /// </summary>
        public string Message { get; private set; }
        /// <summary>
        /// State of the log
        /// </summary>
        public LogState LogState { get; private set; }
        /// <summary>
        /// Modul of the log class and method that called the log class
        /// </summary>
        public string Modul { get; private set; }
        /// <summary>
        /// Timestamp of the when the log was created
        /// </summary>
        public string Timestamp { get; private set; }
        /// <summary>
        /// Little tag that gives you quick information about the log (e.g. "PERF")
        /// </summary>
        public string Tag { get; private set; }

        public LogMessage(string msg, LogState state, string modul, string tag)
        {
            Message = msg;
            LogState = state;
            Modul = modul;
            // Only time of day is kept, to the millisecond, in local time; messages from different
            // days cannot be ordered by this value.
            Timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
            Tag = tag;
        }

        public override string ToString()
        {
            // The tag is not part of this text, e.g. "14:03:22.015: [Warning] - Worker.Run: 'disk
            // low'".
            return string.Format("{0}: [{1}] - {2}: '{3}'", Timestamp, LogState, Modul, Message);
        }
    }
}
