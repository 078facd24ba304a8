/*
 * Opens the solution file behind a recent-file entry and then closes the backstage view. The
 * parameter must be a RecentFileViewModel; its FilePath is checked on disk before it goes to the
 * workspace's LoadSolution.
 */
using System.Windows.Input;
using System.IO;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Logic.Commands.Backstage.Recent
{
    public class OpenRecentFileCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private OpenRecentFileCommand() 
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new OpenRecentFileCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\Backstage\\Recent\\OpenRecentFileCommand.cs");
            // Null or any other parameter type ends the command silently, and the backstage stays
            // open.
            if (!(parameter is RecentFileViewModel))
                return;
            
            RecentFileViewModel recentFile = (RecentFileViewModel)parameter;

            // A missing file is logged as an error and the backstage is still closed, so the user
            // gets back to the main view either way without a load attempt.
            if (!File.Exists(recentFile.FilePath))
            {
                LogFramework.Logger.LogError("Can't open solution. File does not exist! Path: " + recentFile.FilePath, "", "d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\Backstage\\Recent\\OpenRecentFileCommand.cs", "Execute");
                MainViewModel.Parent.CloseBackstage();
                return;
            }

            MainViewModel.Workspace.LoadSolution(recentFile.FilePath);
            MainViewModel.Parent.CloseBackstage();
        }
        #endregion
    }
}
