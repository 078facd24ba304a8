/*
 * Hosts an AvalonEdit editor for one smali file in the workspace and keeps the editor text and the
 * file view model in step. Each text change writes the text back to the view model and refreshes
 * method folding. It also restarts two debounced jobs: a syntax check that fills SmaliErrors for
 * the error underline and tooltip, and a scan that turns hex literals into color swatches on the
 * multi-purpose bar. Hovering shows one tooltip, picked by a fixed priority chain. Holding Ctrl
 * over a reference highlights it, and clicking follows it to a label, another smali file or a
 * public.xml resource ID. The debugger members convert between document lines and per-method
 * instruction indexes for breakpoints and the active line, using offsets from the view model's
 * parsed SmaliFile rather than parsing the editor text again.
 */
namespace DALSAFEN.Windows.Documents.Smali {
    using AppSettings;

    using ICSharpCode.AvalonEdit;
    using ICSharpCode.AvalonEdit.Document;
    using ICSharpCode.AvalonEdit.Folding;
    using ICSharpCode.AvalonEdit.Highlighting;
    using ICSharpCode.AvalonEdit.Highlighting.Xshd;
    using ICSharpCode.AvalonEdit.Rendering;

    using LogFramework;

    using Microsoft.CSharp.RuntimeBinder;

    using SmaliStructure2;
    using SmaliStructure2.Base;
    using SmaliStructure2.SmaliFileContents;
    using SmaliStructure2.SmaliHelp;

    using DevComponents.WpfRibbon;

    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Security;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Xml;

    using ToolWrapper;

    using TaskFramework;

    using DALSAFEN.Logic;
    using DALSAFEN.Logic.TenSolution.TenProject;
    using DALSAFEN.Logic.TenSolution.TenProject.ApkProject;
    using DALSAFEN.Logic.TenSolution.TenProject.ApkProject.Resources;
    using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;
    using DALSAFEN.Windows.Debugger;
    using DALSAFEN.Windows.Documents.Base;
    using DALSAFEN.Windows.Documents.Base.MultiPurposeBar.BarElements;
    using DALSAFEN.Windows.Documents.Interfaces;
    using DALSAFEN.Windows.Documents.Smali.Debug;
    using DALSAFEN.Windows.MainWindow.ViewModel;
    using DALSAFEN.Windows.Misc;

    using Utilities;

    /// <summary>
    /// Interaction logic for SmaliDocument.xaml.
    /// </summary>
    public sealed partial class SmaliDocument : BaseDocument, ISupportsFolding {
        #region Properties

        /// <summary>
        /// Used for workspace access: refreshing command state and opening other documents.
        /// </summary>
        private MainViewModel MainViewModel { get; set; }

        /// <summary>
        /// Installed on the text area in InitializeTextEditor; FoldAll and UnfoldAll walk its
        /// sections, and the folding strategy recomputes them after each text change.
        /// </summary>
        private FoldingManager FoldingManager;
        
        private SmaliMethodFoldingStrategy FoldingStrategy;

        /// <summary>
        /// Holds the file text, its path and the parsed SmaliFile whose methods, fields and
        /// references drive navigation, hovering and breakpoints; the constructor points its
        /// ParentDocument back at this document.
        /// </summary>
        public SmaliFileViewModel SmaliFileViewModel { get; private set; }

        /// <summary>
        /// The tooltips are created once in InitializeToolTips and get new content on each hover;
        /// textEditor_MouseHoverStopped closes all five.
        /// </summary>
        private SuperToolTip GotoSourceToolTip;
        private SuperToolTip GotoTargetToolTip;
        private BackgroundChangingToolTip HexReferenceToolTip;
        /// <summary>
        /// True while Ctrl is held over a jumpable reference; TextView_MouseDown follows a click
        /// only while it is set.
        /// </summary>
        private bool IsMouseOverReference;
        /// <summary>
        /// Draws the highlight over the reference under the mouse; MouseOverReferenceMove enables
        /// it and sets its line and offsets.
        /// </summary>
        private JumpToHighlightingLineTransformer JumpToHighlightning;
        /// <summary>
        /// Holds the last short selection so that matching text can be shaded; it is updated only
        /// from the debounced selection timeout.
        /// </summary>
        private SelectionShadingLineTransformer SelectionShading;
        /// <summary>
        /// This and the two timeout strings below hold ids from TimeoutHelper. Null or empty means
        /// no timeout is pending; otherwise a new trigger resets the pending timeout instead of
        /// registering another.
        /// </summary>
        private string SelectionShadingTimeout;
        private SuperToolTip SmaliErrorToolTip;
        /// <summary>
        /// Reads SmaliErrors to underline faulty spans with the WavyBrush resource; it is built
        /// only when that resource is found.
        /// </summary>
        private SmaliErrorsLineTransformer SmaliErrorsLineTransformer;
        private FlowDocumentToolTip SmaliHelpToolTip;
        private string SmaliSyntaxTimeout;
        private string SmaliColorTimeout;

        /// <summary>
        /// Left gutter that shows breakpoints and the active debugger line.
        /// </summary>
        private BreakpointBarMargin BreakpointBar;
        /// <summary>
        /// Method found by the last SetActiveDebuggerLine call.
        /// </summary>
        private SmaliObjectReference ActiveMethod;
        /// <summary>
        /// CurrentGlobalLineNumber is the 1-based document line of the debugger stop;
        /// CurrentLocalLineNumber counts from 1 at the method's first line.
        /// </summary>
        private int CurrentGlobalLineNumber;
        private int CurrentLocalLineNumber;

        /// <summary>
        /// Errors from the last finished syntax check; the list is emptied at the start of every
        /// check and refilled when the check completes.
        /// </summary>
        public List<SmaliError> SmaliErrors { get; private set; }

        private SmaliObjectReference _SelectedMethod;
        private SmaliObjectReference _SelectedField;
        /// <summary>
        /// One-shot switch. UpdateCurrentMethod clears it so that a caret move can update
        /// SelectedMethod without the caret jumping back to the method start; the setter turns it
        /// on again after every assignment.
        /// </summary>
        private bool ShouldJumpToSelectedMethod = true;

