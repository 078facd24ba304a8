/*
 * Renames a project and replaces it in the solution with a new view model built at the new path.
 * The project's changed documents are saved, and all of its documents are closed before the
 * rename. The old view model is then removed. A new one of the same project type is created,
 * initialized, has its settings checked and is added to the workspace.
 */
using System.Linq;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Windows.Documents.Base;
using DALSAFEN.Windows.Misc;

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class RenameProjectCommand : BaseCommand
    {
        private static ICommand _Instance;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new RenameProjectCommand()); }
        }

        private RenameProjectCommand()
            : base(false)
        {
        }

        public override void Execute(object parameter)
        {
            LogUsage();
            var project = parameter as TenProjectViewModel;
            if (project == null)
                return;

            string newname = InputBoxWindow.RequestInput("Please enter the new project name.", project.ProjectName);
            if (string.IsNullOrEmpty(newname))
                return;

            var toSave = MainViewModel.Workspace.OpenDocuments.Where(d => d.ParentProject == project && d.IsChanged).ToList();
            foreach (BaseDocument d in toSave)
            {
                d.SaveDocument();
            }

            MainViewModel.Workspace.CloseAllDocumentsWithSpecificParent(project);

            // The documents are already closed at this point. An empty path from RenameProject
            // ends the command, leaving the old project in the solution with its documents closed.
            string newPath = project.RenameProject(newname);
            if (string.IsNullOrEmpty(newPath))
                return;

            var ptype = project.ProjectType;
            MainViewModel.Workspace.Solution.RemoveProject(project);

            TenProjectViewModel newproj = TenProjectFactory.CreateProjectViewModel(ptype, newPath);
            if (newproj == null)
                return;

            newproj.Initialize();
            newproj.CheckProjectSettings();
            MainViewModel.Workspace.AddProject(newproj);
        }
    }
}
