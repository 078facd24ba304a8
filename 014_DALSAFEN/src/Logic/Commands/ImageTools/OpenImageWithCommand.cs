/*
 * Shows the Windows "Open with" chooser for the current document's file, enabled whenever a
 * document is open.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.ImageTools
{
    public class OpenImageWithCommand : BaseCommand
    {
        private static ICommand _Instance;
        private OpenImageWithCommand() : base(true)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new OpenImageWithCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            var baseDocument = MainViewModel.Workspace.CurrentDocument;
            if (baseDocument != null)
            {
                // rundll32 calls the OpenAs_RunDLL entry of shell32.dll with the path as its
                // argument, which brings up the chooser; UseShellExecute is false because
                // rundll32.exe is started directly as an executable.
                var startInfo = new ProcessStartInfo("rundll32.exe")
                {
                    UseShellExecute = false,
                    Arguments = "shell32.dll,OpenAs_RunDLL " + baseDocument.GetDocumentPath()
                };
                Process.Start(startInfo);
            }
        }

        public override bool CanExecute(object parameter)
        {
            var baseDocument = MainViewModel.Workspace.CurrentDocument;
            return baseDocument != null;
        }
    }
}
