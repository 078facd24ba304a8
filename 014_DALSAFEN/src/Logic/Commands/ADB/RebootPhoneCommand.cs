/*
 * Hands a device reboot to a task started through TaskManager, which runs ADBTool.Reboot and
 * finishes the task as succeeded or failed from the boolean it returns.
 */
using System.Windows.Input;
using TaskFramework;
using ToolWrapper;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.ADB
{
    public class RebootPhoneCommand : BaseCommand
    {
        private static ICommand _Instance;
        private RebootPhoneCommand() : base(false)
        {
        }

        /// <summary>
        /// Built on the first read and then returned unchanged on every later read.
        /// </summary>
        public static ICommand Instance => _Instance ?? (_Instance = new RebootPhoneCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            RebootAsync();
        }

        private void RebootAsync()
        {
            TaskManager.StartTask("Reboot device", t =>
            {
                t.Message = "Rebooting the device";
                bool result = ADBTool.Reboot();
                // A false result from ADBTool.Reboot marks the task failed with a message instead
                // of throwing.
                if (result)
                {
                    t.FinishTask();
                }
                else
                {
                    t.FinishTask("Rebooting failed", TaskResult.Failed);
                }
            });
        }
    }
}
