/*
 * Makes the ApkProjectViewModel passed as the command parameter the workspace's debug target
 * project. Other parameter types are ignored.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject;

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class SetDebugTargetProjectCommand : BaseCommand
    {
        private static ICommand _Instance;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new SetDebugTargetProjectCommand()); }
        }

        private SetDebugTargetProjectCommand()
            : base(false)
        {
        }

        public override void Execute(object parameter)
        {
            LogUsage();
            ApkProjectViewModel apkproj = parameter as ApkProjectViewModel;
            if (apkproj == null)
                return;

            // The workspace receives the project; this command keeps no state of its own apart
            // from its shared instance.
            MainViewModel.Workspace.SetDebugTargetProject(apkproj);
        }
    }
}
