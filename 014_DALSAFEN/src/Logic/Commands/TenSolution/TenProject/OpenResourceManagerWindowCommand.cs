/*
 * Opens a resource manager window for the ApkProjectViewModel passed as the parameter, and ignores
 * any other parameter type. When the project has no ResourceManager, the command does not open the
 * window. Instead it logs an error and shows a message box asking the user to enable resource
 * decoding and import again.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Windows.ResourceManagement;
using System.Windows;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject;

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class OpenResourceManagerWindowCommand : BaseCommand
    {
        private static ICommand _Instance;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new OpenResourceManagerWindowCommand()); }
        }

        private OpenResourceManagerWindowCommand()
            : base(false)
        {
        }

        public override void Execute(object parameter)
        {
            LogUsage();
            ApkProjectViewModel project = parameter as ApkProjectViewModel;
            if (project == null)
                return;

            if (project.ResourceManager == null)
            {
                LogFramework.Logger.LogError("Can't open resource manager, project doesn't have analysed resources!", "", "OpenResourceManagerWindowCommand.cs", "Execute");
                MessageBox.Show("Can't open Resource Manager, please enable decoding resources and import the apk again.", "No analysed resources", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // A new window is built on each call and shown modelessly, so several windows can be
            // open at once for the same project.
            ResourceManagerWindow rmwin = new ResourceManagerWindow(project.ResourceManager);
            rmwin.Show();
        }
    }
}
