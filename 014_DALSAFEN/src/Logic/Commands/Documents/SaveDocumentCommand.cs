/*
 * Saves the workspace's current document and then refreshes the workspace's commands; it is
 * enabled only when there is a current document with unsaved changes.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Documents
{
    public class SaveDocumentCommand : BaseCommand
    {
        private static ICommand _Instance;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new SaveDocumentCommand()); }
        }

        private SaveDocumentCommand()
            : base(true)
        {
        }

        public override async void Execute(object parameter)
        {
            LogUsage();
            await MainViewModel.Workspace.CurrentDocument.SaveDocumentAsync();
            // The save is awaited first, so the command refresh sees the document's state after
            // the save rather than before it.
            MainViewModel.Workspace.UpdateCommands();
        }

        public override bool CanExecute(object parameter)
        {
            return MainViewModel.Workspace.CurrentDocument != null && MainViewModel.Workspace.CurrentDocument.IsChanged;
        }
    }
}
