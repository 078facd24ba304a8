/*
 * Finds the project that owns the workspace's current document and runs its PushApk on a
 * thread-pool thread. A missing current document ends the command silently. A document without a
 * parent project is logged as an error and ends the command.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.Documents.Base;
using System.Threading.Tasks;

namespace DALSAFEN.Logic.Commands.TenSolution.CurrentProject
{
    public class PushCurrentProjectCommand : BaseCommand
    {
        private static ICommand _Instance;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new PushCurrentProjectCommand()); }
        }

        private PushCurrentProjectCommand()
            : base(true)
        {
        }

        public override async void Execute(object parameter)
        {
            LogUsage();
            BaseDocument doc = MainViewModel.Workspace.CurrentDocument;
            if (doc == null)
                return;

            var parent = doc.ParentProject;

            if (parent == null)
            {
                LogFramework.Logger.LogError("Document doesn't have a ParentProject!: Document: " + doc.GetDocumentName(), "", "PushCurrentProjectCommand.cs", "Execute");
                return;
            }

            // Task.Run moves the push off the calling thread, and the await hands control back to
            // the caller until the push finishes.
            await Task.Run(() => parent.PushApk());
        }

        public override bool CanExecute(object parameter)
        {
            return MainViewModel.Workspace.CurrentDocument != null;
        }
    }
}
