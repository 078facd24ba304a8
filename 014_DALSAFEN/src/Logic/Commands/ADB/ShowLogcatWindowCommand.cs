/*
 * Opens a new, non-modal logcat window each time it runs, and brings the main window back to the
 * front when that window closes.
 */
using System.Windows.Input;
using LogFramework;
using SharedElements.LogcatViewer;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.ADB 
{
    public class ShowLogcatWindowCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        private ShowLogcatWindowCommand() : base(false)
        {
        }

        public static ICommand Instance { get { return _Instance ?? (_Instance = new ShowLogcatWindowCommand()); } }

        #endregion

        #region Overrides of BaseCommand

        public override void Execute(object parameter)
        {
            LogUsage();
            var logcatWindow = new LogcatWindow();
            // Subscribed before Show so the handler is in place for the whole life of the window.
            logcatWindow.Closed += (s, e) => { MainViewModel.Parent.BringMainWindowToFront(); };
            logcatWindow.Show();
        }

        #endregion
    }
}
