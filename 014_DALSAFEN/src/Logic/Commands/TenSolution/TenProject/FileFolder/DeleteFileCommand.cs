/*
 * Deletes a single item from its project after a Yes/No confirmation. If the item is a file with
 * an open editor document, that document is closed first. The removal itself is handed to the
 * owning project's DeleteProjectItem.
 */
#region USINGS

using System.Windows;
using System.Windows.Input;
using LogFramework;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;

#endregion

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject.FileFolder
{
    public class DeleteFileCommand : BaseCommand
    {
        #region SINGLETON

        private static ICommand _Instance;

        private DeleteFileCommand()
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new DeleteFileCommand());
            }
        }

        #endregion

        #region OVERRIDES ICommand

        public override void Execute(object parameter)
        {
            LogUsage();

            // Typed as the shared base, so folder items pass these checks too; only file items get
            // the document-closing step below.
            var element = parameter as FileFolderViewModel;

            if (element == null)
            {
                Logger.LogFatalError("No parameter, can't delete solution item!");
                return;
            }

            if (element.ParentProject == null)
            {
                Logger.LogFatalError("No parent project, can't delete solution item!");
                return;
            }
            
            // No is the default result, so anything but an explicit Yes leaves the item untouched.
            var dialogResult = MessageBox.Show("Do you really want to delete the file?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);

            if (dialogResult != MessageBoxResult.Yes)
            {
                return;
            }

            // close doc
            var file = element as FileViewModel;
            // Closing happens before DeleteProjectItem; folders, and files with no open document,
            // skip it.
            if (file != null)
            {
                if (file.ParentDocument != null)
                {
                    file.ParentDocument.Close();
                }
            }
            

            element.ParentProject.DeleteProjectItem(element);
        }
        #endregion     
    }
}
