/*
 * Cleans up the project passed as the parameter, logging a fatal error and returning when the
 * parameter is null or not a TenProjectViewModel.
 */
using System.Windows.Input;
using LogFramework;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class CleanUpProjectCommand : BaseCommand
    {
        private static ICommand _Instance;
        private CleanUpProjectCommand() : base(false)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new CleanUpProjectCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            // The as cast yields null for any other type, so both cases share the single check
            // below.
            TenProjectViewModel focusedProject = parameter as TenProjectViewModel;
            if (focusedProject == null)
            {
                Logger.LogFatalError("SelectedProject == NULL!!!");
                return;
            }
            focusedProject.CleanUp();
        }
    }
}
