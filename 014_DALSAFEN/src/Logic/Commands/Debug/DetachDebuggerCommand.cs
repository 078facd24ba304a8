/*
 * Offers one shared command that detaches the debugger through the main view model's Debug object.
 * CanExecute always returns true, so the command stays enabled in every debug session state.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Debug
{
    public class DetachDebuggerCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        public static ICommand Instance 
        {
            get { return _Instance ?? (_Instance = new DetachDebuggerCommand()); } 
        }

        private DetachDebuggerCommand() : base(true)
        {
        }

        #endregion

        #region Overrides of BaseCommand

        public override void Execute(object parameter)
        {
            LogUsage();
            MainViewModel.Debug.DetachDebugger();
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        #endregion
    }
}
