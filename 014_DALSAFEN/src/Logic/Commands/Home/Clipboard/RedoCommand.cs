/*
 * Redoes the last undone change in the workspace's current document, through one shared instance
 * enabled only while a document is open and able to redo.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.Documents.Base;

namespace DALSAFEN.Logic.Commands.Home.Clipboard
{
    public class RedoCommand : BaseCommand
    {
        private static ICommand _Instance;
        private RedoCommand() : base(true)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new RedoCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            BaseDocument baseDocument = MainViewModel.Workspace.CurrentDocument;
            // The same test as CanExecute guards Execute, so a direct call with no document or
            // nothing to redo does nothing.
            if (baseDocument != null && baseDocument.CanRedo())
            {
                baseDocument.Redo();
            }
        }

        public override bool CanExecute(object parameter)
        {
            BaseDocument baseDocument = MainViewModel.Workspace.CurrentDocument;
            return baseDocument != null && baseDocument.CanRedo();
        }
    }
}