        public SmaliObjectReference SelectedMethod {
            get {
                return this._SelectedMethod;
            }

            set {
                this._SelectedMethod = value;

                // Raised before any jump so that bound controls show the new value.
                this.PropertyChange("SelectedMethod");

                // An assignment from outside moves the caret to the method's source offset; with
                // selectionEnd -1, JumpToOffset places the caret without selecting anything.
                if (this.ShouldJumpToSelectedMethod) {
                    if (this.SelectedMethod != null) {
                        this.JumpToOffset(this._SelectedMethod.SourceOffset, this._SelectedMethod.SourceOffset, -1);
                    }
                }

                // Reset here so that only the single assignment right after UpdateCurrentMethod
                // skips the jump.
                this.ShouldJumpToSelectedMethod = true;
            }
        }

        public SmaliObjectReference SelectedField {
            get {
                return this._SelectedField;
            }

            set {
                this._SelectedField = value;

                this.PropertyChange("SelectedField");

                // Unlike SelectedMethod, every non-null field assignment jumps to the field.
                if (this._SelectedField != null) {
                    this.JumpToOffset(this._SelectedField.SourceOffset, this._SelectedField.SourceOffset, -1);
                }
            }
        }
        #endregion

        #region Constructors

        public SmaliDocument(MainViewModel mainViewModel, SmaliFileViewModel smaliFileViewModel, TenProjectViewModel parentProject) {
            // Created first because InitializeTextEditor runs the syntax check, which clears this
            // list, and the error line transformer reads it.
            this.SmaliErrors = new List<SmaliError>();

            this.MainViewModel = mainViewModel;

            this.ParentProject = parentProject;

            // Must be set before InitializeTextEditor, which loads the editor text from
            // FileContent.
            this.SmaliFileViewModel = smaliFileViewModel;
            this.SmaliFileViewModel.ParentDocument = this;

            // Watches the file on disk; SaveDocument pauses this watcher around its own write and
            // restarts it afterwards.
            this.InitializeWatcher(this.SmaliFileViewModel.Path);

            // Creates the XAML-defined textEditor that every later step uses.
            this.InitializeComponent();

            this.InitializeTextEditor();
            this.InitializeToolTips();

            this.DataLoaded();
        }

        #endregion

        /// <summary>
        /// Headers and footers are fixed here; the hover handlers fill in only the content and open
        /// the tooltips.
        /// </summary>
        private void InitializeToolTips() {
            this.GotoSourceToolTip = new SuperToolTip();
            this.HexReferenceToolTip = new BackgroundChangingToolTip();
            this.GotoTargetToolTip = new SuperToolTip();
            this.SmaliHelpToolTip = new FlowDocumentToolTip();
            this.SmaliErrorToolTip = new SuperToolTip();

            this.GotoSourceToolTip.Header = "Goto command";
            this.GotoSourceToolTip.Footer = "[Ctrl] + Left click jumps to the target label.";

            this.HexReferenceToolTip.Header = "Reference to public.xml";
            this.HexReferenceToolTip.Footer = "[Ctrl] + Left click jumps to the referenced item in public.xml.";

            this.GotoTargetToolTip.Header = "Goto label";
            this.GotoTargetToolTip.Footer = "This target is referenced by one or more goto(s).";

            this.SmaliHelpToolTip.Footer = "Hover over smali commands to see this help.";

            this.SmaliErrorToolTip.Header = "Syntax errors";
            this.SmaliErrorToolTip.Footer = "Error format: [<line>,<column>]: <Message>";
        }

        #region InitializeTextEditor

        /// <summary>
        /// Loads the file text, hooks editor events, sets up highlighting, renderers, the gutter
        /// and folding, then starts the first syntax check and color scan.
        /// </summary>
        protected override void InitializeTextEditor() {
            base.InitializeTextEditor();

            // Assigned before TextChanged is subscribed, so loading the file does not set
            // IsChanged or write the text back into the view model.
            this.textEditor.Text = this.SmaliFileViewModel.FileContent;
            this.textEditor.TextChanged += this.textEditor_TextChanged;
            this.textEditor.KeyUp += this.textEditor_KeyUp;
            this.textEditor.MouseHover += this.textEditor_MouseHover;
            this.textEditor.MouseHoverStopped += this.textEditor_MouseHoverStopped;
            this.textEditor.TextArea.SelectionChanged += this.TextArea_SelectionChanged;
            this.textEditor.TextArea.TextView.MouseDown += this.TextView_MouseDown;
            this.textEditor.TextArea.TextView.MouseMove += this.TextView_MouseMove;
            this.textEditor.TextArea.Caret.PositionChanged += this.Caret_PositionChanged;

            #region Load smali syntax highlighting

            // A SmaliSyntax.xml next to the executable takes precedence over the embedded
            // SmaliSyntax resource.
            string smaliSyntaxPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmaliSyntax.xml");

            if (File.Exists(smaliSyntaxPath)) {
                string smaliSyntaxContent = File.ReadAllText(smaliSyntaxPath);
                StringReader smaliSyntaxReader = new StringReader(smaliSyntaxContent);
                using (XmlTextReader xml = new XmlTextReader(smaliSyntaxReader)) {
                    // With no resolver, external resources referenced by the file on disk are not
                    // resolved.
                    xml.XmlResolver = null;
                    this.textEditor.SyntaxHighlighting = HighlightingLoader.Load(xml, HighlightingManager.Instance);
                }
            } else {
                StringReader smaliSyntaxReader = new StringReader(Properties.Resources.SmaliSyntax);
                using (XmlTextReader xml = new XmlTextReader(smaliSyntaxReader)) {
                    this.textEditor.SyntaxHighlighting = HighlightingLoader.Load(xml, HighlightingManager.Instance);
                }
            }

            #endregion

            this.SelectionShading = new SelectionShadingLineTransformer();
            this.JumpToHighlightning = new JumpToHighlightingLineTransformer();

            // TryFindResource returns null when the brush is missing, and then no error
            // transformer is created.
            var wavyBrush = base.TryFindResource("WavyBrush") as VisualBrush;

            if (wavyBrush != null) {
                this.SmaliErrorsLineTransformer = new SmaliErrorsLineTransformer(wavyBrush, this);
            }

            // Selection shading, the Ctrl jump highlight and error underlining each colorize
            // visual lines as the view builds them.
            this.textEditor.TextArea.TextView.LineTransformers.Add(this.SelectionShading);
            this.textEditor.TextArea.TextView.LineTransformers.Add(this.JumpToHighlightning);
            this.textEditor.TextArea.TextView.LineTransformers.Add(this.SmaliErrorsLineTransformer);

            // The breakpoint gutter adds its own line transformer.
            this.BreakpointBar = new BreakpointBarMargin(this);
            // Index 0 puts the breakpoint gutter to the left of any margins already present.
            this.textEditor.TextArea.LeftMargins.Insert(0, this.BreakpointBar);

            // Both renderers paint on the background layer; Caret_PositionChanged invalidates that
            // layer so the current-line and current-method shading follow the caret.
            this.textEditor.TextArea.TextView.BackgroundRenderers.Add(new HighlightCurrentLineBackgroundRenderer(this));
            this.textEditor.TextArea.TextView.BackgroundRenderers.Add(new HighlightCurrentMethodBackgroundRenderer(this));

            this.FoldingManager = FoldingManager.Install(this.textEditor.TextArea);
            this.FoldingStrategy = new SmaliMethodFoldingStrategy();

            // Builds the initial folds for the loaded text; textEditor_TextChanged repeats this
            // after every edit.
            this.FoldingStrategy.UpdateFoldings(this.FoldingManager, this.textEditor.Document);

            this.CheckSmaliSyntax();
            this.SearchSmaliBarElements();
        }

