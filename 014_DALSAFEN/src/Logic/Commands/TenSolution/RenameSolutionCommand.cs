/*
 * Asks the user for a new name, renames the loaded solution and reloads it from its new path.
 * Changed documents are saved first. The old path is then removed from the recent-files list, and
 * the workspace unloads the solution and loads it again.
 */
using System.Linq;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution;
using DALSAFEN.Windows.Misc;

namespace DALSAFEN.Logic.Commands.TenSolution
{
    public class RenameSolutionCommand : BaseCommand
    {
        private static ICommand _Instance;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new RenameSolutionCommand()); }
        }

        private RenameSolutionCommand()
            : base(false)
        {
        }

        public override void Execute(object parameter)
        {
            LogUsage();
            TenSolutionViewModel sln = MainViewModel.Workspace.Solution;
            if (sln == null)
                return;

            // The current name is offered as the default. A cancelled or blank answer ends the
            // command before anything is saved.
            string newname = InputBoxWindow.RequestInput("Please enter the new solution name.", sln.SolutionName);
            if (string.IsNullOrEmpty(newname))
                return;

            // Only changed documents are saved, synchronously as RenameProjectCommand does, so the
            // files are on disk before their folder is renamed.
            foreach (var d in MainViewModel.Workspace.OpenDocuments.Where(d => d.IsChanged).ToList())
            {
                d.SaveDocument();
            }

            // The path is read before RenameSolution so that the recent-files lookup below matches
            // the entry stored under the old path.
            string oldSlnPath = sln.SolutionPath;
            string newpath = sln.RenameSolution(newname);
            // An empty result from RenameSolution ends the command without touching the recent
            // files or reloading the workspace.
            if (string.IsNullOrEmpty(newpath))
                return;

            MainViewModel.RecentFiles.RemoveRecentFile(MainViewModel.RecentFiles.RecentFiles.FirstOrDefault(f => f.FilePath == oldSlnPath));
            MainViewModel.Workspace.UnloadSolution();
            MainViewModel.Workspace.LoadSolution(newpath);
        }
    }
}
