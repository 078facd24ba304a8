/*
 * Starts an elevated command prompt and logs the error instead of throwing when the start fails.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Home.Explorer
{
    public class OpenAdminCmdCommand : BaseCommand
    {
        private static ICommand _Instance;
        private OpenAdminCmdCommand() : base(false)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new OpenAdminCmdCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            // The runas verb asks Windows for elevation and takes effect only with UseShellExecute
            // set to true.
            ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe")
            {
                UseShellExecute = true,
                Verb = "runas"
            };

            Process proc = new Process { StartInfo = startInfo };

            // Start throws when the user declines the elevation prompt or the start fails; the
            // catch logs the message through LogFramework.
            try
            {
                proc.Start();
            }
            catch (Exception ex)
            {
                LogFramework.Logger.LogError("Can't open admin cmd, exception: " + ex.Message);
            }
        }
    }
}
