/*
 * Keeps a live Android logcat in memory and exposes a filtered, length-limited view of it for
 * binding. StartListener runs adb logcat and sends every output and error line through
 * HandleMessage into CompleteLog. DoUpdateVisibleLog then rebuilds VisibleLog from a copy of
 * CompleteLog by applying the filter, exclude and verbosity checks, trims it to LogLength and
 * raises LogcatChanged. Process callbacks and the load and save tasks run off the UI thread, so
 * both lists are changed only under _locker and readers work on snapshot copies. Initialize must
 * run first because it creates the lock and lists that the other members use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AppSettings;
using LogFramework;
using Utilities;
using DALSAFEN.Logic.Base;

namespace SharedElements.LogcatViewer
{
    public class LogcatViewModel : BaseINCPViewModel
    {
        #region 'PROPERTIES AND FIELDS'

        /// <summary>
        /// Every stored entry in arrival order; VisibleLog is rebuilt from it rather than updated
        /// entry by entry.
        /// </summary>
        private List<LogcatEntry> CompleteLog;
        /// <summary>
        /// Id returned by TimeoutHelper.RegisterTimeOut for the initial-backlog timer; an empty
        /// string means no timer is pending.
        /// </summary>
        private string InitialDataTimeout;
        /// <summary>
        /// False while the first burst of adb output is being received; set true by the timeout
        /// callback registered in LogcatProcess_OutputDataReceived.
        /// </summary>
        private bool InitialDataTransferFinished;
        private Process LogcatProcess;
        /// <summary>
        /// A queue so CutLogLengths can drop the oldest filtered entries from the front.
        /// </summary>
        private Queue<LogcatEntry> VisibleLog;
        private long _EntryCounter;
        private string _ExcludeText;
        private string _FilterText;
        private int _LogLength;
        private string _ProgressMessage;
        private bool _UpdateVisibleLog;
        private string _Verbosity;
        private long _VisibleEntryCounter;
        private object _locker;
        public bool IsRunning { get; private set; }
        /// <summary>
        /// Must be assigned before FilterText is set, because that setter forwards the filter to
        /// it.
        /// </summary>
        public LogcatColorizerLineTransformer Transformer { private get; set; }

        /// <summary>
        /// Built from a snapshot of VisibleLog on every read, so LogcatChanged handlers read it
        /// again after each change.
        /// </summary>
        public string LogcatText => GenerateLogcatText();

        public string FilterText
        {
            get { return _FilterText; }
            set
            {
                _FilterText = value;
                Transformer.FilterText = value;
                // Each filter setter rebuilds the visible log at once, which walks the whole
                // CompleteLog.
                DoUpdateVisibleLog();
                PropertyChange("FilterText");
            }
        }

        public string Verbosity
        {
            get { return _Verbosity; }
            set
            {
                _Verbosity = value;
                DoUpdateVisibleLog();
                PropertyChange("Verbosity");
            }
        }

        public string ExcludeText
        {
            get { return _ExcludeText; }
            set
            {
                _ExcludeText = value;
                DoUpdateVisibleLog();
                PropertyChange("ExcludeText");
            }
        }

        public int LogLength
        {
            get { return _LogLength; }
            set
            {
                _LogLength = value;
                DoUpdateVisibleLog();
                PropertyChange("LogLength");
            }
        }

        public bool UpdateVisibleLog
        {
            get { return _UpdateVisibleLog; }
            set
            {
                _UpdateVisibleLog = value;
                // Setting false only pauses rebuilds; setting true catches the view up
                // immediately, which is how the end of the initial backlog shows everything at
                // once.
                if (value) DoUpdateVisibleLog();
                PropertyChange("UpdateVisibleLog");
            }
        }

        public long EntryCounter
        {
            get { return _EntryCounter; }
            set
            {
                _EntryCounter = value;
                PropertyChange("EntryCounter");
            }
        }

        public long VisibleEntryCounter
        {
            get { return _VisibleEntryCounter; }
            set
            {
                _VisibleEntryCounter = value;
                PropertyChange("VisibleEntryCounter");
            }
        }

        public string ProgressMessage
        {
            get { return _ProgressMessage; }
            set
            {
                _ProgressMessage = value;
                PropertyChange("ProgressMessage");
            }
        }

        public event Action LogcatChanged;

        #endregion

        #region 'STARTING LOGCAT'

        public void Initialize()
        {
            // The lock and both collections must exist before LogLength and UpdateVisibleLog are
            // set, since those setters rebuild the visible log.
            _locker = new object();
            CompleteLog = new List<LogcatEntry>();
            VisibleLog = new Queue<LogcatEntry>();
            InitialDataTimeout = "";
            LogLength = 500;
            UpdateVisibleLog = false;
            ProgressMessage = "Ready!";
        }

        public void LoadHelpText()
        {
            // The help resource is split on CRLF only and fed through the same parser as live
            // output.
            LoadLogcatFromLines(Properties.Resources.LogcatHelpFile.Split(new[] {"\r\n"}, StringSplitOptions.None));
            DoUpdateVisibleLog();
        }

        public void StartListener()
        {
            // A second start while running is ignored, so only one adb process is attached at a
            // time.
            if (IsRunning) return;
            ProgressMessage = "Retrieving logcat...";
            InitialDataTransferFinished = false;
            IsRunning = true;
            // Stays on only until the first real entry arrives; HandleMessage then switches it off
            // for the backlog.
            UpdateVisibleLog = true;
            ClearEntries();
            DoUpdateVisibleLog();
            // Redirecting both streams requires UseShellExecute to be false.
            var startInfo = new ProcessStartInfo(PathSettings.Instance.ADB, "logcat")
            {
                CreateNoWindow = true,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            LogcatProcess = new Process
            {
                StartInfo = startInfo
            };
            LogcatProcess.OutputDataReceived += LogcatProcess_OutputDataReceived;
            // Error output uses the same handler, so adb error text is parsed and stored like log
            // lines.
            LogcatProcess.ErrorDataReceived += LogcatProcess_OutputDataReceived;
            LogcatProcess.Start();
            // Asynchronous reads can begin only after Start; the callbacks then arrive on
            // thread-pool threads, hence the locking elsewhere.
            LogcatProcess.BeginOutputReadLine();
            LogcatProcess.BeginErrorReadLine();
        }

        public void StopListener()
        {
            // Calling it when not running does nothing.
            if (!IsRunning) return;
            IsRunning = false;
            InitialDataTimeout = "";
            InitialDataTransferFinished = false;
            try
            {
                // Only a process that is still alive is cancelled and killed; any exception, such
                // as the process exiting between the check and Kill, is logged rather than thrown.
                if (!LogcatProcess.HasExited)
                {
                    LogcatProcess.CancelOutputRead();
                    LogcatProcess.Kill();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Can't stop logcat, error: " + e.Message);
            }
            ProgressMessage = "Ready!";
        }

        public void ClearEntries()
        {
            // Only the clear is locked; the counter update and the rebuild follow outside, and the
            // rebuild takes the lock itself.
            lock (_locker)
            {
                CompleteLog.Clear();
            }
            EntryCounter = CompleteLog.Count;
            DoUpdateVisibleLog();
        }

        /// <summary>
        /// The first real entry of the initial transfer registers a 1000 ms timer, and each later
        /// real entry resets it through the stored id. When the callback runs, the backlog counts
        /// as finished, UpdateVisibleLog turns on, which triggers one full rebuild, and the status
        /// returns to Ready.
        /// </summary>
        private void LogcatProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            var newEntryReceived = HandleMessage(e.Data);
            // No timer is used once the backlog is finished or after the listener stops.
            if (newEntryReceived && !InitialDataTransferFinished && IsRunning)
            {
                if (!string.IsNullOrEmpty(InitialDataTimeout))
                {
                    TimeoutHelper.ResetTimeOut(InitialDataTimeout);
                    return;
                }
                InitialDataTimeout = TimeoutHelper.RegisterTimeOut(1000, () =>
                {
                    InitialDataTransferFinished = true;
                    UpdateVisibleLog = true;
                    ProgressMessage = "Ready!";
                    InitialDataTimeout = "";
                });
            }
        }

        #endregion

        #region 'HANDLING INCOMING MESSAGES'

        /// <summary>
        /// GenerateEntry may return null, in which case nothing is stored; its out flag alone
        /// decides what the caller treats as a real entry.
        /// </summary>
        private bool HandleMessage(string msg)
        {
            bool isRealEntry;
            var entry = LogcatEntry.GenerateEntry(msg, out isRealEntry);
            // During the backlog the first real entry turns live rebuilding off, so buffered lines
            // don't each trigger a full rebuild of VisibleLog.
            if (!InitialDataTransferFinished && UpdateVisibleLog)
                if (isRealEntry)
                    UpdateVisibleLog = false;
            if (entry != null)
            {
                lock (_locker)
                {
                    CompleteLog.Add(entry);
                }
                if (UpdateVisibleLog)
                    DoUpdateVisibleLog();
            }
            // Updated for every line, including lines that produced no entry.
            EntryCounter = CompleteLog.Count;
            return isRealEntry;
        }
 
        /// <summary>
        /// Filter, then trim, then notify, so listeners always read an already trimmed view.
        /// </summary>
        private void DoUpdateVisibleLog()
        {
            GenerateVisibleLog();
            CutLogLengths();
            Logcat_Changed();
        }

        private void CutLogLengths()
        {
            lock (_locker)
            {
                // Keeps the newest LogLength matches: with 800 matches and LogLength 500, the
                // first 300 are dropped; LogLength 0 empties the view.
                while (VisibleLog.Count > LogLength)
                    VisibleLog.Dequeue();
            }
            VisibleEntryCounter = VisibleLog.Count;
        }
        private void GenerateVisibleLog()
        {
            lock (_locker)
            {
                VisibleLog.Clear();
            }
            List<LogcatEntry> curLog;
            lock (_locker)
            {
                // Filtering works on a copy so new lines can be added meanwhile; lines added after
                // the copy appear on the next rebuild.
                curLog = CompleteLog.ToList();
            }
            foreach (var entry in curLog)
            {
                // All three checks are case-insensitive on the entry's text, and an empty or null
                // value disables a check. Example: with FilterText "wifi", ExcludeText "scan" and
                // Verbosity "E", the text "E/Wifi: connect" is kept, while "E/Wifi: scan" and
                // "D/Wifi: connect" are skipped.
                var entryLower = entry.ToString().ToLower();
                if (!string.IsNullOrEmpty(FilterText) && !entryLower.Contains(FilterText.ToLower()))
                    continue;
                if (!string.IsNullOrEmpty(ExcludeText) && entryLower.Contains(ExcludeText.ToLower()))
                    continue;
                if (!string.IsNullOrEmpty(Verbosity) && !entryLower.StartsWith(Verbosity.ToLower()))
                    continue;
                lock (_locker)
                {
                    VisibleLog.Enqueue(entry);
                }
            }
        }

        private string GenerateLogcatText()
        {
            List<LogcatEntry> visCopy;
            lock (_locker)
            {
                visCopy = VisibleLog.ToList();
            }
            // Every entry, including the last, is followed by CRLF; an empty view gives an empty
            // string.
            return visCopy.Aggregate("", (current, entry) => current + entry + "\r\n");
        }

        private void LoadLogcatFromLines(IEnumerable<string> lines)
        {
            foreach (var line in lines)
                HandleMessage(line);
            // If UpdateVisibleLog is on, HandleMessage has already rebuilt after each stored
            // entry; if it is off, this single rebuild is the only one.
            DoUpdateVisibleLog();
        }

        #endregion

        #region 'EXPORTING LOGCAT AND LOADING'

        public void LoadLogcatFromFile(string filePath)
        {
            // Runs on a background task, so the caller returns at once; a missing path returns
            // silently and leaves the current log untouched.
            Task.Factory.StartNew(() =>
            {
                if (!File.Exists(filePath))
                    return;
                // The old log is cleared before reading, so a failed read leaves it empty and the
                // error is only logged.
                ClearEntries();
                try
                {
                    var lines = File.ReadAllLines(filePath);
                    LoadLogcatFromLines(lines);
                    MessageBox.Show("Logcat successfully loaded from file!", "Success", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
                catch (Exception e)
                {
                    Logger.LogError("Can't load logcat from file, exception: " + e.Message);
                }
            });
        }

        public void SaveLogcatToFile(string filePath, bool filtered)
        {
            Task.Factory.StartNew(() =>
            {
                List<LogcatEntry> curLog;
                lock (_locker)
                {
                    // With filtered set, the saved lines are the current view, already trimmed to
                    // LogLength; otherwise every stored entry is saved. The copy is taken under
                    // the lock and written outside it.
                    curLog = filtered ? VisibleLog.ToList() : CompleteLog.ToList();
                }
                var completeTexts = curLog.Select(e => e.ToString()).ToList();
                try
                {
                    File.WriteAllLines(filePath, completeTexts);
                    MessageBox.Show("Logcat successfully saved to file!", "Success", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
                catch (Exception e)
                {
                    Logger.LogError("Can't save logcat to file, exception: " + e.Message);
                }
            });
        }

        #endregion

        private void Logcat_Changed()
        {
            // The event carries no data; handlers fetch LogcatText themselves.
            LogcatChanged?.Invoke();
        }

        /// <summary>
        /// Nothing is released here; the adb process is stopped only by StopListener.
        /// </summary>
        public override void DisposeObject()
        {
            //empty
        }
    }
}
