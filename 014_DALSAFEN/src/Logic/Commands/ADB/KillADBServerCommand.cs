/*
 * Offers one shared command that stops the ADB server inside a task. It sets the task to
 * indeterminate progress and runs the kill-server call, then finishes the task as succeeded or
 * failed from that call's boolean result.
 */
using System.Windows.Input;
using LogFramework;
using TaskFramework;
using ToolWrapper;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.ADB 
{
    public class KillADBServerCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        public static ICommand Instance
        {
            // Created on first access and reused afterwards, so every binding shares one instance.
            get { return _Instance ?? (_Instance = new KillADBServerCommand()); }
        }

        private KillADBServerCommand() : base(false)
        {
        }

        #endregion

        #region Public methods

        public override void Execute(object parameter)
        {
            LogUsage();
            TaskManager.StartTask("Kill ADB server", t =>
            {
                t.Status = TaskFramework.TaskStatus.RunningIndeterminate;
                t.Message = "Killing ADB server";
                bool result = ADBTool.Execute("kill-server");
                if (result)
                {
                    t.FinishTask();
                }
                else
                {
                    t.FinishTask("Killing ADB server failed!", result: TaskResult.Failed);
                }
            });
        }

        #endregion
    }
}
