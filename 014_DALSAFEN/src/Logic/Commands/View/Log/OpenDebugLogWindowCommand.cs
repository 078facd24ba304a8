/*
 * Opens a new, non-modal debug log window bound to the main view model and owned by the main
 * window; each execution creates a separate window.
 */
using System.Windows;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.LogViewer;

namespace DALSAFEN.Logic.Commands.View.Log
{
    public class OpenDebugLogWindowCommand : BaseCommand
    {
        private static ICommand _Instance;
        private OpenDebugLogWindowCommand() : base(false)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new OpenDebugLogWindowCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            DebugLogWindow debugLog = new DebugLogWindow(MainViewModel) {Owner = MainViewModel.Parent};
            // Initialize runs before Show, so the window is set up before it is displayed.
            debugLog.Initialize();
            debugLog.Show();
        }
    }
}
