using System.Windows;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.ImageTools
{
    /// <summary>
    /// Singleton command that puts the current document's full path on the clipboard.
    /// </summary>
    public class CopyImagePathCommand : BaseCommand
    {
        private static ICommand _Instance;
        private CopyImagePathCommand() : base(true)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new CopyImagePathCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            var baseDocument = MainViewModel.Workspace.CurrentDocument;
            if (baseDocument != null)
            {
                // Unlike the copy-name command, there is no null check here before setting the
                // clipboard.
                Clipboard.SetText(baseDocument.GetDocumentPath());
            }
        }

        /// <summary>
        /// Any open document enables this command.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            var baseDocument = MainViewModel.Workspace.CurrentDocument;
            return baseDocument != null;
        }
    }
}
