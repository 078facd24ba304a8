/*
 * Offers one shared command that reloads the default-folder part of the recent files list held by
 * the main view model. It ignores its parameter and does nothing else after LogUsage.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Backstage.Recent 
{
    public class RefreshDefaultFolderFilesCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        public static ICommand Instance { get { return _Instance ?? (_Instance = new RefreshDefaultFolderFilesCommand()); } }
        private RefreshDefaultFolderFilesCommand() : base(false) { }

        #endregion

        #region Overrides of BaseCommand

        public override void Execute(object parameter)
        {
            LogUsage();
            MainViewModel.RecentFiles.ReloadDefaultFiles();
        }

        #endregion
    }
}
