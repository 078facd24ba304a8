/*
 * Pastes into the workspace's current document through one shared instance, enabled while a
 * document is open and reports it can paste.
 */
using System.Windows;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.Documents.Base;

namespace DALSAFEN.Logic.Commands.Home.Clipboard
{
    /// <summary>
    ///     Paste Command
    /// </summary>
    public class PasteCommand : BaseCommand
    {
        private static ICommand _Instance;
        private PasteCommand() : base(true)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new PasteCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            BaseDocument baseDocument = MainViewModel.Workspace.CurrentDocument;
            // Execute also requires text on the system clipboard, which CanExecute does not check,
            // so with an empty or non-text clipboard the command stays enabled but pasting does
            // nothing.
            if (baseDocument != null && baseDocument.CanPaste() && System.Windows.Clipboard.ContainsText())
            {
                baseDocument.Paste();
            }
        }

        public override bool CanExecute(object parameter)
        {
            BaseDocument baseDocument = MainViewModel.Workspace.CurrentDocument;
            return baseDocument != null && baseDocument.CanPaste();
        }
    } 
}
