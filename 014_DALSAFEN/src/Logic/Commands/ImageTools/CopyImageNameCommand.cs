/*
 * Puts the file name part of the current document's path on the clipboard, enabled whenever a
 * document is open.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.ImageTools
{
    public class CopyImageNameCommand : BaseCommand
    {
        private static ICommand _Instance;
        private CopyImageNameCommand() : base(true)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new CopyImageNameCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            var baseDocument = MainViewModel.Workspace.CurrentDocument;
            if (baseDocument != null)
            {
                // GetFileName keeps only the part after the last separator, e.g. C:\res\icon.png
                // gives icon.png; a null path yields null, which the check below skips.
                string fileName = Path.GetFileName(baseDocument.GetDocumentPath());
                if(fileName != null)
                    Clipboard.SetText(fileName);
            }
        }

        public override bool CanExecute(object parameter)
        {
            var baseDocument = MainViewModel.Workspace.CurrentDocument;
            return baseDocument != null;
        }
    }
}
