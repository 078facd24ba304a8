/*
 * Compares a backup with the project's current data. The parameter must be an object array with
 * the project at index 0 and the backup at index 1. A null array, or the wrong type at either
 * index, ends the command without action.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Windows.Backup;

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class CompareProjectToBackupCommand : BaseCommand
    {
        private static ICommand _Instance;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new CompareProjectToBackupCommand()); }
        }

        private CompareProjectToBackupCommand()
            : base(false)
        {
        }

        public override void Execute(object parameter)
        {
            LogUsage();
            object[] parameters = parameter as object[];

            if (parameters == null)
                return;

            TenProjectViewModel project = parameters[0] as TenProjectViewModel;
            if (project == null)
                return;

            BackupViewModel backup = parameters[1] as BackupViewModel;
            if (backup == null)
                return;

            // The arguments go backup first, then project, which is the reverse of their order in
            // the parameter array.
            BackupManager.CompareBackupToCurrentData(backup, project);
        }
    }
}
