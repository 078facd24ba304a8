/*
 * Lets the user pick an existing project file and adds it to the loaded solution. The dialog
 * starts in the recently used projects folder. TenProjectFactory turns the chosen file into a
 * project view model, which is initialized, checked and added to the workspace. Its folder is then
 * stored as the new recently used path. Without a loaded solution nothing happens: CanExecute
 * reports false, and Execute logs a fatal error and returns.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.IO;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution;
using Utilities;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.TenSolution
{
    public class AddExistingProjectCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private AddExistingProjectCommand() 
            : base(true)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new AddExistingProjectCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\AddExistingProjectCommand.cs");
            if (MainViewModel.Workspace.Solution == null)
            {
                LogFramework.Logger.LogFatalError("Solution == NULL!!!", "d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\AddExistingProjectCommand.cs", "Execute");
                return;
            }

            string currentDir = MainViewModel.Paths.GetRecentlyUsedPath(Windows.MainWindow.ViewModel.RecentPaths.Projects);
            // The two lists are parallel, so each extension pattern pairs with the description at
            // the same index. The last pattern joins all four project kinds with semicolons and
            // matches the "All projects" entry.
            List<string> extensions = new List<string>() { "*.apkproject", "*.frwproject", "*.m10project", "*.bootproject", "*.apkproject;*.frwproject;*.m10project;*.bootproject" };
            List<string> descriptions = new List<string>() { "Apk project", "Framework project", "M10 project", "Boot project", "All projects" };
            ShowDialogResult result = FileSystem.ShowOpenFileDialog(extensions, descriptions, "", currentDir, extensions.Count, false);
            // A false result ends the command before any project is created or any path is stored.
            if (result.Result == false)
                return;

            // A null result means the factory could not build a project from the chosen file. This
            // is logged as an error, and nothing is added.
            TenProjectViewModel project = TenProjectFactory.CreateProjectViewModel(result.Path);
            if (project == null)
            {
                LogFramework.Logger.LogError("Can't add project!", "", "d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\AddExistingProjectCommand.cs", "Execute");
                return;
            }

            // Initialize and CheckProjectSettings run before AddProject, so the workspace only
            // receives a project that has been set up.
            project.Initialize();
            project.CheckProjectSettings();

            MainViewModel.Workspace.AddProject(project);

            // The recently used path is updated only after a successful add. A cancelled dialog or
            // a failed factory call leaves it unchanged.
            MainViewModel.Paths.SetRecentlyUsedPath(Windows.MainWindow.ViewModel.RecentPaths.Projects, Path.GetDirectoryName(result.Path));
        }

        public override bool  CanExecute(object parameter)
        {
 	        return MainViewModel.Workspace.Solution != null;
        }

        #endregion
    }
}
