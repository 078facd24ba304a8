/*
 * Shows the Windows "Open with" dialog for the file passed as the parameter. It does this by
 * running rundll32 on shell32's OpenAs_RunDLL entry point with the file path as the argument.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;
using System.Diagnostics;
using DALSAFEN.Logic.Misc;

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject.FileFolder
{
    public class OpenFileWithCommand : BaseCommand
    {
        private static ICommand _Instance;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new OpenFileWithCommand()); }
        }

        private OpenFileWithCommand()
            : base(false)
        { }

        public override void Execute(object parameter)
        {
            LogUsage();
            FileViewModel file = parameter as FileViewModel;
            if (file == null)
                return;

            // UseShellExecute is false, so rundll32.exe is started directly as a process rather
            // than through the shell. The method does not wait for it to exit.
            ProcessStartInfo psi = new ProcessStartInfo("rundll32.exe")
            {
                UseShellExecute = false,
                Arguments = "shell32.dll,OpenAs_RunDLL " + file.Path
            };
            Process.Start(psi);
            
        }
    }
}
