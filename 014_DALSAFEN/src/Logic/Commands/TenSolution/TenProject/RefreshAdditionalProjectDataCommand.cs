/*
 * Re-runs a project's additional-data analysis inside a task started through the task manager,
 * with a status message set while it runs.
 */
using TaskFramework;
using System.Windows.Input;
using LogFramework;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class RefreshAdditionalProjectDataCommand : BaseCommand
    {
        #region SINGLETON
        private static ICommand _Instance;

        private RefreshAdditionalProjectDataCommand() : base(false)
        { }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new RefreshAdditionalProjectDataCommand());
            }
        }
        #endregion

        #region OVERRIDES ICommand
        public override void Execute(object parameter)
        {
            LogUsage();
            // Parameters that are not projects become null and are logged as fatal.
            var proj = parameter as TenProjectViewModel;

            if (proj == null)
            {
                Logger.LogFatalError("parameter == NULL!!!");
                return;
            }

            // analyze the data
            TaskManager.StartTask("Data refresh", t =>
            {
                t.Message = "Analyzing additional project data";
                proj.AnalyzeAdditionalData();
                // Reached only when AnalyzeAdditionalData returns normally, since nothing in this
                // task catches an exception.
                t.FinishTask();
            });
        }
        #endregion
    }
}
