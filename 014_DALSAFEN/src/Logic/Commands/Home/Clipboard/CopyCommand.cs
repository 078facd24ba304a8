/*
 * Copies from the workspace's current document through one shared instance created on the first
 * read of Instance; the command is enabled only while a document is open and that document reports
 * it can copy.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.Documents.Base;

namespace DALSAFEN.Logic.Commands.Home.Clipboard
{
    /// <summary>
    ///     Copy Command
    /// </summary>
    public class CopyCommand : BaseCommand
    {
        private static ICommand _Instance;
        private CopyCommand() : base(true)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new CopyCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            BaseDocument baseDocument = MainViewModel.Workspace.CurrentDocument;
            // Repeats the CanExecute test, since Execute can be called without it and the current
            // document may have changed.
            if (baseDocument != null && baseDocument.CanCopy())
            {
                baseDocument.Copy();
            }
        }

        public override bool CanExecute(object parameter)
        {
            BaseDocument baseDocument = MainViewModel.Workspace.CurrentDocument;
            return baseDocument != null && baseDocument.CanCopy();
        }
    } 
}
