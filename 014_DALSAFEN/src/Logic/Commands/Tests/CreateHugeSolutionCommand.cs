/*
 * Creates a large test solution in a new random temporary folder, makes it the workspace's
 * solution and records it as a recent file. It then adds 50 projects from the last used preset and
 * writes 100 filler files into each project's data folder.
 */
using System.IO;
using System.Text;
using System.Windows.Input;
using Utilities;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.Presets;

namespace DALSAFEN.Logic.Commands.Tests
{
    public class CreateHugeSolutionCommand : BaseCommand
    {
        private static ICommand _Instance;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new CreateHugeSolutionCommand()); }
        }

        private CreateHugeSolutionCommand()
            : base(false)
        {
        }

        public override void Execute(object parameter)
        {
            LogUsage();
            string slnpath = Path.Combine(FileSystem.GetRandomTmpFolder(6), "HugeSolution.tensln");
            TenSolutionViewModel newsln = new TenSolutionViewModel(MainViewModel, slnpath);
            newsln.Initialize();
            // If the new solution fails to load, the error is logged and no projects are created.
            if (!newsln.IsSolutionLoaded)
            {
                LogFramework.Logger.LogError("Error while loading newly created solution!", "", "CreateHugeSolutionCommand.cs", "Execute");
                return;
            }

            MainViewModel.Workspace.Solution = newsln;
            MainViewModel.RecentFiles.AddRecentFile(slnpath);

            for (int i = 0; i < 50; i++)
            {
                string pname = i.ToString();
                // Projects are named 0 to 49 and placed in folders of those names beside the
                // solution file.
                string path = Path.Combine(Path.GetDirectoryName(slnpath), pname);
                TenProjectPresetViewModel preset = TenProjectPresetManager.GetLastUsedPreset();
                var proj = TenProjectFactory.CreateProjectViewModel(preset, pname, path);

                MainViewModel.Workspace.AddProject(proj);

                for (int j = 0; j < 100; j++)
                {
                    string fpath = Path.Combine(proj.DataPath, FileSystem.GetRandomName(6));
                    StringBuilder fcont = new StringBuilder();
                    // Each file holds 1024 * 512 = 524,288 'a' characters, which is 512 KiB in
                    // UTF-8. The 50 × 100 = 5,000 files therefore total about 2,500 MiB.
                    for (int k = 0; k < 1024 * 512; k++)
                    {
                        fcont.Append('a');
                    }
                    File.WriteAllText(fpath, fcont.ToString());
                }
            }
        }
    }
}
