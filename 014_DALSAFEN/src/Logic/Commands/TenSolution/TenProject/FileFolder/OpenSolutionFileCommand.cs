/*
 * Opens a file item from the solution tree in the workspace, once it has checked that the file
 * still exists on disk. A missing file is logged and nothing is opened.
 */
#region USINGS

using System.IO;
using System.Windows.Input;
using LogFramework;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;

#endregion

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject.FileFolder
{
    public class OpenSolutionFileCommand : BaseCommand
    {
        #region SINGLETON

        private static ICommand _Instance;

        private OpenSolutionFileCommand()
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new OpenSolutionFileCommand());
            }
        }

        #endregion

        #region OVERRIDES ICommand

        /// <summary>
        /// async void because ICommand.Execute returns void; the open finishes after this method
        /// has returned to its caller, and an exception from it does not reach that caller.
        /// </summary>
        public override async void Execute(object parameter)
        {
            LogUsage();

            var solutionItem = parameter as FileViewModel;

            if (solutionItem == null)
            {
                Logger.LogFatalError("No parameter, can't open solution item!!!");
                return;
            }

            var path = solutionItem.Path;

            // A file removed from disk after the tree was built stops here instead of being passed
            // to the workspace.
            if (!File.Exists(path))
            {
                Logger.LogError("Can't find file: " + path);
                return;
            }
            await MainViewModel.Workspace.OpenSolutionItem(solutionItem);
        }

        #endregion
    }
}
