/*
 * Starts a plain, non-elevated command prompt; any exception from Process.Start goes on to the
 * caller.
 */
using System.Diagnostics;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Home.Explorer
{
    public class OpenCmdCommand : BaseCommand
    {
        private static ICommand _Instance;
        private OpenCmdCommand() : base(false)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new OpenCmdCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            Process.Start("cmd.exe");
        }
    }
}
