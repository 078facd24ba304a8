using System;

namespace RTILibrary
{
    /// <summary>
    /// Hands the library's messages to whoever shows them; the console program subscribes and
    /// colours each line by its status.
    /// </summary>
    public static class RTILogger
    {
        public static event Action<string, LogStatus> LogMessageReceived;

        public static void Log(string msg, LogStatus status)
        {
            LogMessageReceived?.Invoke(msg, status);
        }

        public static void NewLine()
        {
            Log("", LogStatus.Normal);
        }

        public static void LogError(string msg)
        {
            Log(msg, LogStatus.Error);
        }
    }
}
