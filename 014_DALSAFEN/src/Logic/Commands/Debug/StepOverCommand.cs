/*
 * Offers one shared command that asks the main view model's Debug object for a single step with
 * depth Over. CanExecute always returns true, so the command is enabled in every debug state.
 */
using System.Windows.Input;
using SmaliDebugBridge.Constants;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Debug
{
    public class StepOverCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        public static ICommand Instance 
        { 
            get { return _Instance ?? (_Instance = new StepOverCommand()); }
        }

        private StepOverCommand() : base(true)
        {
        }

        #endregion

        #region Overrides of BaseCommand

        public override void Execute(object parameter)
        {
            LogUsage();
            MainViewModel.Debug.RequestStep(StepDepth.Over);
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        #endregion
    }
}
