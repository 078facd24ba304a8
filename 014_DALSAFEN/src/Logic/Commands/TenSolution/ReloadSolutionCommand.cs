/*
 * Reloads every project of the loaded solution in turn by calling ReloadProject on each.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution;

namespace DALSAFEN.Logic.Commands.TenSolution
{
    public class ReloadSolutionCommand : BaseCommand
    {
        private static ICommand _Instance;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new ReloadSolutionCommand()); }
        }

        private ReloadSolutionCommand()
            : base(false)
        { }

        public override void Execute(object parameter)
        {
            LogUsage();
            // Assumes a solution is loaded, because Solution is used here without a null check.
            foreach (var project in MainViewModel.Workspace.Solution.SolutionProjects)
            {
                project.ReloadProject();
            }
        }
    }
}
