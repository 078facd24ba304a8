/*
 * Adds or removes a leading "#" on each line touched by the selection in the active smali editor.
 * The bool command parameter chooses which: true comments, and anything else uncomments. The edits
 * run inside one document update, so they are grouped as a single change.
 */
using System;
using System.Windows.Input;
using ICSharpCode.AvalonEdit;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.Documents.Smali
// ReSharper restore CheckNamespace
{

    /// <summary>
    /// Command to comment the selection of a smali document
    /// </summary>
    public class CommentSmaliSelectionCommand : Misc.BaseCommand
    {
        public CommentSmaliSelectionCommand( ) : base(true) { }

        #region Instance

        private static ICommand _Instance;

        public static ICommand Instance
        {
            get
            {
                // Created on first read and reused for every later access.
                return _Instance ?? (_Instance = new CommentSmaliSelectionCommand());
            }
        }

        #endregion

        #region Execute, CanExecute and/or EventHandlers

        public override void Execute(object parameter) {
            LogUsage();

            if (MainViewModel.Workspace.CurrentSmaliDocument == null) return;

            TextEditor te = MainViewModel.Workspace.CurrentSmaliDocument.GetTextEditor();
            // A boxed true comments; null, a boxed false or any non-bool parameter uncomments.
            bool comment = parameter is bool ? (bool)parameter : false;

            if (te == null) return;

            var doc = te.Document;

            var startLine = doc.GetLineByOffset(te.SelectionStart);
            // The end offset is the selection end, so a selection that stops exactly at the start
            // of a line still includes that line. With no selection, both ends are the caret line.
            var endLine = doc.GetLineByOffset(te.SelectionStart + te.SelectionLength);

            using (doc.RunUpdate()) {
                // Walks forward through NextLine up to and including the end line; the null check
                // stops the loop after the document's last line.
                for (var line = startLine; line != null && line.LineNumber <= endLine.LineNumber; line = line.NextLine) {
                    var lineText = doc.GetText(line);
                    if (comment) {
                        // Trim lets an indented "#" count as already commented, but a new "#" goes
                        // at column 0, ahead of the indentation: "    const v0" becomes "#
                        // const v0".
                        if (!lineText.Trim().StartsWith("#")) {
                            doc.Insert(line.Offset, "#");
                        }
                    }
                    else {
                        if (lineText.Trim().StartsWith("#")) {
                            // Removes only the first "#" on the line, wherever it sits after the
                            // whitespace, so "  ##x" becomes "  #x".
                            doc.Remove(line.Offset + lineText.IndexOf("#", StringComparison.Ordinal), 1);
                        }
                    }
                }
            }
        }
        #endregion

    }

}
