/*
 * Removes a project from the current solution once the user confirms with Yes. It only calls the
 * solution's RemoveProject and deletes no folder itself.
 */
#region USINGS

using System.Windows;
using System.Windows.Input;
using LogFramework;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;

#endregion

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class RemoveProjectCommand : BaseCommand
    {
        #region SINGLETON

        private static ICommand _Instance;

        private RemoveProjectCommand()
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new RemoveProjectCommand());
            }
        }

        #endregion

        #region OVERRIDES ICommand

        public override void Execute(object parameter)
        {
            LogUsage();

            // Parameters that are not projects become null and are logged as fatal.
            var proj = parameter as TenProjectViewModel;

            if (proj == null)
            {
                Logger.LogFatalError("SelectedProject == NULL!!!");
                return;
            }

            // No is the default result, so only an explicit Yes removes the project.
            var dialogResult = MessageBox.Show("Do you really want to remove the project?", "Remove project?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            if (dialogResult == MessageBoxResult.Yes)
            {
                MainViewModel.Workspace.Solution.RemoveProject(proj);
            }
        }

        #endregion
    }
}
