/*
 * Reloads one project, passed as the command parameter, by calling its ReloadProject. Anything
 * other than a TenProjectViewModel is ignored.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class ReloadProjectCommand : BaseCommand
    {
        private static ICommand _Instance;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new ReloadProjectCommand()); }
        }

        private ReloadProjectCommand()
            : base(false)
        {
        }

        public override void Execute(object parameter)
        {
            LogUsage();
            var project = parameter as TenProjectViewModel;
            if (project == null)
                return;

            // Unlike ReloadSolutionCommand, this reloads only the given project and leaves the
            // workspace's other projects untouched.
            project.ReloadProject();
        }
    }
}
