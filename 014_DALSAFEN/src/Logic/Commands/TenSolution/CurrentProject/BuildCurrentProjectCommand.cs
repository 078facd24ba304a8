/*
 * Builds the project that owns the current document. Execute stops early when there is no current
 * document, or logs an error and stops when the document has no parent project. Otherwise it
 * clears the log window if the setting asks for it, clears the workspace's build errors and calls
 * the license check. It then cleans and builds the parent project, in that order.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Windows.Documents.Base;

namespace DALSAFEN.Logic.Commands.TenSolution.CurrentProject
{
    public class BuildCurrentProjectCommand : BaseCommand
    {
        private static ICommand _Instance;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new BuildCurrentProjectCommand()); }
        }

        private BuildCurrentProjectCommand()
            : base(true)
        {
        }

        public override void Execute(object parameter)
        {
            LogUsage();
            var doc = MainViewModel.Workspace.CurrentDocument;
            if (doc == null)
                return;

            var parent = doc.ParentProject;
            if (parent == null)
            {
                LogFramework.Logger.LogError("Document doesn't have a ParentProject!: Document: " + doc.GetDocumentName(), "", "BuildCurrentProjectCommand.cs", "Execute");
                return;
            }

            // Clearing the log depends on a user setting, but build errors are cleared either way.
            if (AppSettings.DALSAFENSettings.Instance.ClearLogsUponBuild)
                MainViewModel.Logs.ClearLog();

            MainViewModel.Workspace.ClearBuildErrors();
            LicenseManager.CheckLicense();
            parent.CleanUp();
            parent.BuildProject();            
        }

        public override bool CanExecute(object parameter)
        {
            return MainViewModel.Workspace.CurrentDocument != null;
        }
    }
}
