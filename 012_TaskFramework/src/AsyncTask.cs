/*
 * Tracks one unit of background work for data binding, raising PropertyChanged whenever a property
 * is set. Start runs a Stopwatch, a 250 ms repeating timer that copies the stopwatch reading into
 * Elapsed, and the wrapped Task if SetTask supplied one beforehand. FinishTask, the closing call,
 * stops both clocks via FinalizeTask, marks the status Finished, then records the result, full
 * progress and a message.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Timers;

namespace TaskFramework
{
    public class AsyncTask : INotifyPropertyChanged
    {
        #region Public

        /// <summary>
        /// Starts with zero progress, an undefined result and an empty message; the timer is
        /// created stopped and only ticks once Start is called.
        /// </summary>
        public AsyncTask(string name, TaskStatus status = TaskStatus.RunningIndeterminate)
        {
            Name = name;
            Status = status;
            Progress = 0;
            Result = TaskResult.NotDefined;
            Message = "";

            Watch = new Stopwatch();
            Timer = new Timer {
                AutoReset = true,
                Interval = 250
            };

            Timer.Elapsed += Timer_Elapsed;
        }

        #region Properties

        public string Name {
            get { return _Name; }
            set {
                _Name = value;
                PropertyChange("Name");
            }
        }

        public TaskStatus Status {
            get { return _Status; }
            set {
                _Status = value;
                PropertyChange("Status");
                // IsIndeterminate is derived from Status and has no setter, so its change is
                // announced here.
                PropertyChange("IsIndeterminate");
            }
        }

        public bool IsIndeterminate { get { return Status == TaskStatus.RunningIndeterminate; } }

        public TaskResult Result {
            get { return _Result; }
            set {
                _Result = value;
                PropertyChange("Result");
            }
        }

        public string Message {
            get { return _Message; }
            set {
                _Message = value;
                PropertyChange("Message");
            }
        }

        public float Progress {
            get { return _Progress; }
            set {
                _Progress = value;
                PropertyChange("Progress");
            }
        }

        public TimeSpan Elapsed {
            get { return _Elapsed; }
            set {
                _Elapsed = value;
                PropertyChange("Elapsed");
            }
        }

        /// <summary>
        /// Stays null until SetTask receives a non-null task; Start then starts it, so SetTask has
        /// to come first.
        /// </summary>
        public Task Task { get; private set; }

        #endregion

        internal void SetTask(Task task)
        {
            // A null argument is ignored, keeping any earlier task.
            if (task != null) {
                Task = task;
            }
        }

        public void Start()
        {
            Watch.Start();
            Timer.Start();

            if (Task != null) { // if task is present, start it
                Task.Start();
            }
        }

        internal void FinalizeTask()
        {
            Watch.Stop();
            Timer.Stop();
            // Once the handler is removed the timer can no longer refresh Elapsed, so the final
            // value is read straight from the stopwatch; Status is set last so listeners see
            // Finished with Elapsed already final.
            Timer.Elapsed -= Timer_Elapsed;
            Elapsed = Watch.Elapsed;

            Status = TaskStatus.Finished;
        }

        /// <summary>
        /// final call from the task
        /// </summary>
        public void FinishTask(string message = "", TaskResult result = TaskResult.Success)
        {
            FinalizeTask();

            Result = result;
            Progress = 1;
            // Example: FinishTask() gives "Task is finished"; FinishTask("", any non-Success
            // result) gives "Task failed"; a non-empty message is kept as given.
            Message = string.IsNullOrEmpty(message) ? (result == TaskResult.Success ? "Task is finished" : "Task failed") : message;
        }

        #endregion

        #region NotificationProperties

        private string _Name;
        private TaskStatus _Status;
        private TaskResult _Result;
        private string _Message;
        private float _Progress;
        private TimeSpan _Elapsed;

        #endregion

        #region PropertyCallbacks

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so this notification
            // arrives off the thread that created the task.
            Elapsed = Watch.Elapsed;
        }

        #endregion

        #region Private

        private readonly Timer Timer;
        private readonly Stopwatch Watch;

        private void PropertyChange(string name)
        {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
