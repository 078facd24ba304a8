/*
 * Builds the project passed as the parameter, first clearing the log window when the setting asks
 * for it, then clearing the workspace's build errors and cleaning the project up.
 */
using System.Windows.Input;
using AppSettings;
using LogFramework;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class BuildProjectCommand : BaseCommand
    {
        private static ICommand _Instance;
        private BuildProjectCommand() : base(false)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new BuildProjectCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            TenProjectViewModel focusedProject = parameter as TenProjectViewModel;
            // A missing or non-project parameter is logged as fatal, and nothing else happens.
            if (focusedProject == null)
            {
                Logger.LogFatalError("parameter == NULL!!!");
                return;
            }
            if (DALSAFENSettings.Instance.ClearLogsUponBuild)
            {
                MainViewModel.Logs.ClearLog();
            }
            // Old errors are cleared before the build, so the error list holds only this build's
            // results.
            MainViewModel.Workspace.ClearBuildErrors();
            focusedProject.CleanUp();
            focusedProject.BuildProject();
        }
    }
}
