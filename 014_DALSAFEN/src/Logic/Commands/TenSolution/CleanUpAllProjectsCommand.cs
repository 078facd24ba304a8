/*
 * Calls CleanUp on each project of the loaded solution, in list order. The solution is read once
 * into a local. A null solution is logged as a fatal error and ends the command, and CanExecute
 * reports false unless a solution with at least one project is loaded.
 */
using System.Windows.Input;
using LogFramework;
using DALSAFEN.Logic.TenSolution;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;

namespace DALSAFEN.Logic.Commands.TenSolution
{
    public class CleanUpAllProjectsCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private CleanUpAllProjectsCommand() 
            : base(true)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new CleanUpAllProjectsCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\CleanUpAllProjectsCommand.cs");
            TenSolutionViewModel sln = MainViewModel.Workspace.Solution;
            if (sln == null)
            {
                LogFramework.Logger.LogFatalError("Solution == NULL!!!", "d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\CleanUpAllProjectsCommand.cs", "Execute");
                return;
            }

            // Only the per-project CleanUp runs here; logs and workspace build errors are left as
            // they are.
            foreach (TenProjectViewModel project in sln.SolutionProjects)
            {
                project.CleanUp();
            }
        }

        public override bool CanExecute(object parameter)
        {
            return MainViewModel.Workspace.Solution != null && MainViewModel.Workspace.Solution.SolutionProjects.Count > 0;
        }

        #endregion
    }
}
