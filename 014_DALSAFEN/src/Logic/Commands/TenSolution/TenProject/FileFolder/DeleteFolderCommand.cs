/*
 * Deletes a folder item after a Yes/No confirmation that warns all data inside goes with it. The
 * removal is handed to the owning project's DeleteProjectItem. No open documents are closed here,
 * and CanExecute always reports true.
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
    public class DeleteFolderCommand : BaseCommand
    {
        #region SINGLETON

        private static ICommand _Instance;

        private DeleteFolderCommand()
            : base(true)
        {
        }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new DeleteFolderCommand());
            }
        }

        #endregion

        #region OVERRIDES ICommand

        public override void Execute(object parameter)
        {
            LogUsage();

            // Typed as the shared base, so a file item passed here is accepted as well.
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

            // No is the default result, so only an explicit Yes deletes the folder.
            var dialogResult = MessageBox.Show("Do you really want to delete the folder?\r\nAll data inside will be deleted too!", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);

            if (dialogResult != MessageBoxResult.Yes)
            {
                return;
            }

            element.ParentProject.DeleteProjectItem(element);
        }

        /// <summary>
        /// Ignores the parameter; null and wrong-typed items are filtered only later, in Execute.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return true;
        }
        #endregion
    }
}