        #region SearchSmaliBarElements

        /// <summary>
        /// Debounces the color scan. The first call registers a timeout of SmaliColorSearchDelay,
        /// and calls made while it is pending only reset it, so a burst of edits leads to one scan
        /// after typing stops.
        /// </summary>
        private void SearchSmaliBarElements() {
            // With the setting off, the existing bar elements are left as they are.
            if (AppSettings.EditorSettings.Instance.SearchForSmaliColors == false) {
                return;
            }

            if (!string.IsNullOrEmpty(this.SmaliColorTimeout)) {
                TimeoutHelper.ResetTimeOut(this.SmaliColorTimeout);
                return;
            }

            this.SmaliColorTimeout = TimeoutHelper.RegisterTimeOut(AppSettings.EditorSettings.Instance.SmaliColorSearchDelay, () => {
                // Cleared before the scan starts, so an edit during the scan registers a new
                // timeout instead of resetting a finished one.
                this.SmaliColorTimeout = null;

                // Runs the scan on the UI thread because it reads the editor's document and visual
                // lines.
                this.Dispatcher.Invoke(this.SearchSmaliColors);
            });
        }

        /// <summary>
        /// The line snapshot and the bar update happen on the UI thread; only the regex parsing
        /// runs inside Task.Run, and after the await the method resumes on the dispatcher it was
        /// invoked on.
        /// </summary>
        private async void SearchSmaliColors() {
            if (!this.textEditor.TextArea.TextView.VisualLinesValid) {
                this.textEditor.TextArea.TextView.EnsureVisualLines();
            }

            /* Collect data */
            var textLines = this.textEditor.Document.Lines.Select(this.textEditor.Document.GetText).ToList();
            // Lines are copied to strings first so that the worker never touches the document.
            // Each color found becomes an ExpandoObject holding a 1-based line number, offsets
            // within that line's text, the '#'-prefixed hex and the whole matched text.
            var colorElements = new List<dynamic>();
            await Task.Run(() => {
                // The index is incremented before use, so the first line gets 1, matching
                // DocumentLine numbering.
                int index = 0;

                foreach (string textLine in textLines) {
                    index++;

                    // A match needs some text ending in a space before the number, so a literal at
                    // the very start of a line is not matched; 'negative' captures a leading minus
                    // and 'value' the hex digits, which may be empty.
                    MatchCollection matches = Regex.Matches(textLine, @"(?<type> *.+? )(?<var>.+?)(?<number>(?<negative>-)?0x(?<value>[0-9a-fA-F]*))", RegexOptions.IgnoreCase);
                    foreach (Match match in matches) {
                        string hexNumber = match.Groups["value"].Value;
                        string negative = match.Groups["negative"].Value;
                        string opTypeString = match.Groups["type"].Value;

                        // Unless the legacy format is on, high16 constants are widened: for
                        // const/high16 with 0x7f01 the digits become 7f010000. A wide/high16 value
                        // gets eight zeros, so any nonzero one then falls outside the Int32 check
                        // below and is skipped.
                        if (!AppSettings.EditorSettings.Instance.UseLegacyColorFormatForSmali) {
                            // Tested before the plain "/high16" case, which would also match
                            // "wide/high16".
                            if (opTypeString.Contains("wide/high16")) {
                                hexNumber = hexNumber + "00000000";
                            }
                            else if (opTypeString.Contains("/high16")) {
                                hexNumber = hexNumber + "0000";
                            }
                        }

                        long number;
                        // The digits are parsed as unsigned hex; an empty or overflowing digit
                        // string fails the parse and the match is skipped.
                        if (Int64.TryParse(hexNumber, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number)) {
                            if (!string.IsNullOrEmpty(negative)) {
                                number *= -1;
                            }

                            if (number <= Int32.MaxValue && number >= Int32.MinValue) {
                                // Negative values become their 32-bit two's complement: -0x1 gives
                                // -1 + 0xFFFFFFFF + 1 = 0xFFFFFFFF, so "#FFFFFFFF". Positive
                                // values lose leading zeros, e.g. 0x00ff00 gives "#FF00".
                                long adjustedValue = number < 0 ? number + 0xFFFFFFFF + 1 : number;
                                string hexColorString = "#" + adjustedValue.ToString("X");

                                // Only strings that GraphicsHelper accepts as a possible brush are
                                // kept.
                                if (GraphicsHelper.MightBeBrush(hexColorString)) {
                                    // The group indexes point into the line text, not the
                                    // document; the bar element receives them together with the
                                    // line number.
                                    int startOffset = match.Groups["number"].Index;
                                    int endOffset = startOffset + match.Groups["number"].Length;

                                    dynamic element = new ExpandoObject();
                                    element.LineNumber = index;
                                    element.StartOffset = startOffset;
                                    element.EndOffset = endOffset;
                                    element.HexText = hexColorString;
                                    element.OriginalText = match.Value;

                                    colorElements.Add(element);
                                }
                            }
                        }
                    }
                }
            });

            /* Process data */
            this.MultiPurposeBar.ClearElements();

            if (colorElements.Any())
            {
                foreach (dynamic element in colorElements)
                {
                    // Brushes are created here on the UI thread, where the bar uses them; a null
                    // brush skips the element.
                    dynamic brush = GraphicsHelper.GetBrushFromHex(element.HexText);
                    if (brush != null)
                    {
                        var hexBarElement = new SmaliColorBrushBarElement(this, element.LineNumber, element.StartOffset, element.EndOffset, brush, element.OriginalText);
                        // Every element is registered with false, and a single Redraw follows the
                        // loop.
                        this.MultiPurposeBar.RegisterElement(hexBarElement, false);
                    }

                }
            }

            // Redrawn even when no colors were found, so the cleared bar drops swatches from the
            // previous scan.
            this.MultiPurposeBar.Redraw();
        }
        #endregion

