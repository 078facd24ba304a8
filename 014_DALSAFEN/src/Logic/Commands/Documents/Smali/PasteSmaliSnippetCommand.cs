/*
 * Inserts the content of the code snippet passed as parameter into the active smali document
 * through its PasteText method. Both failure cases are logged as errors before returning: a
 * parameter that is not a CodeSnippetViewModel, and no open smali document. One lazily created
 * instance serves all callers.
 */
using System.Windows.Input;

using LogFramework;

using DALSAFEN.Windows.Snippets;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.Documents.Smali
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// A RelayCommand to paste a snippet in a smali document
    /// </summary>
    public class PasteSmaliSnippetCommand : Misc.BaseCommand
    {

        #region Instance

        private static ICommand _Instance;

        // ReSharper disable once UnusedMember.Local
        private PasteSmaliSnippetCommand() : base(false) { }

        public static ICommand Instance
        {
            get
            {
                // Built on first read and reused for every later access.
                return _Instance ?? (_Instance = new PasteSmaliSnippetCommand());
            }
        }
        #endregion
        
        #region Execute, CanExecute and/or EventHandlers

        public override void Execute(object parameter) {
            LogUsage();

            CodeSnippetViewModel targetSnippet = parameter as CodeSnippetViewModel;
            if (targetSnippet == null) {
                Logger.LogError("Wrong paramter for PasteSnippetCommand!");
                return;
            }
            if (MainViewModel.Workspace.CurrentSmaliDocument == null) {
                Logger.LogError("No smali document selected, can't paste snippet!");
                return;
            }

            // Where the text lands in the document, and whether it replaces a selection, is
            // decided by PasteText.
            MainViewModel.Workspace.CurrentSmaliDocument.PasteText(targetSnippet.Content);
        }
        #endregion
    }
}
