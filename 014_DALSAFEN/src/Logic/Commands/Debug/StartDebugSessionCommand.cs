/*
 * Offers one shared command that starts a debug session through the main view model's Debug
 * object. CanExecute always returns true, so the command is enabled in every state.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Debug 
{
    public class StartDebugSessionCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        public static ICommand Instance { get { return _Instance ?? (_Instance = new StartDebugSessionCommand()); } }

        private StartDebugSessionCommand() : base(true)
        {
        }

        #endregion

        #region Overrides of BaseCommand

        public override void Execute(object parameter)
        {
            LogUsage();
            MainViewModel.Debug.StartDebugSession();
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        #endregion
    }
}
