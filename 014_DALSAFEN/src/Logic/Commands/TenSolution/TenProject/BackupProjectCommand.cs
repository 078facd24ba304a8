/*
 * Creates a named backup of the project passed as the command parameter. After asking for a name,
 * it starts a task through TaskManager. The task shows an indeterminate status, creates the backup
 * through BackupManager and reloads the project's backup list before it finishes.
 */
using System.Windows.Input;
using T = System.Threading.Tasks;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Windows.Backup;
using DALSAFEN.Windows.Misc;

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class BackupProjectCommand : BaseCommand
    {
        private static ICommand _Instance;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new BackupProjectCommand()); }
        }

        private BackupProjectCommand()
            : base(false)
        {
        }

        public override void Execute(object parameter)
        {
            LogUsage();

            var project = parameter as TenProjectViewModel;
            if (project == null)
                return;

            // "manual backup" is the prefilled default. An empty or cancelled answer creates
            // nothing.
            string itemname = InputBoxWindow.RequestInput("Please enter a name for the backup", "manual backup");
            if (string.IsNullOrEmpty(itemname))
                return;

            TaskFramework.TaskManager.StartTask("Creating Backup", (t) => 
                {
                    t.Status = TaskFramework.TaskStatus.RunningIndeterminate;
                    t.Message = "Creating backup for: " + project.ProjectName;

                    BackupManager.CreateNewBackup(project, itemname);
                    // The list is reloaded after the backup is created so that it includes the new
                    // entry.
                    project.LoadBackups();

                    t.FinishTask("");
                });
        }
    }
}
