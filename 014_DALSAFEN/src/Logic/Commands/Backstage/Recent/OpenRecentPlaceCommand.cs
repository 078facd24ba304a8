/*
 * Opens the folder of a recent-place entry through the Windows shell. Only a RecentPlaceViewModel
 * whose CompletePath names an existing directory is acted on, and anything else returns without
 * feedback.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Logic.Commands.Backstage.Recent
{
    public class OpenRecentPlaceCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private OpenRecentPlaceCommand() 
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new OpenRecentPlaceCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\Backstage\\Recent\\OpenRecentPlaceCommand.cs");
            if (!(parameter is RecentPlaceViewModel))
                return;

            RecentPlaceViewModel place = parameter as RecentPlaceViewModel;
            if (!Directory.Exists(place.CompletePath))
                return;
            // Process.Start with a directory path hands it to the shell, which opens it with the
            // default handler for folders.
            Process.Start(place.CompletePath);
        }
        #endregion
    }
}
