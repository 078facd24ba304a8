/*
 * Opens an Explorer window with the current document's file selected, enabled whenever a document
 * is open.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.ImageTools
{
    public class OpenImageInExplorerCommand : BaseCommand
    {
        private static ICommand _Instance;
        private OpenImageInExplorerCommand() : base(true)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new OpenImageInExplorerCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            var baseDocument = MainViewModel.Workspace.CurrentDocument;
            if (baseDocument != null)
            {
                // /e opens Explorer with its folder tree and /select, highlights the given file,
                // e.g. /e,/select,C:\res\icon.png shows C:\res with icon.png selected.
                Process.Start("explorer.exe", "/e,/select," + baseDocument.GetDocumentPath());
            }
        }

        public override bool CanExecute(object parameter)
        {
            var baseDocument = MainViewModel.Workspace.CurrentDocument;
            return baseDocument != null;
        }
    }
}
