/*
 * Opens a new non-modal settings window each time it runs, passing the main view model's Parent to
 * its constructor. Nothing checks for a window that is already open, so several can be open at
 * once.
 */
using System.Windows.Input;
using AppSettings;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.GlobalSettings;

namespace DALSAFEN.Logic.Commands.Backstage 
{
    public class OpenSettingsCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        private OpenSettingsCommand() : base(false)
        {
        }

        public static ICommand Instance { get { return _Instance ?? (_Instance = new OpenSettingsCommand()); } }

        #endregion

        #region Overrides of BaseCommand

        public override void Execute(object parameter)
        {
            LogUsage();
            var sw = new SettingsWindow(MainViewModel.Parent);
            sw.Show();
        }

        #endregion
    }
}
