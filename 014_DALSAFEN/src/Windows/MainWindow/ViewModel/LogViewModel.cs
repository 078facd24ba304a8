/*
 * Gathers Logger messages into a thread-safe collection for the log window, keeping only the
 * states that LogSettings switches on. Initialize subscribes to Logger.LogMessage and
 * DisposeObject unsubscribes, so messages are collected only between those calls. Each kept
 * message is added first, and then LogMessageAdded is raised.
 */
using System;
using AppSettings;
using LogFramework;
using Utilities;
using DALSAFEN.Logic.Base;

namespace DALSAFEN.Windows.MainWindow.ViewModel
{
    /// <summary>
    /// Collects the Logger's messages for the log window; message kinds switched off in
    /// LogSettings are left out.
    /// </summary>
    public class LogViewModel : MainBaseViewModel
    {
        public ThreadSafeObservableCollection<LogMessage> LogMessages { get; private set; }

        /// <summary>
        /// Raised after a message was added, possibly off the UI thread.
        /// </summary>
        public event Action LogMessageAdded;

        public LogViewModel(MainViewModel mainViewModel) : base(mainViewModel)
        {
            LogMessages = new ThreadSafeObservableCollection<LogMessage>();
        }

        public override void Initialize()
        {
            Logger.LogMessage += Logger_LogMessage;
        }

        private void Logger_LogMessage(LogMessage message)
        {
            // Settings are read for each message, so changing a switch affects only later
            // messages; messages already kept stay in the collection.
            if (!IsShown(message.LogState))
                return;

            LogMessages.Add(message);
            if (LogMessageAdded != null)
                LogMessageAdded();
        }

        private static bool IsShown(LogState state)
        {
            LogSettings settings = LogSettings.Instance;
            switch (state)
            {
                case LogState.Normal: return settings.ShowNormal;
                case LogState.Success: return settings.ShowSuccess;
                case LogState.Warning: return settings.ShowWarning;
                case LogState.Debug: return settings.ShowDebug;
                // Error and any other unlisted state fall back to the ShowError switch.
                default: return settings.ShowError;
            }
        }

        public void ClearLog()
        {
            // Clearing empties the collection only; the Logger subscription stays, so new messages
            // keep arriving.
            LogMessages.Clear();
        }

        public override void DisposeObject()
        {
            Logger.LogMessage -= Logger_LogMessage;
            base.DisposeObject();
        }
    }
}
