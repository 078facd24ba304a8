/*
 * Opens the folder that contains a project's file in the system shell. It first checks that the
 * folder can be derived from the project path and exists.
 */
#region USINGS

using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using LogFramework;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;

#endregion

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class OpenProjectFolderCommand : BaseCommand
    {
        #region SINGLETON

        private static ICommand _Instance;

        private OpenProjectFolderCommand()
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new OpenProjectFolderCommand());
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

            // GetDirectoryName returns null for a root or null path, e.g. C:\ yields null, and the
            // next check catches that.
            var folderPath = Path.GetDirectoryName(proj.ProjectPath);

            if (folderPath == null || !Directory.Exists(folderPath))
            {
                Logger.LogFatalError("ProjectPath not existing!!!Path: " + folderPath);
                return;
            }

            // Starting a directory path makes the shell open it in its default folder browser.
            Process.Start(folderPath);
        }

        #endregion
    }
}