        #endregion

        #region TextEditor events
        
        #region TextEditor changed

        /// <summary>
        /// Every edit writes the full text back to the view model, rebuilds folds, marks the
        /// document changed, refreshes workspace commands and re-triggers the debounced syntax
        /// check and color scan.
        /// </summary>
        private void textEditor_TextChanged(object sender, EventArgs e) {
            this.SmaliFileViewModel.FileContent = this.textEditor.Text;

            this.FoldingStrategy.UpdateFoldings(this.FoldingManager, this.textEditor.Document);

            this.IsChanged = true;
            this.MainViewModel.Workspace.UpdateCommands();

            this.CheckSmaliSyntax();
            this.SearchSmaliBarElements();
        }

        private void TextArea_SelectionChanged(object sender, EventArgs e) {
            // Selections over 50 characters are not shaded: a pending shading timeout is only
            // postponed, and the shading keeps its previous text.
            if (this.textEditor.SelectedText.Length > 50) {
                if (!string.IsNullOrEmpty(this.SelectionShadingTimeout)) {
                    TimeoutHelper.ResetTimeOut(this.SelectionShadingTimeout);
                }

                return;
            }

            if (string.IsNullOrEmpty(this.SelectionShadingTimeout)) {
                // Uses the syntax check delay setting as the debounce time; when it fires, the
                // current selection is copied into the shading transformer and the view is
                // redrawn.
                this.SelectionShadingTimeout = TimeoutHelper.RegisterTimeOut(AppSettings.EditorSettings.Instance.SmaliSyntaxCheckDelay, () => {
                    this.Dispatcher.Invoke(() => {
                        // The document may have been closed before the timeout fired.
                        if (this.SelectionShading == null) {
                            return;
                        }

                        this.SelectionShading.SelectedText = this.textEditor.SelectedText;
                        this.SelectionShading.SelectionStart = this.textEditor.SelectionStart;

                        this.textEditor.TextArea.TextView.Redraw();

                        this.MainViewModel.Workspace.UpdateCommands();
                    });

                    // Set after Invoke returns; the empty string counts as no pending timeout for
                    // the IsNullOrEmpty checks.
                    this.SelectionShadingTimeout = "";
                });
            } else {
                TimeoutHelper.ResetTimeOut(this.SelectionShadingTimeout);
            }
        }

        #endregion

        #region Reference jumping
        
        private void textEditor_KeyUp(object sender, KeyEventArgs e) {
            // Releasing Ctrl, or holding any other modifier combination, ends the reference
            // highlight at the next key release.
            if (Keyboard.Modifiers != ModifierKeys.Control && this.IsMouseOverReference) {
                this.MouseReferenceLeave();
                e.Handled = true;
            }
        }

        private void TextView_MouseMove(object sender, MouseEventArgs e) {
            // Only Ctrl on its own activates reference tracking; the highlight follows the
            // reference under the mouse and ends when the mouse leaves all references or Ctrl is
            // no longer held.
            if (Keyboard.Modifiers == ModifierKeys.Control) {
                SmaliObjectReference reference = this.GetSmaliObjectReferenceFromPoint(e.GetPosition(this.textEditor));

                if (reference != null) {
                    this.MouseOverReferenceMove(reference);
                    e.Handled = true;
                } else if (this.IsMouseOverReference) {
                    this.MouseReferenceLeave();
                    e.Handled = true;
                }
            } else if (this.IsMouseOverReference) {
                this.MouseReferenceLeave();
                e.Handled = true;
            }
        }

        private void TextView_MouseDown(object sender, MouseButtonEventArgs e) {
            // Acts only when a Ctrl hover has marked a reference; the reference is looked up again
            // at the click point.
            if (this.IsMouseOverReference && e.ChangedButton == MouseButton.Left) {
                SmaliObjectReference reference = this.GetSmaliObjectReferenceFromPoint(e.GetPosition(this.textEditor));

                if (reference != null) {
                    this.MouseClickOnReference(reference);
                    e.Handled = true;
                } else {
                    Logger.LogWarning("Can't find jump target.");
                    e.Handled = true;
                }
            }
        }
        #endregion

        #region CaretPosition changed

        private void Caret_PositionChanged(object sender, EventArgs e) {
            // Makes the background renderers repaint for the new caret line and method.
            this.textEditor.TextArea.TextView.InvalidateLayer(KnownLayer.Background);

            this.UpdateCurrentMethod();
        }

        private void UpdateCurrentMethod() {
            int offset = this.textEditor.CaretOffset;

            // Takes the first method whose range contains the caret, with both ends inclusive; a
            // caret between methods yields null, which clears SelectedMethod.
            SmaliObjectReference method = this.SmaliFileViewModel.SmaliFile.SmaliMethods.FirstOrDefault(m => m.SourceOffset <= offset && !(m.SourceEndOffset < offset));

            // Stops the setter from jumping back to the method start while the user moves the
            // caret.
            this.ShouldJumpToSelectedMethod = false;
            this.SelectedMethod = method;
        }
        #endregion

