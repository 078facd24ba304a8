/*
 * Pushes the APK of every project in the open solution to the target device inside one TaskManager
 * task, advancing the task's progress after each project.
 */
using System.Windows.Input;
using TaskFramework;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;

namespace DALSAFEN.Logic.Commands.TenSolution
{
    public class PushAllProjectsCommand : BaseCommand
    {
        private static ICommand _Instance;
        private PushAllProjectsCommand() : base(true)
        {
        } public static ICommand Instance => _Instance ?? (_Instance = new PushAllProjectsCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            TaskManager.StartTask("Transfer all", t =>
            {
                t.Status = TaskStatus.RunningProgress;
                t.Message = "Transfering all files to target device";
                int succesCount = 0;
                // Read before the loop so progress is a fraction of the whole, e.g. with 4
                // projects it goes 0.25, 0.5, 0.75, 1.
                int projectCount = MainViewModel.Workspace.Solution.SolutionProjects.Count;
                foreach (TenProjectViewModel proj in MainViewModel.Workspace.Solution.SolutionProjects)
                {
                    proj.PushApk();
                    succesCount++;
                    t.Progress = (float)succesCount / projectCount;
                }
                t.FinishTask();
            }
            );
        }

        public override bool CanExecute(object parameter)
        {
            // Requiring at least one project also keeps projectCount above zero for the progress
            // division.
            return MainViewModel.Workspace.Solution != null && MainViewModel.Workspace.Solution.SolutionProjects.Count > 0;
        }
    }
}
