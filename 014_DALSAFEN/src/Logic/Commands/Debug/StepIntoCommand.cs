/*
 * Offers one shared command that asks the main view model's Debug object for a single step with
 * depth Into. CanExecute always returns true, so the command is enabled in every debug state.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Debug 
{
    public class StepIntoCommand : BaseCommand
     {
        #region Singleton

        private static ICommand _Instance;

        public static ICommand Instance 
        { 
            get { return _Instance ?? (_Instance = new StepIntoCommand()); } 
        }

        private StepIntoCommand() : base(true)
        {
        }

        #endregion

        #region Overrides of BaseCommand

        public override void Execute(object parameter)
        {
            LogUsage();
            MainViewModel.Debug.RequestStep(SmaliDebugBridge.Constants.StepDepth.Into);
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        #endregion
    }
}