        #region MouseHover enter/leave
        private void textEditor_MouseHover(object sender, MouseEventArgs e) {
            Point point = e.GetPosition(this.textEditor);

            // The first handler that opens a tooltip wins, in this order: syntax errors, goto
            // source, hex resource, goto target, then smali help.
            if (this.HandleSmaliSyntaxErrorHover(point)) {
                e.Handled = true;
                return;
            }

            // Looked up once and shared by the goto-source and hex handlers.
            SmaliObjectReference reference = this.GetSmaliObjectReferenceFromPoint(e.GetPosition(this.textEditor));

            if (this.HandleGotoSourceHover(reference)) {
                e.Handled = true;
                return;
            }

            if (this.HandleHexReferenceHover(reference)) {
                e.Handled = true;
                return;
            }

            if (this.HandleGotoTargetHover(point)) {
                e.Handled = true;
                return;
            } 
            
            if (this.HandleSmaliHelpHover(point)) {
                e.Handled = true;
                return;
            }

            e.Handled = false;
        }

        private void textEditor_MouseHoverStopped(object sender, MouseEventArgs e) {
            this.GotoSourceToolTip.IsOpen = false;
            this.GotoTargetToolTip.IsOpen = false;
            this.SmaliHelpToolTip.IsOpen = false;
            this.HexReferenceToolTip.IsOpen = false;
            this.SmaliErrorToolTip.IsOpen = false;

            // Drops the help document; HandleSmaliHelpHover sets a new one when it opens again.
            this.SmaliHelpToolTip.Document = null;
        }
        #endregion

        #endregion

        #region Reference jumping
        
        /// <summary>
        /// The cursor change and enabling happen only on entering the first reference. Every move
        /// then updates the highlight to the current reference's source span, which changes when
        /// the mouse slides from one reference to the next.
        /// </summary>
        private void MouseOverReferenceMove(SmaliObjectReference jump) {
            if (!this.IsMouseOverReference) {
                MouseHelper.SetCursor(Cursors.Hand, true);
                this.IsMouseOverReference = true;

                this.JumpToHighlightning.IsEnabled = true;
            }

            this.JumpToHighlightning.LineNumber = this.textEditor.Document.GetLineByOffset(jump.SourceOffset).LineNumber;
            this.JumpToHighlightning.StartOffset = jump.SourceOffset;
            this.JumpToHighlightning.EndOffset = jump.SourceEndOffset;

            this.textEditor.TextArea.TextView.Redraw();
        }

        /// <summary>
        /// Undoes MouseOverReferenceMove: hides the highlight, restores the cursor and clears the
        /// flag so that clicks are no longer treated as jumps.
        /// </summary>
        private void MouseReferenceLeave() {
            this.JumpToHighlightning.IsEnabled = false;
            this.textEditor.TextArea.TextView.Redraw();

            MouseHelper.ResetCursorOverride();
            this.IsMouseOverReference = false;
        }

        /// <summary>
        /// Opening another document is awaited. A member or class jump goes ahead only when the
        /// opened document is a SmaliDocument, and a resource jump only when a document comes back.
        /// </summary>
        private async void MouseClickOnReference(SmaliObjectReference jump) {
            switch (jump.Type) {
                case SmaliLineType.Goto:
                    // A goto selects its target label range in this same document.
                    this.JumpToOffset(jump.TargetOffset, jump.TargetOffset, jump.TargetEndOffset);
                    break;
                case SmaliLineType.Field:
                case SmaliLineType.Method:
                case SmaliLineType.Class:
                    if (this.ParentProject != null) {
                        // TargetText becomes a path under the project's data folder, e.g.
                        // com/example/Foo turns into smali/com/example/Foo.smali; nothing happens
                        // when no file view model has that path.
                        string filePath = $"smali/{jump.TargetText}.smali";

                        var fileViewModel = this.ParentProject.DataFolderContents.GetFileViewModelFromPath(filePath);
                        if (fileViewModel != null) {
                            BaseDocument d = await this.MainViewModel.Workspace.OpenSolutionItem(fileViewModel);

                            SmaliDocument smaliDocument = d as SmaliDocument;

                            if (smaliDocument != null) {
                                // Members are matched on their trimmed ReferenceName in the opened
                                // file, and the first match is taken.
                                string name = jump.ReferenceName.Trim();
                                SmaliObjectReference method = null;

                                switch (jump.Type) {
                                    case SmaliLineType.Method:
                                        method = smaliDocument.SmaliFileViewModel.SmaliFile.SmaliMethods.FirstOrDefault(m => m.ReferenceName.Trim() == name);
                                        break;
                                    case SmaliLineType.Field:
                                        method = smaliDocument.SmaliFileViewModel.SmaliFile.SmaliFields.FirstOrDefault(m => m.ReferenceName.Trim() == name);
                                        break;
                                    case SmaliLineType.Class:
                                        // A class reference only moves to the top of the opened
                                        // file; method stays null, so the jump below is skipped.
                                        smaliDocument.JumpToOffset(0, 0, 0);
                                        break;
                                }

                                if (method != null) {
                                    // Scrolls to the member's source line and places the caret at
                                    // its TargetOffset.
                                    smaliDocument.JumpToOffset(method.SourceOffset, method.TargetOffset, -1);
                                }
                            }
                        }
                    }
                    break;
                case SmaliLineType.HexValue:
                    var project = this.ParentProject as ApkProjectViewModel;

                    if (project != null) {
                        // TargetText is parsed as a decimal number; HandleHexReferenceHover reads
                        // it the same way with TryParse.
                        long id = Int64.Parse(jump.TargetText);

                        var item = project.ResourceManager.PublicIDs.FirstOrDefault(o => o.ID == id);

                        if (item != null) {
                            // public.xml is opened through its path relative to DataPath, and the
                            // caret goes to the line stored for that ID.
                            string path = FileSystem.GetRelativePath(project.DataPath, project.ResourceManager.PublicXmlPath);

                            BaseDocument document = await this.MainViewModel.Workspace.OpenSolutionItem(this.ParentProject.DataFolderContents.GetFileViewModelFromPath(path));

                            if (document != null) {
                                document.JumpToLine(item.LineNumber, -1, -1);
                            }
                        }
                    }
                    break;
            }
        }

        #endregion

        #region Tooltips

