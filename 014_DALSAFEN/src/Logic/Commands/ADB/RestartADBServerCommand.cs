/*
 * Offers one shared command that restarts the ADB server as a single task in two steps:
 * kill-server, then start-server. Each step sets the task message before it runs. The first step
 * that returns false ends the task as failed, with a message naming that step, so start-server is
 * never tried after a failed kill.
 */
using System.Windows.Input;
using LogFramework;
using TaskFramework;
using ToolWrapper;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.ADB 
{
    public class RestartADBServerCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        private RestartADBServerCommand() : base(false)
        {
        }

        /// <summary>
        /// Created on the first read of the property and reused after that.
        /// </summary>
        public static ICommand Instance { get { return _Instance ?? (_Instance = new RestartADBServerCommand()); } }

        #endregion

        #region Overrides of BaseCommand

        public override void Execute(object parameter)
        {
            LogUsage();
            TaskManager.StartTask("Restart ADB server", t =>
                                                    {
                                                        t.Message = "Killing ADB server";
                                                        bool result = ADBTool.Execute("kill-server");
                                                        if (!result)
                                                        {
                                                            t.FinishTask("Killing ADB server failed", result: TaskResult.Failed);
                                                            // Returning here keeps the lambda from going on to
                                                            // the start step or reaching the success FinishTask
                                                            // at the end.
                                                            return;
                                                        }
                                                        t.Message = "Starting ADB server";
                                                        result = ADBTool.Execute("start-server");
                                                        if (!result)
                                                        {
                                                            t.FinishTask("Starting ADB server failed", result: TaskResult.Failed);
                                                            return;
                                                        }
                                                        // Reached only when both the kill and the start
                                                        // calls returned true.
                                                        t.FinishTask();
                                                    }
                );
        }

        #endregion
    }
}
