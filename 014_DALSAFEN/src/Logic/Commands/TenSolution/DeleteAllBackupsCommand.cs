/*
 * Deletes every backup of every project in the loaded solution after a Yes/No confirmation. The
 * deletion runs in a TaskManager task that calls DeleteAllBackups on each project and reports
 * progress as a fraction of the project count. CanExecute requires a solution with at least one
 * project.
 */
using System.Windows;
using System.Windows.Input;
using LogFramework;
using TaskFramework;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.TenSolution
{
    public class DeleteAllBackupsCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new DeleteAllBackupsCommand()); }
        }

        #endregion

        #region Constructor and Factory

        private DeleteAllBackupsCommand() 
            : base(true)
        {
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\DeleteAllBackupsCommand.cs");
            // Any answer other than Yes ends the command. No is passed as the default result, so
            // pressing Enter straight away declines.
            if (MessageBox.Show("CAUTION: You are about to delete ALL backups of ALL projects!\r\nDo you really want to continue?",
                "Are you sure?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            // The log entry is written on the calling thread before the task is started.
            Logger.Log("Deleting all backups of all projects", LogFramework.LogState.Normal, "", "d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\DeleteAllBackupsCommand.cs", "Execute");

            TaskManager.StartTask("Delete all backups", t =>
            {
                t.Status = TaskStatus.RunningProgress;
                float current = 0;
                // The solution is read inside the task body when the task runs, and max is taken
                // once. With 3 projects the progress goes 1/3, 2/3, 1.
                int max = MainViewModel.Workspace.Solution.SolutionProjects.Count;
                foreach (var project in MainViewModel.Workspace.Solution.SolutionProjects)
                {
                    t.Message = "Deleting backups of: " + project.ProjectName;
                    project.DeleteAllBackups();
                    current++;
                    t.Progress = current / max;
                }
                t.FinishTask("", TaskResult.Success);
            });
        }

        public override bool CanExecute(object parameter)
        {
            return MainViewModel.Workspace.Solution != null && MainViewModel.Workspace.Solution.SolutionProjects.Count > 0;
        }

        #endregion
    }
}