        /// <summary>
        /// Looks up errors by the 1-based line under the mouse and shows all of them in one
        /// tooltip, one per line.
        /// </summary>
        private bool HandleSmaliSyntaxErrorHover(Point point) {
            TextViewPosition? position = this.textEditor.GetPositionFromPoint(point);

            if (!position.HasValue) {
                return false;
            }

            int offset = this.textEditor.Document.GetOffset(position.Value.Location);

            DocumentLine lineByOffset = this.textEditor.Document.GetLineByOffset(offset);

            if (lineByOffset == null) {
                return false;
            }

            int lineNumber = lineByOffset.LineNumber;

            List<SmaliError> errors = this.SmaliErrors.Where(e => e.Line == lineNumber).ToList();

            if (!errors.Any()) {
                return false;
            }

            string content = "";

            foreach (SmaliError error in errors) {
                // Each error is written through its ToString followed by CRLF; Trim removes the
                // final line break.
                content += error + "\r\n";
            }

            this.SmaliErrorToolTip.Content = content.Trim();
            this.SmaliErrorToolTip.IsOpen = true;

            return true;
        }

        private bool HandleGotoSourceHover(SmaliObjectReference jump) {
            if (jump != null && jump.Type == SmaliLineType.Goto) {
                this.GotoSourceToolTip.PlacementTarget = this;
                // Shows the 1-based line that holds the goto's target.
                this.GotoSourceToolTip.Content = "Target line: " + this.GetLineFromOffset(jump.TargetOffset);
                this.GotoSourceToolTip.IsOpen = true;

                return true;
            }

            return false;
        }

        private bool HandleHexReferenceHover(SmaliObjectReference jump) {
            long id;

            // Resource lookups apply only to APK projects; other project types fall through to the
            // next hover handler.
            var apkProject = this.ParentProject as ApkProjectViewModel;
            if (apkProject == null) {
                return false;
            }

            if (jump != null && jump.Type == SmaliLineType.HexValue) {
                if (!Int64.TryParse(jump.TargetText, out id)) {
                    return false;
                }

                if (apkProject.ResourceManager == null) {
                    return false;
                }

                PublicResourceID publicId = apkProject.ResourceManager.PublicIDs.FirstOrDefault(i => i.ID == id);

                if (publicId == null) {
                    return false;
                }

                this.HexReferenceToolTip.PlacementTarget = this;
                // Plain text; the Value line is added only when the resource manager returns a
                // non-empty value.
                this.HexReferenceToolTip.Content = "Type: " + publicId.TypeName + Environment.NewLine +
                                                    "Name: " + publicId.Name;

                string value = this.GetXMLValue(publicId.Name, publicId.Type);

                if (!string.IsNullOrEmpty(value)) {
                    this.HexReferenceToolTip.Content += Environment.NewLine + "Value: " + value;
                }

                this.HexReferenceToolTip.IsOpen = true;

                return true;
            }

            return false;
        }

        private bool HandleGotoTargetHover(Point point) {
            // Null when the mouse is off the text and empty when no goto targets this offset; both
            // cases fall through.
            List<SmaliObjectReference> references = this.GetSmaliJumpUsagesFromPoint(point);

            if (references != null && references.Count > 0) {
                // Produces text such as "Referenced from line(s) 12, 40", listing lines in
                // SmaliObjectReferences order.
                this.GotoTargetToolTip.Content = "Referenced from line(s) ";
                bool first = true;

                foreach (SmaliObjectReference reference in references) {
                    int lineFromOffset = this.GetLineFromOffset(reference.SourceOffset);

                    this.GotoTargetToolTip.PlacementTarget = this;
                    if (first) {
                        this.GotoTargetToolTip.Content += lineFromOffset.ToString(CultureInfo.InvariantCulture);
                        first = false;
                    } else {
                        this.GotoTargetToolTip.Content += $", {lineFromOffset}";
                    }
                }

                this.GotoTargetToolTip.IsOpen = true;

                return true;
            }

            return false;
        }

        private bool HandleSmaliHelpHover(Point point) {
            TextViewPosition? position = this.textEditor.GetPositionFromPoint(point);

            if (!position.HasValue) {
                return false;
            }

            int offset = this.textEditor.Document.GetOffset(position.Value.Location);

            // The word runs between the nearest whitespace on both sides; null comes back when
            // that search runs past either end of the document.
            string word = this.GetWordFromOffset(offset);
            if (word == null) {
                return false;
            }

            word = word.Trim();

            if (string.IsNullOrEmpty(word)) {
                return false;
            }

            // Only words with a registered help resource open the tooltip.
            if (!SmaliHelpResources.HasHelpResource(word)) {
                return false;
            }

            SmaliHelpResource helpResource = SmaliHelpResources.GetHelpResource(word);

            this.SmaliHelpToolTip.Document = helpResource.ToolTipDocument;
            this.SmaliHelpToolTip.IsOpen = true;

            return true;
        }
        #endregion

        #region GetSmaliObjectReferenceFromPoint

        /// <summary>
        /// Returns the first reference, in SmaliObjectReferences order, whose source span contains
        /// the offset at the point, both ends inclusive, limited to the five jumpable types.
        /// Returns null when the point is not over text or no span matches.
        /// </summary>
        private SmaliObjectReference GetSmaliObjectReferenceFromPoint(Point point) {
            TextViewPosition? position = this.textEditor.GetPositionFromPoint(point);

            if (position == null) {
                return null;
            }

            int offset = this.textEditor.Document.GetOffset(position.Value.Location);

            return this.SmaliFileViewModel.SmaliFile.SmaliObjectReferences.FirstOrDefault(j => j.SourceOffset <= offset && j.SourceEndOffset >= offset && (j.Type == SmaliLineType.Goto || j.Type == SmaliLineType.Class || j.Type == SmaliLineType.Method || j.Type == SmaliLineType.Field || j.Type == SmaliLineType.HexValue));
        }

        /// <summary>
        /// Collects every goto whose target span contains the point, so a label used by several
        /// gotos returns all of them.
        /// </summary>
        private List<SmaliObjectReference> GetSmaliJumpUsagesFromPoint(Point point) {
            TextViewPosition? position = this.textEditor.GetPositionFromPoint(point);

            if (position == null) {
                return null;
            }

            int offset = this.textEditor.Document.GetOffset(position.Value.Location);

            return this.SmaliFileViewModel.SmaliFile.SmaliObjectReferences.FindAll(j => j.Type == SmaliLineType.Goto && j.TargetOffset <= offset && !(j.TargetEndOffset < offset));
        }

