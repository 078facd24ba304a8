/*
 * Hosts an AvalonEdit XML editor for one M10 file view model, adding XML highlighting, folding,
 * unknown-data greying or hiding and a wavy error underline at construction. Each edit marks the
 * document changed, re-collapses unknown lines, refreshes foldings and starts or resets a
 * syntax-check timeout. When the timeout fires, the check runs on the dispatcher and error-free
 * text is pushed to the view model. Hovering a line that has errors shows them in a tooltip.
 * Saving pauses the file watcher around the write, and reloading reads the file off the UI thread
 * before putting its content back into the editor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DevComponents.WpfRibbon;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Folding;
using LogFramework;
using M10Framework;
using M10Structure2;
using Utilities;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Windows.Documents.Base;
using DALSAFEN.Windows.Documents.Interfaces;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.M10
{
    /// <summary>
    /// Interaction logic for M10Document.xaml
    /// </summary>
    public sealed partial class M10Document : BaseDocument, ISupportsFolding
    {
        public M10FileViewModel M10FileViewModel { get; private set; }

        FoldingManager FoldingManager;
        XmlFoldingStrategy FoldingStrategy;
        SuperToolTip SyntaxErrorToolTip;
        /// <summary>
        /// Null or empty while no delayed syntax check is pending; otherwise it holds the
        /// TimeoutHelper token, so later edits reset that timer instead of registering a second
        /// one.
        /// </summary>
        string SyntaxTimeoutToken;

        public ObservableCollection<M10XmlError> XmlErrors
        {
            get { return _XmlErrors; }
            // UpdateSyntaxErrors replaces the whole collection rather than editing it, so this
            // notification is what tells bindings about a new error list.
            private set { _XmlErrors = value; PropertyChange("XmlErrors"); }
        }

        HighlightXMLErrors XmlErrorHighlighter;

        private ObservableCollection<M10XmlError> _XmlErrors;

        private MainViewModel MainViewModel { get; set; }

        public M10Document(MainViewModel mainViewModel, M10FileViewModel viewModel, TenProjectViewModel parentProject)
        {
            // The view model is linked to this document and the watcher is set up before
            // InitializeComponent creates textEditor, and InitializeTextEditor needs both the
            // editor and the view model's content.
            MainViewModel = mainViewModel;
            ParentProject = parentProject;

            M10FileViewModel = viewModel;
            M10FileViewModel.ParentDocument = this;
            InitializeWatcher(M10FileViewModel.Path);

            InitializeComponent();

            InitializeTextEditor();
            InitializeToolTips();

            DataLoaded();
        }

        protected override void InitializeTextEditor()
        {
            base.InitializeTextEditor();

            // Created before the highlighter and handlers are attached, so XmlErrors is never null
            // before the first syntax check replaces it.
            XmlErrors = new ObservableCollection<M10XmlError>();

            textEditor.SyntaxHighlighting =
                    ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance.GetDefinition("XML");

            // The text is loaded before TextChanged is subscribed below, so filling the editor
            // neither marks the document changed nor starts a syntax timeout.
            textEditor.Text = M10FileViewModel.FileContent;

            textEditor.TextArea.TextView.LineTransformers.Add(new GreyOutUnknownDataLineTransformer(textEditor.Document));

            // The element generator is added only if the setting is on when the document opens,
            // while HideUnknownLines reads the setting again on every call.
            if (AppSettings.EditorSettings.Instance.HideUnknownM10Parts)
            {
                var generator = new HideUnknownDataElementGenerator();
                textEditor.TextArea.TextView.ElementGenerators.Add(generator);
            }
            
            // Foldings must be installed and computed here, because FoldAllProperties and
            // FoldUnknownStuff below act on FoldingManager.AllFoldings.
            FoldingManager = FoldingManager.Install(textEditor.TextArea);
            FoldingStrategy = new XmlFoldingStrategy() { ShowAttributesWhenFolded = true };
            FoldingStrategy.UpdateFoldings(FoldingManager, textEditor.Document);

            var resourceBrush = TryFindResource("WavyBrush") as VisualBrush;
            // The underline is drawn only if the WavyBrush resource resolves; without it, errors
            // are still collected and shown on hover.
            if (resourceBrush != null)
            {
                XmlErrorHighlighter = new HighlightXMLErrors(resourceBrush, this);
                textEditor.TextArea.TextView.LineTransformers.Add(XmlErrorHighlighter);
            }
            

            textEditor.TextArea.SelectionChanged += new EventHandler(TextArea_SelectionChanged);
            textEditor.TextArea.KeyUp += TextArea_KeyUp;
            textEditor.TextChanged += textEditor_TextChanged;
            textEditor.MouseHover += textEditor_MouseHover;
            textEditor.MouseHoverStopped += textEditor_MouseHoverStopped;

            // For an empty file, caret placement and folding are skipped; Select(1, 0) puts the
            // caret at offset 1 with an empty selection.
            if (textEditor.Text.Length > 0)
            {
                textEditor.Select(1, 0);
                FoldAllProperties();
                FoldUnknownStuff();
            }

            HideUnknownLines();

            // Runs the first check straight away, so errors show before any edit.
            UpdateSyntaxErrors();
        }
            
        void InitializeToolTips()
        {
            SyntaxErrorToolTip = new SuperToolTip { Header = "Syntax errors", Footer = "Error format: [<line>]: <Message>" };
        }

        void textEditor_TextChanged(object sender, EventArgs e)
        {
            IsChanged = true;

            HideUnknownLines();

            FoldingStrategy.UpdateFoldings(FoldingManager,textEditor.Document);

            // Only the first edit in a burst registers a timeout, and each later edit resets it.
            // The check therefore runs once, 600 after the last keystroke.
            if (string.IsNullOrEmpty(SyntaxTimeoutToken))
            {
                // The callback goes through the dispatcher because it reads and writes the editor
                // and XmlErrors.
                SyntaxTimeoutToken = Utilities.TimeoutHelper.RegisterTimeOut(600, () => this.Dispatcher.Invoke(new Action(() =>
                {
                    // The document may have been closed before the timeout fired.
                    if (M10FileViewModel == null)
                        return;

                    UpdateSyntaxErrors();

                    // The view model only receives text that passed the syntax check; while errors
                    // remain it keeps the last such text until a save hands it the editor's text.
                    if (XmlErrors.Count == 0)
                    {
                        M10FileViewModel.FileContent = textEditor.Text;
                    }

                    // Redraws so the error line transformer repaints against the new XmlErrors.
                    textEditor.TextArea.TextView.Redraw();

                    // Clearing the token lets the next edit register a fresh timeout.
                    SyntaxTimeoutToken = "";
                })));
            }
            else
            {
                Utilities.TimeoutHelper.ResetTimeOut(SyntaxTimeoutToken);
            }
        }

        void TextArea_KeyUp(object sender, KeyEventArgs e)
        {
            // Keystrokes and selection changes can change which workspace commands apply, so both
            // handlers ask the workspace to re-evaluate them.
            MainViewModel.Workspace.UpdateCommands();
        }

        void TextArea_SelectionChanged(object sender, EventArgs e)
        {
            MainViewModel.Workspace.UpdateCommands();
        }

        void textEditor_MouseHoverStopped(object sender, MouseEventArgs e)
        {
            SyntaxErrorToolTip.IsOpen = false;
        }

        void textEditor_MouseHover(object sender, MouseEventArgs e)
        {
            Point pos = e.GetPosition(textEditor);
            if (HandleM10SyntaxHover(pos))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Maps the mouse point to a document position, then to a line number, and shows that
        /// line's errors in the tooltip. It returns false over empty space or on lines without
        /// errors, which leaves the hover event unhandled.
        /// </summary>
        bool HandleM10SyntaxHover(Point point)
        {
            TextViewPosition? position = textEditor.GetPositionFromPoint(point);
            if (position == null) return false;

            ICSharpCode.AvalonEdit.Document.DocumentLine line = textEditor.Document.GetLineByOffset(textEditor.Document.GetOffset(position.Value.Location));
            if (line == null) return false;

            int nLine = line.LineNumber;

            List<M10XmlError> lineErrors = XmlErrors.Where(e => e.LineNumber == nLine).ToList();
            if (!lineErrors.Any()) return false;

            var lineErrorsString = lineErrors.Aggregate("", (current, error) => current + (error + "\r\n"));
            SyntaxErrorToolTip.Content = lineErrorsString.Trim();
            SyntaxErrorToolTip.IsOpen = true;
            return true;

        }
        void UpdateSyntaxErrors()
        {
            XmlErrors = new ObservableCollection<M10XmlError>(M10SyntaxChecker.CheckSyntax(textEditor.Text));
        }

        /// <summary>
        /// Each line's trimmed text is tested against the UnwantedNodes prefixes, and a matching
        /// line is collapsed by itself. This runs on every edit over the whole document and only
        /// collapses lines, never expands them.
        /// </summary>
        private void HideUnknownLines()
        {
            if (AppSettings.EditorSettings.Instance.HideUnknownM10Parts)
            {
                foreach (var line in textEditor.Document.Lines)
                {
                    var lineText = textEditor.Document.GetText(line).Trim();
                    if (
                        HideUnknownDataElementGenerator.UnwantedNodes.Any(s => lineText.StartsWith(s)))
                    {
                        textEditor.TextArea.TextView.CollapseLines(line, line);
                    }
                }
            }
        }

        /// <summary>
        /// Folds every folding whose title starts with type, or every folding when type is empty,
        /// but never one titled exactly "m10". A fold that throws is logged and skipped so the
        /// others still fold, and the foldings are recomputed afterwards.
        /// </summary>
        private void FoldAllXml(string type = "")
        {
            try
            {
                textEditor.BeginChange();
                foreach (var fold in FoldingManager.AllFoldings)
                {
                    try
                    {

                        if (string.IsNullOrEmpty(type) || fold.Title.StartsWith(type))
                        {
                            if (fold.Title != "m10") fold.IsFolded = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Couldn't fold single line, error: " + e.Message);
                    }
                }

                textEditor.EndChange();
                FoldingStrategy.UpdateFoldings(FoldingManager, textEditor.Document);
            }
            catch (Exception e)
            {
                Logger.LogError("FoldAllXml failed, error: " + e.Message);
            }
        }

        public void FoldAllProperties()
        {
            // Makes one pass per prefix, so both kinds of element end up folded.
            FoldAllXml("<Properties");
            FoldAllXml("<CustomProperties");
        }
        private void FoldUnknownStuff()
        {
            FoldAllXml("<Container");
            FoldAllXml("<Array");
        }
        /// <summary>
        /// Unfolds every folding with the same per-fold logging and recompute as FoldAllXml.
        /// </summary>
        void UnfoldAllXml()
        {
            try
            {
                textEditor.BeginChange();
                
                foreach (var fold in FoldingManager.AllFoldings)
                {
                    try
                    {
                        fold.IsFolded = false;
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Couldn't unfold single line, error: " + e.Message);
                    }
                }

                textEditor.EndChange();
                FoldingStrategy.UpdateFoldings(FoldingManager, textEditor.Document);
            }
            catch (Exception e)
            {
                Logger.LogError("UnfoldAllXml failed, error: " + e.Message);
            }
        }

        public override string GetDocumentName()
        {
            return M10FileViewModel.Name;
        }

        public override string GetDocumentPath()
        {
            return M10FileViewModel.Path;
        }

        public override TextEditor GetTextEditor()
        {
            return textEditor;
        }

        /// <summary>
        /// ReloadFile runs on the thread pool. Assigning Text afterwards raises TextChanged, which
        /// marks the document changed and schedules a syntax check before base.ReloadContent runs.
        /// </summary>
        public override async void ReloadContent()
        {
            await Task.Run(() => M10FileViewModel.ReloadFile());

            Dispatcher.Invoke((Action)(() =>
            {
                textEditor.Text = M10FileViewModel.FileContent;
            }));
            
            base.ReloadContent();
        }

        public override void SaveDocument()
        {
            if (ParentProject != null)
                ParentProject.ContentsChanged();
            // The file is written between PauseWatcher and RestartWatcher, and IsChanged is
            // cleared only after SaveFileTo returns.
            PauseWatcher();
            // The editor's text is saved, whether or not the delayed syntax check has passed it on.
            Dispatcher.Invoke(new Action(() => M10FileViewModel.FileContent = textEditor.Text));
            M10FileViewModel.SaveFileTo(M10FileViewModel.Path);
            IsChanged = false;
            RestartWatcher();
        }

        protected override void CloseDocument()
        {
            // Unlinks the view model from this document and drops the workspace's reference to it.
            M10FileViewModel.ParentDocument = null;
            MainViewModel.Workspace.RemoveDocumentReference(this);
        }

        public override void DisposeObject()
        {
            base.DisposeObject();
            // Once the view model is null, a syntax timeout that is still pending returns early
            // instead of using it.
            M10FileViewModel = null;
            textEditor.TextArea.KeyUp -= TextArea_KeyUp;
        }

        /// <summary>
        /// ISupportsFolding entry points that fold or unfold everything except the "m10" folding.
        /// </summary>
        public void FoldAll()
        {
            FoldAllXml();
        }

        public void UnfoldAll()
        {
            UnfoldAllXml();
        }
    }
}
