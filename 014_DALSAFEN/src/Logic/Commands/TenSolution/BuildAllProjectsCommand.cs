/*
 * Cleans up and builds every project of the loaded solution, one after another in list order.
 * Before the loop, the log is cleared when the ClearLogsUponBuild setting is on. The workspace's
 * build errors are always cleared, so errors from an earlier build do not mix with new ones. A
 * null solution is logged as a fatal error and ends the command.
 */
using System.Windows.Input;
using TaskFramework;
using LogFramework;
using DALSAFEN.Logic.TenSolution;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.MainWindow.ViewModel;
using DALSAFEN.Logic.TenSolution.TenProject;

namespace DALSAFEN.Logic.Commands.TenSolution
{
    public class BuildAllProjectsCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private BuildAllProjectsCommand() 
            : base(true)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new BuildAllProjectsCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\BuildAllProjectsCommand.cs");
            TenSolutionViewModel sln = MainViewModel.Workspace.Solution;
            if (sln == null)
            {
                LogFramework.Logger.LogFatalError("Solution == NULL!!!", "d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\BuildAllProjectsCommand.cs", "Execute");
                return;
            }

            if (AppSettings.DALSAFENSettings.Instance.ClearLogsUponBuild)
                MainViewModel.Logs.ClearLog();

            MainViewModel.Workspace.ClearBuildErrors();

            foreach (TenProjectViewModel project in sln.SolutionProjects)
            {
                // CleanUp is called right before BuildProject for the same project, so each build
                // starts from a cleaned project.
                project.CleanUp();
                project.BuildProject();
            }
        }

        public override bool CanExecute(object parameter)
        {
            // A solution with no projects disables the command, since the loop would have nothing
            // to build.
            return MainViewModel.Workspace.Solution != null && MainViewModel.Workspace.Solution.SolutionProjects.Count > 0;
        }

        #endregion
    }
}