        #endregion

        #region CheckSmaliSyntax

        /// <summary>
        /// Clears the errors and redraws at once, so stale underlines disappear while the user
        /// types. The real check is debounced: a pending timeout is only reset, otherwise a timeout
        /// of 600 is registered.
        /// </summary>
        private void CheckSmaliSyntax() {
            this.SmaliErrors.Clear();

            this.Dispatcher.Invoke(() => {
                this.textEditor.TextArea.TextView.Redraw();
            });

            if (!string.IsNullOrEmpty(this.SmaliSyntaxTimeout)) {
                TimeoutHelper.ResetTimeOut(this.SmaliSyntaxTimeout);
                return;
            }

            this.SmaliSyntaxTimeout = TimeoutHelper.RegisterTimeOut(600, () => {
                // Cleared at the start of the callback, so edits during the check register a fresh
                // timeout.
                this.SmaliSyntaxTimeout = null;

                List<string> lineList = new List<string>();

                // The document lines are read through the dispatcher into a plain list, which the
                // syntax tool receives as an array.
                this.Dispatcher.Invoke(() => {
                    lineList.AddRange(this.textEditor.Document.Lines.Select(documentLine => this.textEditor.Document.GetText(documentLine)));
                });

                IEnumerable<SmaliError> syntaxErrors = SmaliTool.CheckSmaliSyntax(lineList.ToArray(), 15);

                // A null result leaves SmaliErrors empty from the clear above.
                if (syntaxErrors == null) {
                    return;
                }

                // Refilled on the UI thread, which reads the list while drawing and hovering. Cleared
                // again because another edit may have changed the list since the first clear.
                this.Dispatcher.Invoke(() => {
                    this.SmaliErrors.Clear();

                    foreach (SmaliError smaliError in syntaxErrors) {
                        this.SmaliErrors.Add(smaliError);
                    }

                    this.textEditor.TextArea.TextView.Redraw();
                });
            });
        }
        #endregion

        /// <summary>
        /// Takes a 1-based document line, finds the enclosing method, converts the line to a
        /// method-local line and asks the view model for its index. Logs and returns null when the
        /// line is outside every method, is not a code line, or the class signature is missing.
        /// </summary>
        public SmaliBreakpoint GetNewBreakpoint(int line) {
            DocumentLine lineByNumber = this.textEditor.Document.GetLineByNumber(line);

            int lineOffset = lineByNumber.Offset;

            SmaliObjectReference method =
                this.SmaliFileViewModel.SmaliFile.SmaliMethods.FirstOrDefault(
                    m => m.SourceOffset <= lineOffset && !(lineOffset > m.SourceEndOffset));

            if (method == null) {
                Logger.LogError("Can't get current method for breakpoint!");
                return null;
            }

            int methodStartLine = this.textEditor.Document.GetLineByOffset(method.SourceOffset).LineNumber;

            int localLineNumber = line - methodStartLine + 1;

            if (!this.SmaliFileViewModel.IsCodeLine(method.ReferenceName, localLineNumber)) {
                Logger.LogDebug("Can't set breakpoint on non-code line.");
                return null;
            }

            ulong index = this.SmaliFileViewModel.GetIndexFromLineNumber(method.ReferenceName, localLineNumber);

            this.SmaliFileViewModel.SmaliFile.ClassName.GetHashCode();

            // The class signature is the first token that starts with L and ends with ';' after
            // ".class", e.g. Lcom/example/Foo;.
            Match match = Regex.Match(this.textEditor.Text, @".class(.+?)(?<signature>L\S+;)", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);

            if (!match.Success) {
                Logger.LogError("Can't get class signature for breakpoint!");
                return null;
            }

            string breakpointClass = match.Groups["signature"].Value;

            return new SmaliBreakpoint(breakpointClass, method.ReferenceName, index);
        }

        /// <summary>
        /// The reverse of GetNewBreakpoint: it goes from a method name and index to a local line,
        /// then to a document line.
        /// </summary>
        public void SetActiveDebuggerLine(string name, ulong index) {
            SmaliObjectReference method = this.SmaliFileViewModel.SmaliFile.SmaliMethods.FirstOrDefault(m => m.ReferenceName == name);

            if (method == null) {
                Logger.LogError($"Can't find method: '{name}' in file: '{this.SmaliFileViewModel.Path}'. Setting active debugger line failed!");
                return;
            }

            this.ActiveMethod = method;

            DocumentLine methodStartLine = this.textEditor.Document.GetLineByOffset(method.SourceOffset);

            // A negative result means the index has no line in that method.
            int localLineNumber = this.SmaliFileViewModel.GetLineNumberFromIndex(name, index);

            if (localLineNumber < 0) {
                Logger.LogError("Can't get line number for index. Setting active debugger line failed!");
                return;
            }

            this.CurrentLocalLineNumber = localLineNumber;
            this.CurrentGlobalLineNumber = localLineNumber + methodStartLine.LineNumber - 1;

            this.BreakpointBar.SetActiveDebuggerLine(this.CurrentGlobalLineNumber);
            // Marks the line in the gutter, then moves the view there through JumpToLine.
            this.JumpToLine(this.CurrentGlobalLineNumber, -1, -1);

            this.textEditor.TextArea.TextView.Redraw();
        }

        public void ClearActiveDebuggerLine() {
            this.BreakpointBar.ClearActiveDebuggerLine();

            this.textEditor.TextArea.TextView.Redraw();
        }

        public void ClearAllBreakpoints() {

        }
        #region Helpers

        /// <summary>
        /// Null when the project is not an APK project.
        /// </summary>
        private string GetXMLValue(string name, ResourceType type) {
            var project = this.ParentProject as ApkProjectViewModel;

            return project?.ResourceManager.GetResourceValue(name, type);
        }

        private int GetLineFromOffset(int offset) {
            return this.textEditor.Document.GetLineByOffset(offset).LineNumber;
        }

