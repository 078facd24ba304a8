/*
 * Flips the pinned state of a recent-file entry. The entry's current IsFixed value picks which of
 * the recent-files list's two methods is called, so each run moves the entry to the opposite
 * state; other parameter types are ignored.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Logic.Commands.Backstage.Recent
{
    public class ToggleRecentFileFixCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private ToggleRecentFileFixCommand() 
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new ToggleRecentFileFixCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\Backstage\\Recent\\ToggleRecentFileFixCommand.cs");
            if (!(parameter is RecentFileViewModel))
                return;

            RecentFileViewModel recent = (RecentFileViewModel)parameter;
            
            // IsFixed is only read here; changing it is left to UnfixRecentFile or FixRecentFile.
            if (recent.IsFixed)
            {
                MainViewModel.RecentFiles.UnfixRecentFile(recent);
            }
            else
            {
                MainViewModel.RecentFiles.FixRecentFile(recent);
            }
        }
        #endregion
    }
}
