/*
 * Opens the debug device manager window modally. A new window is created on every run, and
 * ShowDialog blocks Execute until that window is closed.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Debug 
{
    public class OpenDeviceManagerWindowCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        public static ICommand Instance { get { return _Instance ?? (_Instance = new OpenDeviceManagerWindowCommand()); } }
        private OpenDeviceManagerWindowCommand() : base(false) { }

        #endregion

        #region Overrides of BaseCommand

        public override void Execute(object parameter)
        {
            LogUsage();
            var ddmm = new DALSAFEN.Windows.Debugger.DebugDeviceManagerWindow();
            ddmm.ShowDialog();
        }

        #endregion
    }
}
