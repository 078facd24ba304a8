using System;
using System.ComponentModel;
using System.Windows;
using ICSharpCode.AvalonEdit;
using LogFramework;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.FindReplace
{
    /// <summary>
    /// Find and replace in the current document's editor, and the one find/replace dialog of the
    /// main window (resource "FRep"). The dialog is hidden instead of closed, so it is shown again
    /// with the last search.
    /// </summary>
    public class FindReplaceMgr : INotifyPropertyChanged
    {
        #region Variables

        private FindReplaceDialog _Dialog;
        private string _TextToFind = string.Empty;
        private string _ReplacementText = string.Empty;

        #endregion

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Owner of the dialog; the dialog is shown above it.
        /// </summary>
        public Window OwnerWindow { get; set; }

        public FindReplaceDialog Dialog
        {
            get
            {
                if (_Dialog == null)
                {
                    _Dialog = new FindReplaceDialog(this);
                    _Dialog.Closing += (s, e) =>
                    {
                        e.Cancel = true;
                        _Dialog.Hide();
                    };
                }
                return _Dialog;
            }
        }

        public string TextToFind
        {
            get { return _TextToFind; }
            set
            {
                _TextToFind = value ?? string.Empty;
                PropertyChange("TextToFind");
            }
        }

        public string ReplacementText
        {
            get { return _ReplacementText; }
            set
            {
                _ReplacementText = value ?? string.Empty;
                PropertyChange("ReplacementText");
            }
        }

        /// <summary>
        /// Editor of the current document, null when it has none.
        /// </summary>
        private static TextEditor CurrentEditor
        {
            get
            {
                var doc = MainViewModel.Instance.Workspace.CurrentDocument;
                return doc != null && doc.HasTextEditor() ? doc.GetTextEditor() : null;
            }
        }

        #endregion

        #region Show

        public void ShowAsFind()
        {
            Show(Dialog.tabFind);
        }

        public void ShowAsReplace()
        {
            Show(Dialog.tabReplace);
        }

        public void ShowAsFindInFiles()
        {
            Show(Dialog.tabFindInFiles);
        }

        private void Show(System.Windows.Controls.TabItem tab)
        {
            // The selected text of the editor is the default search term.
            TextEditor editor = CurrentEditor;
            if (editor != null && editor.SelectionLength > 0 && !editor.SelectedText.Contains("\n"))
                TextToFind = editor.SelectedText;

            if (Dialog.Owner == null && OwnerWindow != null && OwnerWindow.IsLoaded)
                Dialog.Owner = OwnerWindow;

            tab.IsSelected = true;
            Dialog.Show();
            Dialog.Activate();
        }

        #endregion

        #region Find and replace

        /// <summary>
        /// Selects the next occurrence of TextToFind after the selection, going round to the start
        /// of the document; invertDirection searches backwards from the selection instead.
        /// </summary>
        public bool FindNext(bool invertDirection)
        {
            TextEditor editor = CurrentEditor;
            if (editor == null || string.IsNullOrEmpty(TextToFind))
                return false;

            string text = editor.Text;
            int index;
            if (invertDirection)
            {
                // LastIndexOf takes only matches that end at or before start, so the match
                // begins before the selection.
                int start = Math.Min(editor.SelectionStart + TextToFind.Length - 2, text.Length - 1);
                index = start < 0 ? -1 : text.LastIndexOf(TextToFind, start, StringComparison.OrdinalIgnoreCase);
                if (index < 0)
                    index = text.LastIndexOf(TextToFind, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                int start = Math.Min(editor.SelectionStart + editor.SelectionLength, text.Length);
                index = text.IndexOf(TextToFind, start, StringComparison.OrdinalIgnoreCase);
                if (index < 0)
                    index = text.IndexOf(TextToFind, StringComparison.OrdinalIgnoreCase);
            }

            if (index < 0)
            {
                Logger.Log(string.Format("'{0}' not found", TextToFind));
                return false;
            }

            editor.Select(index, TextToFind.Length);
            editor.ScrollToLine(editor.Document.GetLineByOffset(index).LineNumber);
            return true;
        }

        /// <summary>
        /// Replaces the selection when it is the text to find, then selects the next occurrence.
        /// </summary>
        public void Replace()
        {
            TextEditor editor = CurrentEditor;
            if (editor == null || string.IsNullOrEmpty(TextToFind))
                return;

            if (string.Equals(editor.SelectedText, TextToFind, StringComparison.OrdinalIgnoreCase))
                editor.Document.Replace(editor.SelectionStart, editor.SelectionLength, ReplacementText);

            FindNext(false);
        }

        public void ReplaceAll(bool askBefore)
        {
            TextEditor editor = CurrentEditor;
            if (editor == null || string.IsNullOrEmpty(TextToFind))
                return;

            if (askBefore && MessageBox.Show(string.Format("Replace all occurrences of '{0}' with '{1}'?", TextToFind, ReplacementText),
                    "Replace all", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // From the end backwards, so the offsets still to come stay valid; one undo step.
            string text = editor.Text;
            int count = 0;
            editor.BeginChange();
            try
            {
                int index = text.LastIndexOf(TextToFind, StringComparison.OrdinalIgnoreCase);
                while (index >= 0)
                {
                    editor.Document.Replace(index, TextToFind.Length, ReplacementText);
                    count++;
                    index = index == 0 ? -1 : text.LastIndexOf(TextToFind, index - 1, StringComparison.OrdinalIgnoreCase);
                }
            }
            finally
            {
                editor.EndChange();
            }
            Logger.Log(string.Format("Replaced {0} occurrences of '{1}'", count, TextToFind));
        }

        /// <summary>
        /// Searches the current document for the text without showing the dialog.
        /// </summary>
        public void QuickFind(string text)
        {
            TextToFind = text;
            FindNext(false);
        }

        #endregion

        private void PropertyChange(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
