/*
 * Dismisses every task in TaskManager by running DismissTaskCommand on each one. Unfinished tasks
 * therefore still ask for confirmation one at a time, and any the user keeps stay in the list.
 */
using System.Windows.Input;

using LogFramework;

using TaskFramework;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.Tasks
// ReSharper restore CheckNamespace
{

    /// <summary>
    /// RelayCommand to dismiss all tasks
    /// </summary>
    public class DismissAllTasksCommand : Misc.BaseCommand
    {

        #region Instance

        private static ICommand _Instance;

        // ReSharper disable once UnusedMember.Local
        private DismissAllTasksCommand() : base(false) { }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new DismissAllTasksCommand());
            }
        }

        #endregion

        #region Execute, CanExecute and/or EventHandlers

        public override void Execute(object parameter)
        {
            LogUsage();

            // Runs from the last index down because each dismissal may remove an entry. Going
            // backwards keeps the remaining indices valid: with three tasks it visits 2, 1, then
            // 0.
            for (int i = TaskManager.Tasks.Count - 1 ; i >= 0 ; i--) {
                DismissTaskCommand.Instance.Execute(TaskManager.Tasks[i]);
            }
        }

        #endregion

    }

}
