/*
 * Creates a new project, and also a new solution when none is loaded, from values the user enters
 * in a dialog. When the UseProjectWizard setting is on, NewProjectWizard alone handles the whole
 * job. Otherwise NewProjectWindow is prefilled with the current solution's folder and name, or set
 * to collect solution data as well. A string parameter is handed to PreSetValuesFromBinary. After
 * the window finishes, a missing solution is created and registered, then the project is built
 * from the last used preset and added, and the chosen binary is imported if it exists.
 */
using System.Windows.Input;
using System.IO;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution;
using DALSAFEN.Logic.TenSolution.TenProject.Presets;
using DALSAFEN.Windows.NewProject;
using DALSAFEN.Logic.TenSolution.TenProject;

namespace DALSAFEN.Logic.Commands.TenSolution
{
    public class CreateNewProjectCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private CreateNewProjectCommand() 
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new CreateNewProjectCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\CreateNewProjectCommand.cs");
            // The step-by-step wizard replaces the window where the (hidden) setting asks for it.
            if (AppSettings.UISettings.Instance.UseProjectWizard)
            {
                new NewProjectWizard().ShowDialog();
                return;
            }
            // Requesting new project name
            bool requestSlnData = MainViewModel.Workspace.Solution == null;
            // The constructor flag tells the window whether to ask for a solution name and folder
            // too. It is true exactly when no solution is loaded.
            NewProjectWindow wizard = new NewProjectWindow(requestSlnData);
            if (!requestSlnData)
            {
                string currentSolutionPath = MainViewModel.Workspace.Solution.SolutionPath;
                // Two GetDirectoryName calls climb from the solution file to the folder above the
                // file's own folder. For C:\Work\MySln\MySln.tensln, SolutionFolder becomes
                // C:\Work and SolutionName becomes MySln.
                wizard.SolutionFolder = Path.GetDirectoryName(Path.GetDirectoryName(currentSolutionPath));
                wizard.SolutionName = Path.GetFileNameWithoutExtension(currentSolutionPath);
            }

            // CreateNewSolutionCommand passes null here, and null is not a string, so the prefill
            // is skipped on that path.
            if (parameter is string)
            {
                wizard.PreSetValuesFromBinary(parameter as string);
            }

            wizard.ShowDialog();
            // Unless the window reports WizardFinished, only a debug message is logged and nothing
            // is created.
            if (!wizard.WizardFinished)
            {
                LogFramework.Logger.LogDebug("Project wizard aborted.", "", "d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\CreateNewProjectCommand.cs", "Execute");
                return;
            }

            // Setting up solution
            TenSolutionViewModel solution;
            if (requestSlnData)
            {
                // The new solution needs a folder of its own. If the folder that would hold the
                // solution file already exists, two errors are logged and nothing is created.
                if (Directory.Exists(Path.GetDirectoryName(wizard.SolutionPath)))
                {
                    LogFramework.Logger.LogError("Can't create new solution, target directory already exists! Directory: " + Path.GetDirectoryName(wizard.SolutionPath), "", "d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\CreateNewProjectCommand.cs", "Execute");
                    LogFramework.Logger.LogError("Please select a different solution name or delete the other solution folder!", "", "d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\CreateNewProjectCommand.cs", "Execute");
                    return;
                }

                solution = new TenSolutionViewModel(MainViewModel, wizard.SolutionPath);
                solution.Initialize();
                // The solution is set on the workspace and added to recent files only when
                // IsSolutionLoaded is true after Initialize. Otherwise the command stops with an
                // error, and no project is made.
                if (solution.IsSolutionLoaded == false)
                {
                    LogFramework.Logger.LogError("Error while loading newly created solution!", "", "d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\CreateNewProjectCommand.cs", "Execute");
                    return;
                }

                MainViewModel.Workspace.Solution = solution;
                MainViewModel.RecentFiles.AddRecentFile(wizard.SolutionPath);
            }
            // This check runs for both new and existing solutions. When a solution was just
            // created, it stays set on the workspace even if this check stops the project.
            if (Directory.Exists(wizard.ProjectFolder))
            {
                LogFramework.Logger.LogError("Can't create new project, target directory already exists! Directory: " + wizard.ProjectFolder, "", "d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\CreateNewProjectCommand.cs", "Execute");
                LogFramework.Logger.LogError("Please select a different project name or delete the other project folder!", "", "d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\TenSolution\\CreateNewProjectCommand.cs", "Execute");
                return;
            }
            // The project type comes from the last used preset, not from a value read out of the
            // window.
            TenProjectPresetViewModel preset = TenProjectPresetManager.GetLastUsedPreset();
            TenProjectViewModel project = TenProjectFactory.CreateProjectViewModel(preset, wizard.ProjectName, wizard.ProjectFolder);

            MainViewModel.Workspace.AddProject(project);

            // The import runs only after AddProject, and only when BinaryPath names an existing
            // file.
            if (File.Exists(wizard.BinaryPath))
                project.ImportFile(wizard.BinaryPath, "");
        }

        #endregion
    }
}
