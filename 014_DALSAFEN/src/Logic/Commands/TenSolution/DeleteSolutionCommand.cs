/*
 * Deletes the whole folder of the loaded solution, with all its projects, after a Yes/No
 * confirmation. The solution path and folder are captured first. Then the solution is unloaded,
 * and its entries are removed from the recent files and recent places lists. Only after that does
 * a TaskManager task delete the folder recursively; a failure is logged and ends the task as
 * failed.
 */
using System.Windows.Input;
using System.IO;
using System.Windows;
using System.Linq;
using DALSAFEN.Logic.Commands.Misc;
using LogFramework;
using TaskFramework;

namespace DALSAFEN.Logic.Commands.TenSolution
{
    public class DeleteSolutionCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private DeleteSolutionCommand() 
            : base(true)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new DeleteSolutionCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\DeleteSolutionCommand.cs");
            if (MainViewModel.Workspace.Solution == null)
                return;

            MessageBoxResult result = MessageBox.Show("Do you want to delete the current solution?\r\nThis will delete all projects and their data too!",
                "Delete solution?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);
            if (result != MessageBoxResult.Yes)
                return;

            // Path and folder are copied into locals before UnloadSolution, so the rest of the
            // command no longer reads Workspace.Solution.
            string slnPath = MainViewModel.Workspace.Solution.SolutionPath;
            string slnDir = Path.GetDirectoryName(slnPath);
            // Unloading before the delete task starts means the workspace no longer holds the
            // solution that is about to be removed from disk.
            MainViewModel.Workspace.UnloadSolution();

            // Entries missing from the recent lists are skipped. Both lists are updated before the
            // delete task starts.
            MainViewModel.RecentFiles.RemoveRecentFile(MainViewModel.RecentFiles.RecentFiles.FirstOrDefault(r => r.FilePath == slnPath));
            // The recent place removed is the one whose CompletePath equals the solution file's
            // folder. For example, C:\Work\MySln matches for C:\Work\MySln\MySln.tensln.
            MainViewModel.RecentFiles.RemoveRecentPlace(MainViewModel.RecentFiles.RecentPlaces.FirstOrDefault(p => p.CompletePath == slnDir));
            
            TaskManager.StartTask("Deleting solution", t =>
            {
                try
                {
                    t.Message = "Deleting: " + slnDir;
                    // The recursive delete removes the solution file's folder with everything
                    // inside it, including any project folders placed there.
                    Directory.Delete(slnDir, true);
                    t.FinishTask("", TaskResult.Success);
                }
                catch (System.Exception ex)
                {
                    // Any exception from the delete is caught, logged with its message, and ends
                    // the task with TaskResult.Failed instead of leaving the lambda.
                    Logger.LogError("Can't delete solution, exception: " + ex.Message, "", "d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\DeleteSolutionCommand.cs", "Execute");
                    t.FinishTask("Deleting solution failed!", TaskResult.Failed);
                }
            });
        }

        public override bool CanExecute(object parameter)
        {
            return MainViewModel.Workspace.Solution != null;
        }
        #endregion
    }
}
