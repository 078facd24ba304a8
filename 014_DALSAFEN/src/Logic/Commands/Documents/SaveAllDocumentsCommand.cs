/*
 * Saves every document open in the workspace, one after another, and is enabled only while a
 * solution is loaded. Each save is awaited before the next one begins.
 */
using DALSAFEN.Logic.Commands.Misc;
using System.Linq;
using System.Windows.Input;

namespace DALSAFEN.Logic.Commands.Documents
{
    public class SaveAllDocumentsCommand : BaseCommand
    {
        private static ICommand _Instance;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new SaveAllDocumentsCommand()); }
        }

        private SaveAllDocumentsCommand()
            : base(true)
        {
        }

        public override async void Execute(object parameter)
        {
            LogUsage();
            // The loop walks a snapshot copy of the open documents rather than the workspace
            // collection itself.
            foreach (var doc in MainViewModel.Workspace.OpenDocuments.ToList())
            {
                await doc.SaveDocumentAsync();
            }
        }

        public override bool CanExecute(object parameter)
        {
            return MainViewModel.Workspace.Solution != null;
        }
    }
}
