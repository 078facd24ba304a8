/*
 * Keeps aggregate figures about the tasks in TaskManager.Tasks for binding. UpdateProperties
 * recounts the tasks not yet Finished, derives whether any are running, then mirrors that onto a
 * Windows taskbar indicator. These values change only when UpdateProperties is called.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Shell;

namespace TaskFramework
{
    public class TaskManagerProperties : INotifyPropertyChanged
    {
        #region Public

        public TaskManagerProperties(TaskbarItemInfo info)
        {
            TaskbarItemInfo = info;
        }

        #region Properties

        public int RunningTasks {
            get { return _RunningTasks; }
            set {
                _RunningTasks = value;
                PropertyChange("RunningTasks");
            }
        }

        public bool HasRunningTasks {
            get { return _HasRunningTasks; }
            set {
                _HasRunningTasks = value;
                PropertyChange("HasRunningTasks");
            }
        }

        #endregion

        #region UpdateProperties

        public void UpdateProperties()
        {
            RunningTasks = TaskManager.Tasks.Count(t => t.Status != TaskStatus.Finished);
            // HasRunningTasks must be set before the taskbar update, which reads it.
            HasRunningTasks = RunningTasks > 0;

            UpdateTaskBarProgressbar();
        }

        #endregion

        #endregion

        #region NotificationProperties

        private int _RunningTasks;
        private bool _HasRunningTasks;

        #endregion
        #region ProgressBar

        private readonly TaskbarItemInfo TaskbarItemInfo;

        private void UpdateTaskBarProgressbar()
        {
            // A null TaskbarItemInfo, accepted by the constructor, turns the taskbar update off.
            if (TaskbarItemInfo == null) { return; }

            // Invoke runs synchronously on the dispatcher thread owning the TaskbarItemInfo, so
            // callers on other threads are marshalled; the bar shows only an indeterminate state
            // or none, never a fraction.
            TaskbarItemInfo.Dispatcher.Invoke(() => {
                TaskbarItemInfo.ProgressState = HasRunningTasks ? System.Windows.Shell.TaskbarItemProgressState.Indeterminate : System.Windows.Shell.TaskbarItemProgressState.None;

            });
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void PropertyChange(string name)
        {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
