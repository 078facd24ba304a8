/*
 * Deletes a project from the solution and from disk. After a Yes/No confirmation, it removes the
 * project view model from the workspace solution. It then deletes the whole directory holding the
 * project file inside a background task started through the task manager. A failure during
 * deletion is logged and the task is finished as failed, rather than thrown to the caller.
 */
#region USINGS

using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

using LogFramework;

using TaskFramework;

using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;


#endregion

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class DeleteProjectCommand : BaseCommand
    {
        #region SINGLETON

        private static ICommand _Instance;

        private DeleteProjectCommand()
            : base(false)
        {

        }

        public static ICommand Instance
        {
            get
            {
                // Created on first access and reused for every later call.
                return _Instance ?? (_Instance = new DeleteProjectCommand());
            }
        }

        #endregion

        #region OVERRIDES ICommand

        public override void Execute(object parameter)
        {
            LogUsage();

            var proj = parameter as TenProjectViewModel;

            if (proj == null)
            {
                Logger.LogFatalError("SelectedProject == NULL!!!");
                return;
            }

            // No is the default result, so only an explicit Yes goes on to remove and delete the
            // project.
            var dialogResult = MessageBox.Show("Do you really want to delete the project?", "Delete project?", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);

            if (dialogResult != MessageBoxResult.Yes)
            {
                return;
            }

            // The path is read first; the directory is derived from it only after the project has
            // left the solution.
            var projPath = proj.ProjectPath;
            MainViewModel.Workspace.Solution.RemoveProject(proj);

            // The folder that holds the project file is the target, e.g. a project file at
            // C:\Work\App\proj yields C:\Work\App.
            var projDir = Path.GetDirectoryName(projPath);

            TaskManager.StartTask("Deleting project", t =>
            {
                try
                {
                    t.Message = "Deleting: " + projDir;
                    // Recursive, so every file and subfolder under projDir is removed as well.
                    Directory.Delete(projDir, true);

                    t.FinishTask();
                }
                catch (Exception e)
                {
                    Logger.LogError("Can't delete project, exception: " + e.Message);

                    t.FinishTask("Deleting project failed!", TaskResult.Failed);
                }
            });
        }

        #endregion
    }
}
