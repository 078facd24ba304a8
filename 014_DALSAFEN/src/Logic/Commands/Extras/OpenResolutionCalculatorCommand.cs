/*
 * Opens a SenseHelperWindow owned by the main window without blocking, and brings the main window
 * back to the front once that helper closes.
 */
using System.Windows;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.Tools;

namespace DALSAFEN.Logic.Commands.Extras
{
    public class OpenResolutionCalculatorCommand : BaseCommand
    {
        private static ICommand _Instance;
        private OpenResolutionCalculatorCommand() : base(false)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new OpenResolutionCalculatorCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            SenseHelperWindow sh = new SenseHelperWindow { Owner = MainViewModel.Parent };
            // Subscribed before Show, so the main window returns to the front however the helper
            // is closed.
            sh.Closed += (s, e) => { MainViewModel.Parent.BringMainWindowToFront(); };
            sh.Show();
        }
    }
}
