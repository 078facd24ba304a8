/*
 * Shows one XML file in an AvalonEdit editor, keeps the editor text and the file view model in
 * step, keeps XML folds current, and lists the color brushes found in each line on the
 * multi-purpose bar. Holding Ctrl while moving the mouse over an "@type/name" resource reference
 * highlights it and shows a hand cursor. A left click then looks the reference up in the APK
 * project's resource manager, opens the file that defines it and jumps to its line. The fields
 * IsMouseOverReference and MouseReferenceText are set by the mouse-move handler, read by the
 * mouse-up handler and cleared by MouseLeaveReference. Hover handlers show a string preview or a
 * PNG preview in a tooltip, and saving pauses the file watcher around the write.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Rendering;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject.Resources;
using DALSAFEN.Windows.Documents.Base;
using DALSAFEN.Windows.Documents.Base.MultiPurposeBar;
using DALSAFEN.Windows.Documents.Base.MultiPurposeBar.BarElements;
using DALSAFEN.Windows.Documents.Interfaces;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.XML
{
    /// <summary>
    /// Interaction logic for XmlDocument.xaml
    /// </summary>
    public sealed partial class XmlDocument : BaseDocument, ISupportsFolding
    {

        // Folding
        FoldingManager FoldingManager;
        /// <summary>
        /// The manager is installed on the text area in InitializeTextEditor, and the strategy
        /// recomputes the folds after every edit and after FoldAll or UnfoldAll.
        /// </summary>
        XmlFoldingStrategy FoldingStrategy;

        // Mouse hover stuff
        ImageToolTip ImageToolTip;
        /// <summary>
        /// Both tooltips are created in InitializeToolTips, opened by textEditor_MouseHover and
        /// closed together by textEditor_MouseHoverStopped.
        /// </summary>
        StringToolTip StringToolTip;

        // MouseOverReference
        bool IsMouseOverReference;
        /// <summary>
        /// The line transformer that draws the Ctrl-hover highlight; its flag, line and offset
        /// range take effect only after the text view is redrawn.
        /// </summary>
        JumpToHighlightingLineTransformer JumpToHighlighting;
        string MouseReferenceText;

        private MainViewModel MainViewModel { get; set; }

        public XmlFileViewModel XmlFileViewModel { get; private set; }

        /// <summary>
        /// The view model gets a back-reference to this document and its TextChanged event is
        /// hooked before the UI is built. InitializeComponent must run before InitializeTextEditor,
        /// because the editor control it configures comes from the XAML.
        /// </summary>
        public XmlDocument(MainViewModel mainViewModel, XmlFileViewModel xmlFileViewModel, TenProjectViewModel parentProject)
        {
            this.MainViewModel = mainViewModel;
            this.ParentProject = parentProject;

            this.XmlFileViewModel = xmlFileViewModel;
            this.XmlFileViewModel.ParentDocument = this;
            this.XmlFileViewModel.TextChanged += XmlFileViewModel_TextChanged;

            // Starts watching the file's path on disk.
            InitializeWatcher(this.XmlFileViewModel.Path);

            this.InitializeComponent();

            InitializeTextEditor();
            InitializeToolTips();
            DataLoaded();
        }

        protected override void InitializeTextEditor()
        {
            base.InitializeTextEditor();

            // The text is assigned before textEditor_TextChanged is subscribed, so loading the
            // content does not write it straight back into FileContent.
            this.textEditor.Text = this.XmlFileViewModel.FileContent;
            this.textEditor.TextChanged += this.textEditor_TextChanged;
            this.textEditor.TextArea.SelectionChanged += this.TextArea_SelectionChanged;

            this.textEditor.TextArea.TextView.MouseMove += this.TextView_MouseMove;
            this.textEditor.TextArea.PreviewMouseUp += this.TextArea_PreviewMouseUp;
            this.textEditor.Loaded += this.textEditor_Loaded;

            // Line transformers run in the order they are added, so the color transformer runs
            // first and the jump highlight runs after it.
            this.textEditor.TextArea.TextView.LineTransformers.Add(new ColorsXmlLineTransformer(ParentProject));

            this.JumpToHighlighting = new JumpToHighlightingLineTransformer();
            this.textEditor.TextArea.TextView.LineTransformers.Add(this.JumpToHighlighting);

            this.textEditor.SyntaxHighlighting = ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance.GetDefinition("XML");
            this.FoldingManager = FoldingManager.Install(this.textEditor.TextArea);
            this.FoldingStrategy = new XmlFoldingStrategy();
            // Computes the first folds from the content that was just loaded.
            this.FoldingStrategy.UpdateFoldings(this.FoldingManager, this.textEditor.Document);

            // Puts the caret at offset 1 with an empty selection, but only when the text has more
            // than one character.
            if (this.textEditor.Text.Length > 1) this.textEditor.Select(1, 0);
        }

        void InitializeToolTips()
        {
            this.ImageToolTip = new ImageToolTip();
            this.StringToolTip = new StringToolTip();

            this.ImageToolTip.Header = "Image preview";
            this.ImageToolTip.Footer = "[Ctrl] + Left click opens the source image.";

            this.StringToolTip.Header = "String reference";
            this.StringToolTip.Footer = "[Ctrl] + Left click jumps to the source file.";
        }

        private void textEditor_Loaded(object sender, RoutedEventArgs e)
        {
            SearchXmlBarElements();
        }

        /// <summary>
        /// Runs synchronously on the UI thread, so it can also be called from the view model's
        /// event. It rebuilds the bar from scratch by scanning every document line for color
        /// brushes.
        /// </summary>
        void SearchXmlBarElements()
        {
            this.Dispatcher.Invoke(() =>
            {
                // Visual lines are built first if they are stale, before the brush search walks
                // the document.
                if (!textEditor.TextArea.TextView.VisualLinesValid )textEditor.TextArea.TextView.EnsureVisualLines();

                MultiPurposeBar.ClearElements();
                
                foreach (var line in textEditor.Document.Lines)
                {
                    var lineElements = ColorsXmlLineTransformer.TryFindBrushesInLine(line, ParentProject as ApkProjectViewModel, textEditor.Document);
                    foreach (var colorBrush in lineElements)
                    {
                        MultiPurposeBar.RegisterElement(new XmlColorBrushBarElement(this, line.LineNumber, colorBrush.StartOffset, colorBrush.EndOffset, colorBrush.Brush, colorBrush.OriginalText), false);
                    }
                    // Redraw is called inside the loop, once for each line.
                    MultiPurposeBar.Redraw();
                }
            });
        }

        /// <summary>
        /// A selection change can change which workspace commands apply, so they are refreshed.
        /// </summary>
        void TextArea_SelectionChanged(object sender, EventArgs e)
        {
            this.MainViewModel.Workspace.UpdateCommands();
        }

        void textEditor_TextChanged(object sender, EventArgs e)
        {
            // Each edit copies the whole editor text into the view model, then rebuilds the folds
            // and refreshes the commands.
            this.XmlFileViewModel.FileContent = this.textEditor.Text;
            this.FoldingStrategy.UpdateFoldings(this.FoldingManager, this.textEditor.Document);
            this.MainViewModel.Workspace.UpdateCommands();
        }

        async void TextArea_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseOverReference && !String.IsNullOrEmpty(MouseReferenceText) && e.ChangedButton == MouseButton.Left)
            {
                if (!(ParentProject is ApkProjectViewModel)) return;
                var apk = this.ParentProject as ApkProjectViewModel;

                var parts = this.MouseReferenceText.Split(new String[] {"/"}, StringSplitOptions.RemoveEmptyEntries);
                var type = parts.First();
                var name = parts.Last();

                if (type.StartsWith("@")) type = type.Substring(1);
                // A leading "*" after the "@" is also dropped, so "@*color/x" resolves as type
                // "color".
                if (type.StartsWith("*")) type = type.Substring(1);

                // Stays null for an unknown type, so the check further down ends the click without
                // opening anything.
                ResourceObject resourceObject = null;

                switch (type)
                {
                    case "array":
                        var arrayResources = apk.ResourceManager.ArrayResources;
                        if (!arrayResources.ContainsKey(name)) return;
                        resourceObject = arrayResources[name];
                        break;

                    case "bool":
                        var boolResources = apk.ResourceManager.BoolResources;
                        if (!boolResources.ContainsKey(name)) return;
                        resourceObject = boolResources[name];
                        break;

                    case "color":
                        var colorResources = apk.ResourceManager.ColorResources;
                        if (!colorResources.ContainsKey(name)) return;
                        resourceObject = colorResources[name];
                        break;

                    case "dimen":
                        var dimensionResources = apk.ResourceManager.DimensionResources;
                        if (!dimensionResources.ContainsKey(name)) return;
                        resourceObject = dimensionResources[name];
                        break;

                    case "drawable":
                        var drawableResources = apk.ResourceManager.DrawableResources;
                        if (!drawableResources.ContainsKey(name)) return;
                        // Drawables map one name to a list of entries, and only the first entry is
                        // opened.
                        resourceObject = drawableResources[name][0];
                        break;

                    case "integer":
                        var integerResources = apk.ResourceManager.IntegerResources;
                        if (!integerResources.ContainsKey(name)) return;
                        resourceObject = integerResources[name];
                        break;

                    case "string":
                        var stringResources = apk.ResourceManager.StringResources;
                        if (!stringResources.ContainsKey(name)) return;
                        resourceObject = stringResources[name];
                        break;

                    default:
                        LogFramework.Logger.LogWarning("Found unknown reference type: " + type);
                        break;

                }

                if (resourceObject == null) return;

                // The resource's file path is made relative to the project's DataPath, because the
                // data folder contents are looked up by that relative path.
                var filePath = Utilities.FileSystem.GetRelativePath(ParentProject.DataPath, resourceObject.FilePath);
                var document = await MainViewModel.Workspace.OpenSolutionItem(ParentProject.DataFolderContents.GetFileViewModelFromPath(filePath));
                if (document == null) return;

                // A line number of -1 means no line is known, so the document is only opened and
                // no jump is made.
                if (resourceObject.LineNumber != -1)
                {
                    document.JumpToLine(resourceObject.LineNumber, -1, -1);
                }

                // Clears the highlight and marks the event handled, so no later handler processes
                // this mouse-up.
                this.MouseLeaveReference();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Works only while Ctrl is the sole modifier, because the check is equality and not a flag
        /// test. It finds the reference under the cursor on the current line and arms it for a
        /// click.
        /// </summary>
        void TextView_MouseMove(object sender, MouseEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                var lPoint = e.GetPosition(this.textEditor);

                var lTextViewPosition = this.textEditor.GetPositionFromPoint(lPoint);
                // The point lies outside any text position, so any active highlight is cleared.
                if (!lTextViewPosition.HasValue)
                {
                    MouseLeaveReference();
                    e.Handled = true;
                    return;
                }

                var lIntOffset = this.textEditor.Document.GetOffset(lTextViewPosition.Value.Location);
                var lLine = this.textEditor.Document.GetLineByOffset(lIntOffset);
                var lLineText = this.textEditor.Document.GetText(lLine);

                // Matches "@", then characters other than '<' or '"', then "/", then more such
                // characters, stopping just before a '"' or '<' without taking it. In
                // android:text="@string/hi" it matches "@string/hi".
                var lRegex = new Regex(@"@[^<\""]*/[^<\""]*((?=\"")|(?=<))");

                if (lRegex.IsMatch(lLineText))
                {
                    var collection = lRegex.Matches(lLineText);

                    foreach (Match match in collection)
                    {
                        // The range is inclusive at both ends, so the caret position just after
                        // the last character still counts. With a line offset of 100, a match
                        // index of 10 and a length of 10, offsets 110 to 120 hit.
                        if (lLine.Offset + match.Index <= lIntOffset && lIntOffset <= lLine.Offset + match.Index + match.Length)
                        {
                            JumpToHighlighting.IsEnabled = true;
                            JumpToHighlighting.LineNumber = lLine.LineNumber;
                            JumpToHighlighting.StartOffset = lLine.Offset + match.Index;
                            JumpToHighlighting.EndOffset = lLine.Offset + match.Index + match.Length;

                            IsMouseOverReference = true;
                            this.MouseReferenceText = lLineText.Substring(match.Index, match.Length);

                            Utilities.MouseHelper.SetCursor(Cursors.Hand);

                            this.textEditor.TextArea.TextView.Redraw();
                            return;
                        }
                        // Each match that does not contain the cursor clears the state before the
                        // next match is tried, so a later match on the same line can still arm the
                        // reference.
                        MouseLeaveReference();
                        e.Handled = true;

                    }
                    e.Handled = true;
                }
                else if (IsMouseOverReference)
                {
                    MouseLeaveReference();
                    e.Handled = true;
                }
            }
            else if(IsMouseOverReference)
            {
                // Releasing Ctrl clears the reference on the next mouse move.
                MouseLeaveReference();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Resets everything the mouse-move handler set. The line number is set to -1 alongside the
        /// flag, and the redraw removes the highlight that was drawn.
        /// </summary>
        void MouseLeaveReference()
        {
            this.JumpToHighlighting.IsEnabled = false;
            this.JumpToHighlighting.LineNumber = -1;
            this.IsMouseOverReference = false;
            this.MouseReferenceText = null;

            Utilities.MouseHelper.ResetCursorOverride();

            this.textEditor.TextArea.TextView.Redraw();
        }

        /// <summary>
        /// Uses the same regular expression and range test as the mouse-move handler, but only
        /// "string" and "drawable" references open a tooltip. Unlike the click handler, only a
        /// leading "@" is stripped.
        /// </summary>
        void textEditor_MouseHover(object sender, MouseEventArgs e)
        {
            var lPoint = e.GetPosition(this.textEditor);

            var lTextViewPosition = this.textEditor.GetPositionFromPoint(lPoint);
            if (!lTextViewPosition.HasValue) return;

            var lIntOffset = this.textEditor.Document.GetOffset(lTextViewPosition.Value.Location);
            var lLine = this.textEditor.Document.GetLineByOffset(lIntOffset);
            var lLineText = this.textEditor.Document.GetText(lLine);

            var lRegex = new Regex(@"@[^<\""]*/[^<\""]*((?=\"")|(?=<))");

            if (lRegex.IsMatch(lLineText))
            {
                if (!(ParentProject is ApkProjectViewModel)) return;
                var apk = this.ParentProject as ApkProjectViewModel;


                var collection = lRegex.Matches(lLineText);

                foreach (Match match in collection)
                {
                    if (lLine.Offset + match.Index <= lIntOffset && lIntOffset <= lLine.Offset + match.Index + match.Length)
                    {
                        var matchText = lLineText.Substring(match.Index, match.Length);
                        var parts = matchText.Split(new String[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                        
                        var type = parts.First();
                        var name = parts.Last();

                        if (type.StartsWith("@")) type = type.Substring(1);

                        switch (type)
                        {
                            case "string":
                                var stringResources = apk.ResourceManager.StringResources;
                                if (!stringResources.ContainsKey(name)) return;
                                StringToolTip.Text = stringResources[name].Content;
                                this.StringToolTip.IsOpen = true;
                                break;

                            case "drawable":
                                var drawableResources = apk.ResourceManager.DrawableResources;
                                if (!drawableResources.ContainsKey(name)) return;

                                // Takes the first drawable entry for the name, and the preview
                                // opens only when that entry's file extension is exactly ".png".
                                var path = drawableResources[name].First().FilePath;

                                if (Path.GetExtension(path) != ".png") return;

                                this.ImageToolTip.ImagePath = path;
                                this.ImageToolTip.IsOpen = true;
                                break;
                        }

                        // Stops after the first match that contains the cursor, whether or not a
                        // tooltip was opened.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Closes both tooltips, because either one may be open.
        /// </summary>
        void textEditor_MouseHoverStopped(object sender, MouseEventArgs e)
        {
            this.ImageToolTip.IsOpen = false;
            this.StringToolTip.IsOpen = false;
        }

        #region Events
        /// <summary>
        /// Content changed through the view model marks the document as unsaved and rebuilds the
        /// bar's brush elements.
        /// </summary>
        void XmlFileViewModel_TextChanged()
        {
            this.IsChanged = true;
            SearchXmlBarElements();
        }
        #endregion

        /// <summary>
        /// The file is reread on a thread-pool thread, and the editor text is then set on the UI
        /// thread. Setting Text raises textEditor_TextChanged, which writes the content back into
        /// the view model and rebuilds the folds before the base reload runs.
        /// </summary>
        public async override void ReloadContent()
        {
            await Task.Run(()=>this.XmlFileViewModel.ReloadFile());
            Dispatcher.Invoke(() =>
                {
                    this.textEditor.Text = this.XmlFileViewModel.FileContent;
                });

            base.ReloadContent();
        }

        public override string GetDocumentName()
        {
            return this.XmlFileViewModel.Name;
        }

        public override string GetDocumentPath()
        {
            return this.XmlFileViewModel.Path;
        }

        public override TextEditor GetTextEditor()
        {
            return this.textEditor;
        }

        #region Overrides
        /// <summary>
        /// Undoes what the constructor wired up: the event subscription, the view model's
        /// back-reference and the workspace's reference to this document.
        /// </summary>
        protected override void CloseDocument()
        {
            this.XmlFileViewModel.TextChanged -= XmlFileViewModel_TextChanged;
            this.XmlFileViewModel.ParentDocument = null;
            this.MainViewModel.Workspace.RemoveDocumentReference(this);
        }

        /// <summary>
        /// The project is notified before the write. The watcher is paused for the write and
        /// restarted afterwards, and IsChanged is cleared only once SaveFileTo has returned.
        /// </summary>
        public override void SaveDocument()
        {
            if (this.ParentProject != null)
            {
                this.ParentProject.ContentsChanged();
            }

            PauseWatcher();

            this.XmlFileViewModel.SaveFileTo(this.XmlFileViewModel.Path);
            this.IsChanged = false;

            RestartWatcher();
        }
        #endregion


        #region Folding
        /// <summary>
        /// Folds every current fold inside one BeginChange/EndChange group. A fold that fails is
        /// logged and the loop goes on, the folds are recomputed afterwards, and any other failure
        /// is logged instead of thrown.
        /// </summary>
        public void FoldAll()
        {
            try
            {
                textEditor.BeginChange();
                foreach (var folding in FoldingManager.AllFoldings)
                {
                    try
                    {
                        folding.IsFolded = true;
                    }
                    catch (Exception ex)
                    {
                        LogFramework.Logger.LogError("Couldn't fold single line, error: " + ex.Message);
                    }
                }
                textEditor.EndChange();
                this.FoldingStrategy.UpdateFoldings(this.FoldingManager, this.textEditor.Document);
            }
            catch (Exception ex)
            {
                LogFramework.Logger.LogError("FoldAllXml failed, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Mirrors FoldAll but opens every fold, with the same per-fold and overall logging of
        /// errors.
        /// </summary>
        public void UnfoldAll()
        {
            try
            {
                textEditor.BeginChange();
                foreach (var folding in FoldingManager.AllFoldings)
                {
                    try
                    {
                        folding.IsFolded = false;
                    }
                    catch (Exception ex)
                    {
                        LogFramework.Logger.LogError("Couldn't unfold single line, error: " + ex.Message);
                    }
                }
                textEditor.EndChange();
                this.FoldingStrategy.UpdateFoldings(this.FoldingManager, this.textEditor.Document);
            }
            catch (Exception ex)
            {
                LogFramework.Logger.LogError("UnfoldAllXml failed, error: " + ex.Message);
            }
        }
        #endregion
    }
}
