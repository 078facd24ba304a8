/*
 * Runs a web search for the text selected in the current document's editor. Nothing happens when
 * there is no current document or when it has no text editor.
 */
using System.Diagnostics;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Documents.Generic
{
    public class GoogleSelectionCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        public static ICommand Instance { get { return _Instance ?? (_Instance = new GoogleSelectionCommand()); } }
        private GoogleSelectionCommand() : base(false) { }

        #endregion
        #region Public methods

        public override void Execute(object parameter)
        {
            LogUsage();
            DALSAFEN.Windows.Documents.Base.BaseDocument doc = MainViewModel.Workspace.CurrentDocument;
            if (doc == null) return;
            ICSharpCode.AvalonEdit.TextEditor ted = doc.GetTextEditor();
            if (ted == null) return;
            string sel = ted.SelectedText;
            // UrlEncode escapes the selection for the query string, e.g. "a&b c" becomes
            // "a%26b+c". An empty selection still opens a search, with an empty query.
            Process.Start("http://www.google.com/search?q=" + System.Net.WebUtility.UrlEncode(sel));
        }

        #endregion
    }
}
