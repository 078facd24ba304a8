/*
 * Copies the full path of the current document to the clipboard as text, enabled whenever any
 * document is open.
 */
using System.Windows;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.ImageTools
{
    public class CopyImagePathCommand : BaseCommand
    {
        private static ICommand _Instance;
        private CopyImagePathCommand() : base(true)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new CopyImagePathCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            var baseDocument = MainViewModel.Workspace.CurrentDocument;
            if (baseDocument != null)
            {
                // Like the copy-name command, there is a null check here before setting the
                // clipboard.
                var path = baseDocument.GetDocumentPath();
                // Clipboard.SetText throws on null, so a document without a path leaves the
                // clipboard unchanged.
                if (path != null)
                    Clipboard.SetText(path);
            }
        }

        /// <summary>
        /// Only checks that a document exists; a document with a null path still enables the
        /// command, and Execute then does nothing.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            var baseDocument = MainViewModel.Workspace.CurrentDocument;
            return baseDocument != null;
        }
    }
}
