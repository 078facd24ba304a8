/*
 * Starts a fresh solution by unloading any loaded one and then running the new-project command
 * with a null parameter. With no solution loaded, that command also asks for solution data and
 * creates the solution before the project.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.TenSolution
{
    public class CreateNewSolutionCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private CreateNewSolutionCommand() 
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new CreateNewSolutionCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\CreateNewSolutionCommand.cs");
            // Unloading first makes CreateNewProjectCommand see a null solution, so it asks for a
            // solution name and folder.
            if (MainViewModel.Workspace.Solution != null)
                MainViewModel.Workspace.UnloadSolution();
            CreateNewProjectCommand.Instance.Execute(null);
        }

        #endregion
    }
}