        /// <summary>
        /// Scans left and right from offset to the nearest whitespace. The returned text starts
        /// after the left whitespace and includes the right one, which callers trim. Starting on
        /// whitespace gives an empty string, and GetCharAt throws past either document end, which
        /// the catch turns into null.
        /// </summary>
        private string GetWordFromOffset(int offset) {
            try {
                int startOffset = offset,
                    endOffset = offset;

                char ch = this.textEditor.Document.GetCharAt(startOffset);

                while (!char.IsWhiteSpace(ch)) {
                    startOffset--;
                    ch = this.textEditor.Document.GetCharAt(startOffset);
                }

                char ch2 = this.textEditor.Document.GetCharAt(endOffset);

                while (!char.IsWhiteSpace(ch2)) {
                    endOffset++;
                    ch2 = this.textEditor.Document.GetCharAt(endOffset);
                }

                return this.textEditor.Document.GetText(startOffset + 1, endOffset - startOffset);
            } catch {
                return null;
            }
        }
        #endregion
        #region Base class methods

        /// <summary>
        /// Scrolls to the line that holds offset. With selectionEnd -1 the caret only moves to
        /// selectionStart; otherwise the text from selectionStart to selectionEnd (end exclusive)
        /// is selected. Focus returns keyboard input to the editor.
        /// </summary>
        public void JumpToOffset(int offset, int selectionStart, int selectionEnd) {
            this.textEditor.ScrollToLine(this.textEditor.Document.GetLineByOffset(offset).LineNumber);

            if (selectionEnd == -1) {
                this.textEditor.CaretOffset = selectionStart;
            } else {
                this.textEditor.Select(selectionStart, selectionEnd - selectionStart);
            }

            this.textEditor.Focus();
        }

        public override string GetDocumentName() {
            return this.SmaliFileViewModel.Name;
        }

        public override string GetDocumentPath() {
            return this.SmaliFileViewModel.Path;
        }

        public override TextEditor GetTextEditor() {
            return this.textEditor;
        }

        /// <summary>
        /// Reloads the file off the UI thread. Assigning Text raises TextChanged, which writes the
        /// text back, marks IsChanged and reruns folding, the syntax check and the color scan.
        /// </summary>
        public override async void ReloadContent() {
            await Task.Run(() => {
                this.SmaliFileViewModel.ReloadFile();
            });

            this.Dispatcher.Invoke(() => {
                this.textEditor.Text = this.SmaliFileViewModel.FileContent;
            });

            base.ReloadContent();
        }

        /// <summary>
        /// Clears the view model's back reference set in the constructor and removes this document
        /// from the workspace.
        /// </summary>
        protected override void CloseDocument() {
            this.SmaliFileViewModel.ParentDocument = null;
            this.MainViewModel.Workspace.RemoveDocumentReference(this);
        }

        /// <summary>
        /// Writes FileContent to the file's own path while the watcher is paused. Re-analysis runs
        /// on a task that is not awaited, so IsChanged is cleared and the watcher restarted before
        /// it finishes.
        /// </summary>
        public override void SaveDocument() {
            if (this.ParentProject != null) {
                this.ParentProject.ContentsChanged();
            }

            this.PauseWatcher();

            this.SmaliFileViewModel.SaveFileTo(this.SmaliFileViewModel.Path);

            Task.Run(() => {
                this.SmaliFileViewModel.ReAnalyzeFile();
            });

            this.IsChanged = false;

            this.RestartWatcher();
        }

        public override void DisposeObject() {
            base.DisposeObject();

            // A null SelectionShading is what a later selection timeout callback tests for before
            // touching the editor.
            this.SelectionShading = null;
            this.JumpToHighlightning = null;

            this.FoldingManager = null;
            this.FoldingStrategy = null;

            this.textEditor.TextChanged -= this.textEditor_TextChanged;
            this.textEditor.KeyUp -= this.textEditor_KeyUp;
            this.textEditor.TextArea.SelectionChanged -= this.TextArea_SelectionChanged;
            this.textEditor.TextArea.TextView.MouseDown -= this.TextView_MouseDown;
            this.textEditor.TextArea.TextView.MouseMove -= this.TextView_MouseMove;
        }
        #endregion

        /// <summary>
        /// Changes are grouped between BeginChange and EndChange. A section that fails to fold is
        /// logged and the loop continues, and the strategy recomputes the folds afterwards.
        /// </summary>
        public void FoldAll() {
            try {
                this.textEditor.BeginChange();

                foreach (FoldingSection folding in this.FoldingManager.AllFoldings) {
                    try {
                        folding.IsFolded = true;
                    } catch (Exception ex) {
                        Logger.LogError("Couldn't fold single line, error: " + ex.Message);
                    }
                }

                this.textEditor.EndChange();

                this.FoldingStrategy.UpdateFoldings(this.FoldingManager, this.textEditor.Document);
            } catch (Exception exception) {
                Logger.LogError("FoldAllXml failed, error: " + exception.Message);
            }
        }

        /// <summary>
        /// Same pattern as FoldAll, but opening each section.
        /// </summary>
        public void UnfoldAll() {
            try {
                this.textEditor.BeginChange();

                foreach (FoldingSection folding in this.FoldingManager.AllFoldings) {
                    try {
                        folding.IsFolded = false;
                    } catch (Exception ex) {
                        Logger.LogError("Couldn't unfold single line, error: " + ex.Message);
                    }
                }

                this.textEditor.EndChange();

                this.FoldingStrategy.UpdateFoldings(this.FoldingManager, this.textEditor.Document);
            } catch (Exception exception) {
                Logger.LogError("UnfoldAllXml failed, error: " + exception.Message);
            }
        }

        public void PasteText(string text) {
            // Inserts at the caret without replacing any selection; the insert raises TextChanged
            // just like typing.
            this.textEditor.Document.Insert(this.textEditor.CaretOffset, text);
        }

        /// <summary>
        /// Prints the lines from the method's first to its last line, titled with the document name
        /// and the method's reference name.
        /// </summary>
        public void PrintSmaliMethod(SmaliObjectReference method) {
            TextEditor editor = this.GetTextEditor();

            if (editor == null) {
                return;
            }

            int startLine = editor.Document.GetLineByOffset(method.SourceOffset).LineNumber;
            int endLine = editor.Document.GetLineByOffset(method.SourceEndOffset).LineNumber;

            this.PrintRange(startLine, endLine, this.GetDocumentName() + " - " + method.ReferenceName);
        }
    }
}
