/*
 * Imports an external binary into a project. The project type chooses which kind of file the
 * import dialog asks for and any restriction on it, and the dialog is also given the shared list
 * of recent import paths. If the user confirms, every open document whose parent is this project
 * is closed before the project imports the chosen file.
 */
#region USINGS

using System;
using System.Windows.Input;
using LogFramework;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;

using DALSAFEN.Windows.ImportBinaryFile;

#endregion

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class ImportFileCommand : BaseCommand
    {
        #region SINGLETON

        private static ICommand _Instance;

        private ImportFileCommand()
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new ImportFileCommand());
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
                Logger.LogFatalError("No project to to import file to!!!");
                return;
            }

            ImportFileType fileType;
            ImportFileRestrictions fileRestriction;

            // Apk and M10 share the APK import without restriction; Framework expects a jar
            // limited by OnlyFramework; Boot uses the boot type without restriction.
            switch (proj.ProjectType)
            {
                case TenProjectType.Apk:
                case TenProjectType.M10:
                    {
                        fileType = ImportFileType.Apk;
                        fileRestriction = ImportFileRestrictions.None;
                        break;
                    }
                case TenProjectType.Framework:
                    {
                        fileType = ImportFileType.Jar;
                        fileRestriction = ImportFileRestrictions.OnlyFramework;
                        break;
                    }
                case TenProjectType.Boot:
                    {
                        fileType = ImportFileType.Boot;
                        fileRestriction = ImportFileRestrictions.None;
                        break;
                    }
                // Any other project type throws before the dialog opens, so nothing is closed or
                // imported.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The out path is used only when the dialog returns true.
            var dialogResult = ImportFileDialog.ImportFile(fileType, fileRestriction, Windows.MainWindow.ViewModel.RecentPaths.Imports, out string fileToImportPath);

            if (!dialogResult)
            {
                // user canceled dialog
                return;
            }

            // workspace need the src files, so close all documents which parent is this project
            MainViewModel.Workspace.CloseAllDocumentsWithSpecificParent(proj);

            // Called with the path the dialog returned; a cancelled dialog never reaches this
            // line.
            proj.ImportFile(fileToImportPath);
        }

        #endregion
    }
}
