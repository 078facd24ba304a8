/*
 * Offers one shared command that resumes the suspended VM through the main view model's Debug
 * object. CanExecute always returns true, so the command stays enabled in every debug session
 * state.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Debug
{
    public class ResumeSuspendedVMCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        public static ICommand Instance 
        {
            get { return _Instance ?? (_Instance = new ResumeSuspendedVMCommand()); } 
        }

        private ResumeSuspendedVMCommand() : base(true)
        {
        }

        #endregion

        #region Overrides of BaseCommand

        public override void Execute(object parameter)
        {
            LogUsage();
            MainViewModel.Debug.ResumeVMFromBreakpoint();
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        #endregion
    }
}
