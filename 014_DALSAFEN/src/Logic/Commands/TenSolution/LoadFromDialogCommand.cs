/*
 * Lets the user pick a .tensln solution file in an open-file dialog and loads it into the
 * workspace. The dialog starts in the recently used solutions folder. Cancelling it leaves both
 * the workspace and that folder unchanged.
 */
using System.Windows.Input;
using Utilities;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Logic.Commands.TenSolution
{
    public class LoadFromDialogCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private LoadFromDialogCommand() 
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new LoadFromDialogCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\LoadFromDialogCommand.cs");
            // Requesting source solution path
            string currentDir = MainViewModel.Paths.GetRecentlyUsedPath(RecentPaths.Solutions);
            ShowDialogResult result = FileSystem.ShowOpenFileDialog("*.tensln", "Ten solution files", "", currentDir, false);
            if (result.Result == false)
                return;

            // The path goes to LoadSolution straight from the dialog. No File.Exists check is made
            // here, unlike in the recent-file command.
            MainViewModel.Workspace.LoadSolution(result.Path);
            // Stores the folder, which the dialog takes as its start folder next time.
            MainViewModel.Paths.SetRecentlyUsedPath(RecentPaths.Solutions, System.IO.Path.GetDirectoryName(result.Path));
        }

        #endregion
    }
}
