/*
 * Removes a task from TaskManager, asking the user first when the task is not finished. A
 * parameter that is not an AsyncTask is logged as a fatal error and ignored. Finished tasks are
 * dismissed without a prompt. For any other status the user must confirm, and answering No leaves
 * the task untouched. DismissAllTasksCommand calls this once per task, so the same rules apply
 * there.
 */
using System.Windows;
using System.Windows.Input;

using LogFramework;

using TaskFramework;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.Tasks
// ReSharper restore CheckNamespace
{

    /// <summary>
    /// RelayCommand to dismiss a task
    /// </summary>
    public class DismissTaskCommand : Misc.BaseCommand
    {

        #region Instance

        private static ICommand _Instance;

        // ReSharper disable once UnusedMember.Local
        private DismissTaskCommand() : base(false) { }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new DismissTaskCommand());
            }
        }

        #endregion

        #region Execute, CanExecute and/or EventHandlers

        public override void Execute(object parameter)
        {
            LogUsage();

            // DismissAllTasksCommand passes entries from TaskManager.Tasks directly, so this cast
            // succeeds for those calls.
            AsyncTask task = parameter as AsyncTask;
            if (task == null)
            {
                Logger.LogFatalError("Wrong parameter type!");
                return;
            }

            // Any status other than Finished counts as unfinished and triggers the confirmation.
            if (task.Status != TaskStatus.Finished)
            {
                // Confirm to dismiss a task that still has work to do...
                MessageBoxResult answer = MessageBox.Show
                                            (
                                                    "Do you really want to abort this task?\r\n" +
                                                    "Aborting task might lead to serious data loss or other problems.\r\n" +
                                                    "It's highly recommended to let the task finish its work.\r\n" +
                                                    "Some tasks might need up to ten minutes to complete.",
                                                    string.Format("Abort task: '{0}'?", task.Name),
                                                    MessageBoxButton.YesNo,
                                                    MessageBoxImage.Exclamation,
                                                    MessageBoxResult.No
                                            );

                // With only Yes and No buttons, every answer other than No goes on to dismiss; No
                // is also the default button.
                if (answer == MessageBoxResult.No)
                {
                    return;
                }
            }

            // Whether dismissing an unfinished task also stops its work is decided by
            // TaskManager.DismissTask.
            TaskManager.DismissTask(task);
        }

        #endregion

    }

}
