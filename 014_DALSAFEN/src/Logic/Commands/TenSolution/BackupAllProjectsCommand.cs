/*
 * Asks for a backup name and then backs up every project of the solution in a background task
 * started through TaskManager. For each project a backup is created under that same name, the
 * project's backup list is reloaded, and the task's progress moves forward. The task finishes as a
 * success after the loop. CanExecute requires a solution with at least one project.
 */
using System.Windows.Input;
using System.Windows;
using DALSAFEN.Logic.Commands.Misc;
using TaskFramework;
using LogFramework;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Windows.Backup;
using DALSAFEN.Windows.Misc;

namespace DALSAFEN.Logic.Commands.TenSolution
{
    public class BackupAllProjectsCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private BackupAllProjectsCommand() 
            : base(true)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new BackupAllProjectsCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\BackupAllProjectsCommand.cs");
            string backupName = InputBoxWindow.RequestInput("Please enter a name for the backups", "manual backup");
            // An empty or null name from the input box ends the command before any task is
            // started.
            if (string.IsNullOrEmpty(backupName))
                return;

            TaskManager.StartTask("Backup all projects", t =>
            {
                t.Status = TaskStatus.RunningProgress;
                float current = 0;
                int max = MainViewModel.Workspace.Solution.SolutionProjects.Count;
                foreach (TenProjectViewModel project in MainViewModel.Workspace.Solution.SolutionProjects)
                {
                    t.Message = "Backing up: " + project.ProjectName;
                    BackupManager.CreateNewBackup(project, backupName);
                    // Reloading right after each backup keeps the project's backup list in step
                    // with the backup just made.
                    project.LoadBackups();
                    current++;
                    // current is a float, so this is not integer division. With 4 projects the
                    // progress goes 0.25, 0.5, 0.75, 1.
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
