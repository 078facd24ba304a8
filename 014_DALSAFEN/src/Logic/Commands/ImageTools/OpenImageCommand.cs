/*
 * Opens the current document's file with whatever the system uses for that file type, enabled
 * whenever a document is open.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.ImageTools
{
    public class OpenImageCommand : BaseCommand
    {
        private static ICommand _Instance;
        private OpenImageCommand() : base(true)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new OpenImageCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            var baseDocument = MainViewModel.Workspace.CurrentDocument;
            if (baseDocument != null)
            {
                // The document path itself is given as the thing to start, so which program opens
                // it depends on how the system handles that file type.
                Process.Start(baseDocument.GetDocumentPath());
            }
        }

        public override bool CanExecute(object parameter)
        {
            var baseDocument = MainViewModel.Workspace.CurrentDocument;
            return baseDocument != null;
        }
    }
}
