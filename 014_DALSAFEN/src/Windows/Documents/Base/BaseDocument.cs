/*
 * Provides the shared behaviour of a dockable editor tab: a subclass supplies the document name,
 * path and AvalonEdit TextEditor through virtual getters, and the base class builds clipboard,
 * undo, navigation, line marking and printing on top of whatever editor it returns. Every editor
 * operation first asks GetTextEditor and silently does nothing when it is null, so documents
 * without an editor stay usable. Marked lines live in a background renderer and are mirrored into
 * the parent project so that DataLoaded can restore them when the document is loaded again. A file
 * watcher reports external writes, and the Closing handler routes unsaved changes through a save
 * prompt before the subclass's CloseDocument runs.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using LogFramework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing.Printing;
using System.Runtime.CompilerServices;
using DALSAFEN.Logic.TenSolution.TenProject;
using System.Threading.Tasks;
using DALSAFEN.Windows.MainWindow.ViewModel;
using DALSAFEN.Windows.Documents.Base.MultiPurposeBar;
using DALSAFEN.Windows.Documents.Base.Printing;
using AppSettings;
using System.IO;
using DevComponents.WpfDock;

namespace DALSAFEN.Windows.Documents.Base
{
    public class BaseDocument : DockWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Watches a single file for LastWrite changes; it stays disabled until InitializeWatcher
        /// gives it a directory and file name.
        /// </summary>
        private readonly FileSystemWatcher Watcher;
        public TenProjectViewModel ParentProject { get; protected set; }
        /// <summary>
        /// Holds the marked DocumentLine objects and paints their backgrounds; the same instance is
        /// added to the editor's TextView in InitializeTextEditor.
        /// </summary>
        private HighlightMarkedLinesBackgroundRenderer MarkedLinesBackgroundRenderer;
        
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Created only in InitializeTextEditor, so it is null for documents that never ran that
        /// method.
        /// </summary>
        protected MultiPurposeBarMargin MultiPurposeBar;

        private bool _IsChanged;
        /// <summary>
        /// Static, so the printer and ticket chosen in the print dialog are shared by every
        /// document for the rest of the session; both are filled on the first print.
        /// </summary>
        private static PrintQueue PrintQueue;
        private static PrintTicket PrintTicket;

        /// <summary>
        /// Drives the "*" on the tab header through a binding on this property.
        /// </summary>
        public bool IsChanged
        {
            get { return _IsChanged; }
            set
            {
                // PropertyChange picks up "IsChanged" as the name through CallerMemberName, which
                // the header binding needs.
                _IsChanged = value;
                PropertyChange();
            }
        }

        public BaseDocument()
        {
            // The document may only sit in the document area or be torn off; it cannot dock to any
            // side, float or auto-hide.
            CanAutoHide = false;
            CanDockBottom = false;
            CanDockLeft = false;
            CanDockRight = false;
            CanDockTop = false;
            CanFloat = false;
            CanClose = true;
            CanDockAsDocument = true;
            CanTearOff = true;
            AllowDrop = false;

            MarkedLinesBackgroundRenderer = new HighlightMarkedLinesBackgroundRenderer();
            Closing += BaseDocument_Closing;
            this.PreviewMouseWheel += BaseDocument_PreviewMouseWheel;
            // Created disabled with no path; InitializeWatcher sets the path and filter before
            // turning on events.
            Watcher = new FileSystemWatcher
            {
                IncludeSubdirectories = false,
                EnableRaisingEvents = false,
                NotifyFilter = NotifyFilters.LastWrite
            };

            Watcher.Changed += Watcher_Changed;
            Activated += BaseDocument_Activated;
            // The name comes from the subclass, so the tab header is filled once it is loaded.
            Loaded += (s, e) => ShowDocumentHeader();
        }

        /// <summary>
        /// Shows the document name on the tab, followed by "*" while there are unsaved changes.
        /// </summary>
        private void ShowDocumentHeader()
        {
            // A header that is already something other than a StackPanel is left untouched; a
            // missing header is replaced by a new panel.
            var header = Header as StackPanel;
            if (header == null)
            {
                if (Header != null) return;
                header = new StackPanel();
                // Middle-clicking the tab header closes the document, but only for a header panel
                // created here.
                header.PreviewMouseDown += header_PreviewMouseDown;
                Header = header;
            }
            // Loaded can fire more than once, so a panel that already has children is not filled a
            // second time.
            if (header.Children.Count > 0) return;

            header.Orientation = Orientation.Horizontal;
            header.Children.Add(new TextBlock { Text = GetDocumentName(), ToolTip = GetDocumentPath() });
            var changedMark = new TextBlock { Text = "*" };
            // The mark is bound to IsChanged through a boolean-to-visibility converter, so it
            // appears and disappears with every change of that property.
            changedMark.SetBinding(VisibilityProperty, new System.Windows.Data.Binding("IsChanged") { Source = this, Converter = new BooleanToVisibilityConverter() });
            header.Children.Add(changedMark);
        }

        private void BaseDocument_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Without Ctrl held the wheel event is left alone and the editor scrolls as usual.
            if (Keyboard.Modifiers != ModifierKeys.Control)
                return;

            // Change 0-1 == font size
            if (e.Delta > 0)
            {
                // Steps of 0.5 keep the size between 6.0 and 30: from 29.5 one step up reaches 30
                // and stops, and from 6.5 one step down reaches 6.0, which fails the >= 6.5 test.
                if(UISettings.Instance.FontSize < 30)
                    UISettings.Instance.FontSize += 0.5;
            }
            else if (e.Delta < 0)
                if(UISettings.Instance.FontSize >= 6.5)
                    UISettings.Instance.FontSize -= 0.5;
            // Marking the event handled stops the editor from also scrolling while Ctrl is held,
            // even when the size is already at a limit.
            e.Handled = true;
        }

        /// <summary>
        /// Subclasses call this once their editor exists; it must run before
        /// SetMultiPurposeBarVisibility, which uses the bar created here.
        /// </summary>
        protected virtual void InitializeTextEditor()
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            // The font size follows the setting that Ctrl+wheel and the Design pane change
            textEditor.SetBinding(FontSizeProperty, new System.Windows.Data.Binding("FontSize") { Source = UISettings.Instance });

            // Add outliner
            textEditor.TextArea.TextView.BackgroundRenderers.Add(MarkedLinesBackgroundRenderer);

            // Add the bar
            MultiPurposeBar = new MultiPurposeBarMargin(this);
            // The bar receives this document so it can call back into it.
            textEditor.TextArea.LeftMargins.Add(MultiPurposeBar);
        }

        /// <summary>
        /// Restores the project's remembered marks for this path; it should run after the text is
        /// loaded, because line numbers are checked against the current document.
        /// </summary>
        protected void DataLoaded()
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            // Just a little sanity check, because sometimes the project becomes null...
            if (ParentProject == null)
                return;

            IEnumerable<int> markedLines = ParentProject.GetMarkedLinesForDocument(GetDocumentPath());
            foreach (int line in markedLines)
            {
                // Line numbers are 1-based; a stored number outside the document, for example 40
                // when the file now has 30 lines, is skipped.
                if (line < 1 || line > textEditor.Document.LineCount)
                    continue;
                MarkedLinesBackgroundRenderer.MarkedLines.Add(textEditor.Document.GetLineByNumber(line));
            }
        }

        /// <summary>
        /// Makes this tab the workspace's current document whenever it is activated.
        /// </summary>
        private void BaseDocument_Activated(object sender, RoutedEventArgs e)
        {
            // When you click on the dock, the editor window sets the focus to the editor
            MainViewModel.Instance.Workspace.CurrentDocument = this;
        }

        /// <summary>
        /// Runs on every close request: with unsaved changes it asks Yes, No or Cancel; otherwise
        /// it clears the workspace's current document if it is this one and lets the subclass
        /// close.
        /// </summary>
        private async void BaseDocument_Closing(object sender, CancelSourceRoutedEventArgs e)
        {
            if (IsChanged)
            {
                // Notify?
                MessageBoxResult result = RequestDocumentSave(GetDocumentName());

                if (result == MessageBoxResult.No)
                {
                    // Discarding the changes closes straight away without saving.
                    CloseDocument();
                }
                else if (result == MessageBoxResult.Yes)
                {
                    // Cancel has to be set before the await, because the close decision is taken
                    // once the handler returns at its first await.
                    e.Cancel = true;
                    try
                    {
                        await SaveDocumentAsync();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("Error while saving the document, exception: " + ex.Message);
                        // On a failed save the window stays open and IsChanged stays true, so the
                        // user is asked again next time.
                        return;
                    }

                    IsChanged = false;
                    // Calling Close again fires Closing once more; with IsChanged now false it
                    // takes the else branch, which resets the current document and calls
                    // CloseDocument.
                    Close();
                }
                else
                {
                    // Cancel keeps the document open with its changes.
                    e.Cancel = true;
                } 
            }
            else
            {
                // Reset
                if (Equals(MainViewModel.Instance.Workspace.CurrentDocument, this))
                    MainViewModel.Instance.Workspace.CurrentDocument = null;

                // Tell the ViewModel to properly close the window
                CloseDocument();
            }
        }

        protected void header_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
                Close();
        }
        /// <summary>
        /// Splits the path so the watcher observes only this file name inside its directory and
        /// then starts raising events.
        /// </summary>
        protected void InitializeWatcher(string filePath)
        {
            Watcher.Path = Path.GetDirectoryName(filePath);
            Watcher.Filter = Path.GetFileName(filePath);
            Watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// PauseWatcher and RestartWatcher only toggle events and keep the path, so
        /// InitializeWatcher must have run before RestartWatcher.
        /// </summary>
        protected void PauseWatcher()
        {
            Watcher.EnableRaisingEvents = false;
        }

        protected void RestartWatcher()
        {
            Watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Offers a reload when the file was written from outside; either way the parent project is
        /// told that its contents changed.
        /// </summary>
        private void DocumentChangedExternally()
        {
            MessageBoxResult result = MessageBox.Show(string.Format("The document '{0}' has changed externally.\r\nDo you want to reload it?", GetDocumentName()), 
                                                      "Document changed",
                                                      MessageBoxButton.YesNo, 
                                                      MessageBoxImage.Warning);

            if(result == MessageBoxResult.Yes)
            {
                ReloadContent();
            }

            ParentProject.ContentsChanged();
        }

        #region Event handlers

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // The watcher is paused while the prompt is open, so further writes to the file do not
            // raise another prompt meanwhile.
            PauseWatcher();
            DocumentChangedExternally();
            RestartWatcher();
        }

        #endregion
        /// <summary>
        /// The base version only clears the unsaved mark; overrides that call it end with IsChanged
        /// false.
        /// </summary>
        public virtual void ReloadContent()
        {
            IsChanged = false;
        }
        /// <summary>
        /// Asks the user whether the unsaved changes should be saved.
        /// </summary>
        /// <param name="title">Caption of the message box</param>
        /// <returns>Yes, No or Cancel</returns>
        public MessageBoxResult RequestDocumentSave(string title = "Unsaved changes")
        {
            // Yes is the default button, so pressing Enter chooses to save.
            return MessageBox.Show("This document contains unsaved changes. \r\nDo you want to save the changes?", title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
        }

        /// <summary>
        /// SaveDocument runs on a thread-pool thread, so overrides execute off the UI thread when
        /// called through this method.
        /// </summary>
        public async Task SaveDocumentAsync()
        {
            await Task.Run(() => SaveDocument());
        }

        public virtual void SaveDocument()
        {
            // Override me
        }

        protected virtual void CloseDocument()
        {
            // Override me
        }

        /// <summary>
        /// Detaches the handlers and stops the watcher; ParentProject and the marker renderer
        /// become null, so marker methods need the editor and renderer set up again to work.
        /// </summary>
        public virtual void DisposeObject()
        {
            // Reset all events

            PropertyChanged = null;
            MarkedLinesBackgroundRenderer = null;
            Closing -= BaseDocument_Closing;

            // Close watcher
            Watcher.Changed -= Watcher_Changed;
            Watcher.EnableRaisingEvents = false;

            ParentProject = null;

            Activated -= BaseDocument_Activated;
        }
        // Notifies ItemSource of changes
        protected void PropertyChange([CallerMemberName]string name = null)
        {
            // Nothing is raised while no handler is attached, and DisposeObject removes all
            // handlers by setting the event to null.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #region Document Stuff
        /// <summary>
        /// The base returns an empty name and path; subclasses supply both for the header, prompts,
        /// marks and print titles.
        /// </summary>
        public virtual string GetDocumentName()
        {
            return "";
        }

        public virtual string GetDocumentPath()
        {
            return "";
        }

        /// <summary>
        /// The base has no editor, so every editor-based member below returns early or reports
        /// false or zero.
        /// </summary>
        public virtual TextEditor GetTextEditor()
        {
            return null;
        }

        public bool HasTextEditor()
        {
            return (GetTextEditor() != null);
        }

        /// <summary>
        /// The line is 1-based; passing -1 for both selection values selects the whole line,
        /// otherwise the two values are document offsets, not offsets within the line.
        /// </summary>
        public void JumpToLine(int line, int selectionStart, int selectionLength)
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            textEditor.ScrollToLine(line);

            if (selectionStart == -1 && selectionLength == -1)
            {
                // select the complete line
                int offset = textEditor.Document.GetOffset(line, 0);
                // The length from the line object leaves out the line delimiter, so the selection
                // ends at the last visible character.
                int length = textEditor.Document.GetLineByNumber(line).Length;

                textEditor.Select(offset, length);
            }
            else
            {
                // Select certain part
                textEditor.Select(selectionStart, selectionLength);
            }
        }

        public void JumpToVerticalOffset(double offset)
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            textEditor.ScrollToVerticalOffset(offset);
        }

        public double CurrentVerticalOffset
        {
            get
            {
                // Both this property and LineCount report 0 when there is no editor.
                if (GetTextEditor() == null)
                    return 0;

                return GetTextEditor().VerticalOffset;
            }
        }

        public int LineCount
        {
            get
            {
                if (GetTextEditor() == null)
                    return 0;

                return GetTextEditor().LineCount;
            }
        }

        public bool CanCopy()
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return false;

            return textEditor.SelectionLength > 0;
        }

        public bool CanCut()
        {
            return CanCopy();
        }

        /// <summary>
        /// Only checks that an editor exists; the clipboard content is not looked at.
        /// </summary>
        public bool CanPaste()
        {
            TextEditor textEditor = GetTextEditor();

            return (textEditor != null);
        }

        public bool CanUndo()
        {
            TextEditor textEditor = GetTextEditor();

            return (textEditor != null && textEditor.CanUndo);
        }

        public bool CanRedo()
        {
            TextEditor textEditor = GetTextEditor();

            return (textEditor != null && textEditor.CanRedo);
        }

        public void Copy()
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            textEditor.Copy();
        }

        public void Cut()
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            textEditor.Cut();
        }

        public void Paste()
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            textEditor.Paste();
        }

        public void Undo()
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            textEditor.Undo();
        }

        public void Redo()
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            textEditor.Redo();
        }

        /// <summary>
        /// Adds the caret's line to the marks or removes it, and mirrors the change into the
        /// project under this document's path so DataLoaded can restore it.
        /// </summary>
        public void ToggleMarkCurrentLine()
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            DocumentLine currentLine = textEditor.Document.GetLineByOffset(textEditor.CaretOffset);

            // The check compares DocumentLine objects as returned by the document for the caret
            // offset.
            if (MarkedLinesBackgroundRenderer.MarkedLines.Contains(currentLine))
            {
                // Remove from the list
                MarkedLinesBackgroundRenderer.MarkedLines.Remove(currentLine);

                // Remove from cache
                if (ParentProject != null)
                    ParentProject.UnregisterMarkedLine(GetDocumentPath(), currentLine.LineNumber);
            }
            else
            {
                MarkedLinesBackgroundRenderer.MarkedLines.Add(currentLine);

                // Add to cache
                if (ParentProject != null)
                    ParentProject.RegisterMarkedLine(GetDocumentPath(), currentLine.LineNumber);
            }

            // Ask the editor to redraw the text area
            textEditor.TextArea.TextView.Redraw();
        }

        /// <summary>
        /// Moves the caret to the start of the nearest marked line below the current one; there is
        /// no wrap-around.
        /// </summary>
        public void JumpToNextMarker()
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            if (MarkedLinesBackgroundRenderer.MarkedLines.Count <= 0)
                return;

            try
            {
                DocumentLine currentLine = textEditor.Document.GetLineByOffset(textEditor.CaretOffset);
                // If no mark lies below, Min runs on an empty sequence and throws
                // InvalidOperationException, which the catch only logs at debug level.
                var nextLineNumber = MarkedLinesBackgroundRenderer.MarkedLines.FindAll(d => d.LineNumber > currentLine.LineNumber).Min(d => d.LineNumber);

                textEditor.ScrollToLine(nextLineNumber);
                textEditor.CaretOffset = textEditor.Document.GetLineByNumber(nextLineNumber).Offset;
            }
            catch (Exception ex)
            {
                Logger.LogDebug("Can't jump to next marker, exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Mirror of JumpToNextMarker: the nearest mark above, and Max on an empty sequence throws
        /// when none lies above.
        /// </summary>
        public void JumpToPreviousMarker()
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            if (MarkedLinesBackgroundRenderer.MarkedLines.Count <= 0)
                return;

            try
            {
                DocumentLine currentLine = textEditor.Document.GetLineByOffset(textEditor.CaretOffset);
                var previousLineNumber = MarkedLinesBackgroundRenderer.MarkedLines.FindAll(d => d.LineNumber < currentLine.LineNumber).Max(d => d.LineNumber);

                textEditor.ScrollToLine(previousLineNumber);
                textEditor.CaretOffset = textEditor.Document.GetLineByNumber(previousLineNumber).Offset;
            }
            catch (Exception ex)
            {
                Logger.LogDebug("Can't jump to previous marker, exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Goes to the marked line with the smallest number, found first by number and then by
        /// looking up its line object.
        /// </summary>
        public void JumpToFirstMarker()
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            if (MarkedLinesBackgroundRenderer.MarkedLines.Count <= 0)
                return;

            try
            {
                var firstNumber = MarkedLinesBackgroundRenderer.MarkedLines.Min(l => l.LineNumber);
                var first = MarkedLinesBackgroundRenderer.MarkedLines.FirstOrDefault(l => l.LineNumber == firstNumber);

                if (first != null)
                {
                    textEditor.ScrollToLine(first.LineNumber);
                    textEditor.CaretOffset = textEditor.Document.GetLineByNumber(first.LineNumber).Offset;
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug("Can't jump to marker, exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Goes to the marked line with the largest number, found the same way as the first marker.
        /// </summary>
        public void JumpToLastMarker()
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            if (MarkedLinesBackgroundRenderer.MarkedLines.Count <= 0)
                return;

            try
            {
                if (MarkedLinesBackgroundRenderer.MarkedLines.Count <= 0)
                    return;

                var lastNumber = MarkedLinesBackgroundRenderer.MarkedLines.Max(l => l.LineNumber);
                var last = MarkedLinesBackgroundRenderer.MarkedLines.FirstOrDefault(l => l.LineNumber == lastNumber);

                if (last != null)
                {
                    textEditor.ScrollToLine(last.LineNumber);
                    textEditor.CaretOffset = textEditor.Document.GetLineByNumber(last.LineNumber).Offset;
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug("Can't jump to marker, exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the marks in the renderer and the project's stored marks for this path; with no
        /// editor nothing is cleared.
        /// </summary>
        public void ClearAllMarkers()
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            MarkedLinesBackgroundRenderer.MarkedLines.Clear();
            textEditor.TextArea.TextView.Redraw();

            if (ParentProject != null)
                ParentProject.ClearMarkedLines(GetDocumentPath());
        }

        /// <summary>
        /// The margins are in hundredths of an inch, so 40 on each side is 0.4 inch.
        /// </summary>
        private static readonly PageSettings PageSettings = new PageSettings
        {
            Margins = new Margins(40, 40, 40, 40)
        };

        /// <summary>
        /// Passes 0 as the start line: Skip(0 - 1) skips nothing and Take(LineCount + 1) simply
        /// takes every line, so the whole document is printed.
        /// </summary>
        public void PrintDocument()
        {
            TextEditor textEditor = GetTextEditor();

            if (textEditor == null)
                return;

            PrintRange(0, textEditor.LineCount, GetDocumentName());
        }

        /// <summary>
        /// Prints every line the selection touches, including partly selected ones.
        /// </summary>
        public void PrintSelection()
        {
            TextEditor textEditor = GetTextEditor();
            if (textEditor == null)
                return;

            int startLine = textEditor.Document.GetLineByOffset(textEditor.SelectionStart).LineNumber;
            int endLine = textEditor.Document.GetLineByOffset(textEditor.SelectionStart + textEditor.SelectionLength).LineNumber;

            PrintRange(startLine, endLine, GetDocumentName() + " - Selection");
        }

        protected void PrintRange(int startLine, int endLine, string title)
        {
            TextEditor textEditor = GetTextEditor();
            if (textEditor == null)
                return;

            TextDocument doc = textEditor.Document;
            // The highlighter is asked for as a service of the text area; when none is registered,
            // lines are printed without colours.
            var highlighter = textEditor.TextArea.GetService(typeof(IHighlighter)) as IHighlighter;

            int lineCount = endLine - startLine + 1;
            IEnumerable<DocumentLine> lines = doc.Lines.ToList().Skip(startLine - 1).Take(lineCount);

            Block block = ConvertLinesToBlock(lines, doc, highlighter);
            // A new FlowDocument is built from the copied runs, so the editor's own content is not
            // changed by printing.
            FlowDocument flowDocumentCopy = new FlowDocument(block);

            PrintFlowDocument(flowDocumentCopy, textEditor.FontFamily, textEditor.FontSize, title);
        }

        /// <summary>
        /// Prints a FlowDocument to the printer.
        /// </summary>
        private void PrintFlowDocument(FlowDocument document, System.Windows.Media.FontFamily fontFamily, double fontSize, string title)
        {
            // The default printer is loaded only once; if that fails, an error is logged and
            // nothing is printed.
            if (PrintQueue == null)
            {
                // Default printer
                try
                {
                    PrintQueue = LocalPrintServer.GetDefaultPrintQueue();
                    PrintTicket = PrintQueue.DefaultPrintTicket;
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error while getting the default printer, exception: " + ex.Message);
                    Logger.LogError("Something is wrong with your printer/printing setup. You won't be able to print anything.");
                    return;
                }
            }

            // The column width is set to the printable width so the text is laid out in one
            // column.
            document.ColumnWidth = PageSettings.PrintableArea.Width;
            // Height and width come from the ticket's media size and are swapped when the page
            // settings are in landscape.
            document.PageHeight = PageSettings.Landscape
                                      ? (int)PrintTicket.PageMediaSize.Width.Value
                                      : (int)PrintTicket.PageMediaSize.Height.Value;
            document.PageWidth = PageSettings.Landscape
                                     ? (int)PrintTicket.PageMediaSize.Height.Value
                                     : (int)PrintTicket.PageMediaSize.Width.Value;
            // The margins become page padding in WPF units through ConvertPageMarginsToThickness.
            document.PagePadding = ConvertPageMarginsToThickness(PageSettings.Margins);
            document.FontFamily = fontFamily;
            document.FontSize = fontSize;

            // wrap the printer->printer document:
            DocumentPaginatorWrapper pag = new DocumentPaginatorWrapper(
                ((IDocumentPaginatorSource)document).DocumentPaginator, 
                PageSettings,
                PrintTicket,
                fontFamily)
            {
                Title = title
            };

            PrintDialog dlg = new PrintDialog
            {
                PrintQueue = PrintQueue,
                PrintTicket = PrintTicket
            };
            dlg.PrintQueue.DefaultPrintTicket.PageOrientation = PrintTicket.PageOrientation;

            if (PageSettings.Landscape)
                PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;

            // A cancelled dialog returns without printing and keeps the stored queue and ticket.
            if (!dlg.ShowDialog().GetValueOrDefault())
                return;

            // The user's printer and ticket choices are stored in the static fields, so the next
            // print starts from them.
            PrintQueue = dlg.PrintQueue;
            PrintTicket = dlg.PrintTicket;

            dlg.PrintDocument(pag, "DALSAFEN: " + title);
        }

        /// <summary>
        /// Converts display lines to a Block (usually a Section)
        /// </summary>
        private static Block ConvertLinesToBlock(IEnumerable<DocumentLine> lines, TextDocument document, IHighlighter highlighter)
        {
            var p = new Paragraph();
            foreach (DocumentLine line in lines)
            {
                int lineNumber = line.LineNumber;
                var builder = new HighlightedInlineBuilder(document.GetText(line));
                if (highlighter != null)
                {
                    // The highlighter works with document-wide offsets, while the builder works
                    // with offsets inside the line's text.
                    HighlightedLine highlightedLine = highlighter.HighlightLine(lineNumber);
                    // Change the colors of the run according to the highlighting
                    int highlightingOffset = line.Offset;
                    foreach (HighlightedSection section in highlightedLine.Sections)
                    {
                        // A line starting at offset 120 with a section at 125 of length 4 colours
                        // the characters 5 to 8 of that line.
                        builder.SetHighlighting(section.Offset - highlightingOffset,
                                                section.Length,
                                                section.Color);
                    }
                }
                // CreateRuns turns the text and its coloured ranges into runs for the paragraph.
                p.Inlines.AddRange(builder.CreateRuns());

                p.Inlines.Add(new LineBreak());
            }
            return p;
        }

        private static Thickness ConvertPageMarginsToThickness(Margins margins)
        {
            return new Thickness
            {
                Left = ConvertToPx(margins.Left),
                Top = ConvertToPx(margins.Top),
                Right = ConvertToPx(margins.Right),
                Bottom = ConvertToPx(margins.Bottom)
            };
        }

        /// <summary>
        /// Multiplying hundredths of an inch by 0.96 gives WPF units of 1/96 inch: 40 becomes 38.4.
        /// </summary>
        private static double ConvertToPx(double inch)
        {
            return inch * 0.96; // give or take :P
        }
        #endregion
        #region Multi purpose bar
        protected void SetMultiPurposeBarVisibility(bool visible)
        {
            // Needs InitializeTextEditor to have created the bar first; Collapsed removes the bar
            // from the margin layout.
            MultiPurposeBar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The base returns null; subclasses return the list of element ids allowed on the bar.
        /// </summary>
        public virtual List<int> GetAllowedNewBarElements()
        {
            return null;
        }
        #endregion
    }
}
