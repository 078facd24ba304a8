/*
 * Draws a narrow margin beside a Smali editor where clicking a line toggles a breakpoint, and
 * keeps three records in step: its own Breakpoints list, which drives the red dots; the
 * BreakpointLineTransformer, which colours breakpoint lines; and the debugger registration done
 * through SmaliBreakpointViewModel. A click finds the line under the mouse. It then removes the
 * breakpoint there or asks the parent document to build a new one, and redraws both the margin and
 * the text view. The margin repaints whenever the text view's visual lines change.
 */
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LogFramework;
using DALSAFEN.Windows.Debugger;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.Smali.Debug
{
    /// <summary>
    /// A class that displays breakpoints.
    /// </summary>
    public sealed class BreakpointBarMargin : AbstractMargin, IDisposable
    {
        /// <summary>
        /// OnMouseDown adds at most one entry per line number, since it removes a line's breakpoint
        /// before it would create one. OnRender relies on this, because Dictionary.Add throws on a
        /// duplicate LineNumber.
        /// </summary>
        private readonly List<SmaliBreakpointViewModel> Breakpoints;

        /// <summary>
        /// SmaliDocument parent of this margin
        /// </summary>
        private readonly SmaliDocument ParentDocument;

        /// <summary>
        /// A object the highlight the breakpoint lines
        /// </summary>
        private readonly BreakpointLineTransformer BreakpointLineHighlighter;

        /// <summary>
        /// Single constructor
        /// </summary>
        public BreakpointBarMargin(SmaliDocument smaliDocument)
        {
            ParentDocument = smaliDocument;
            Breakpoints = new List<SmaliBreakpointViewModel>();

            BreakpointLineHighlighter = new BreakpointLineTransformer();
            // The transformer is attached to the editor's own TextView here, independent of
            // whichever TextView the margin is later given.
            ParentDocument.textEditor.TextArea.TextView.LineTransformers.Add(BreakpointLineHighlighter);
        }

        /// <summary>
        /// Moves the VisualLinesChanged subscription from the old view to the new one, so a
        /// detached view no longer repaints this margin. The final invalidate draws the margin for
        /// the new view at once.
        /// </summary>
        protected override void OnTextViewChanged(TextView oldTextView, TextView newTextView)
        {
            if (oldTextView != null)
            {
                oldTextView.VisualLinesChanged -= OnRedrawRequested;
            }
            base.OnTextViewChanged(oldTextView, newTextView);
            if (newTextView != null)
            {
                newTextView.VisualLinesChanged += OnRedrawRequested;
            }
            InvalidateVisual();
        }

        private void OnRedrawRequested(object sender, EventArgs e)
        {
            Redraw();
        }

        /// <summary>
        /// Method to draw the breakpoints
        /// </summary>
        private void Redraw()
        {
            if (TextView != null)
            {
                // Only invalidates when visual lines are valid, matching the condition under which
                // OnRender draws any dots.
                if (TextView.VisualLinesValid)
                {
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Dispose method to remove the text from the TextView this margin uses
        /// </summary>
        public void Dispose()
        {
            // Assigning null goes through OnTextViewChanged, which unhooks the VisualLinesChanged
            // handler from the current view.
            TextView = null;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size renderSize = RenderSize;
            drawingContext.DrawRectangle(SystemColors.ControlBrush, null, new Rect(0.0, 0.0, renderSize.Width, renderSize.Height));
            // A one-pixel separator along the right edge; the -0.5 offset keeps the 1.0-wide pen
            // inside the margin.
            drawingContext.DrawLine(new Pen(SystemColors.ControlDarkBrush, 1.0), new Point(renderSize.Width - 0.5, 0.0), new Point(renderSize.Width - 0.5, renderSize.Height));
            TextView textView = TextView;
            if (textView != null && textView.VisualLinesValid)
            {
                Dictionary<int, SmaliBreakpointViewModel> d = new Dictionary<int, SmaliBreakpointViewModel>();
                // Iterates a snapshot copy of the list.
                List<SmaliBreakpointViewModel> bkps = Breakpoints.ToList();
                foreach (SmaliBreakpointViewModel bkpVm in bkps)
                {
                    // Keys the breakpoints by line number so each visible line is a dictionary
                    // lookup instead of a list search.
                    d.Add(bkpVm.LineNumber, bkpVm);
                }
                foreach (VisualLine visualLine in textView.VisualLines)
                {
                    // Only the first document line of a visual line is checked, so a breakpoint on
                    // a line folded into it gets no dot.
                    int lineNumber = visualLine.FirstDocumentLine.LineNumber;
                    SmaliBreakpointViewModel bkp;
                    if (d.TryGetValue(lineNumber, out bkp))
                    {
                        // The vertical middle of the first text row, shifted from document to
                        // margin coordinates by subtracting the scroll offset. The dot is a
                        // radius-6 circle centred 8 pixels from the left, inside the 18-pixel
                        // margin.
                        double y = visualLine.GetTextLineVisualYPosition(visualLine.TextLines[0], VisualYPosition.TextMiddle) - textView.VerticalOffset;
                        drawingContext.DrawEllipse(Brushes.Red, new Pen(Brushes.Red, 0.0), new Point(8.0, y), 6.0, 6.0);
                    }
                }
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            int line = GetLineFromMousePosition(e);
            // GetLineFromMousePosition returns 0 when no line is under the cursor, and document
            // line numbers start at 1.
            if (!e.Handled && line > 0)
            {
                e.Handled = true;
                var bkp = GetBreakpointFromLine(line);
                if (bkp != null)
                { // we're unregistering this breakpoint
                    // The debugger registration is dropped before the breakpoint leaves the list
                    // and the highlighter.
                    bkp.Unregister();
                    Breakpoints.Remove(bkp);

                    BreakpointLineHighlighter.RemoveBreakpointLine(line);
                }
                else //create this breakpoint
                {
                    // A null result means no breakpoint can be built for that line; the event
                    // stays handled and nothing is added.
                    SmaliBreakpoint bkpObj = ParentDocument.GetNewBreakpoint(line);
                    if (bkpObj == null)
                    {
                        Logger.LogError("Can't create breakpoint!");
                        return;
                    }
                    Logger.LogDebug($"Creating breakpoint. Class: '{bkpObj.ClassSignature}', method: '{bkpObj.MethodName}', index: '{bkpObj.Index}'");
                    var newBkp = new SmaliBreakpointViewModel(ParentDocument, line, bkpObj);
                    newBkp.Register();
                    Breakpoints.Add(newBkp);

                    BreakpointLineHighlighter.AddBreakpointLine(line);
                }
                Redraw();
                // The margin redraw only repaints dots; this second redraw repaints the editor
                // text so the transformer's colouring appears or disappears.
                ParentDocument.textEditor.TextArea.TextView.Redraw();
            }
            // Left clicks are marked handled even when no line was hit.
            if (e.ChangedButton == MouseButton.Left)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only forwards to the transformer; this method does not itself redraw the text view.
        /// </summary>
        public void SetActiveDebuggerLine(int line)
        {
            BreakpointLineHighlighter.SetActiveDebuggerLine(line);
        }

        public void ClearActiveDebuggerLine()
        {
            BreakpointLineHighlighter.ClearActiveDebuggerLine();
        }

        private SmaliBreakpointViewModel GetBreakpointFromLine(int line)
        {
            return Breakpoints.FirstOrDefault(bm => bm.LineNumber == line);
        }

        private int GetLineFromMousePosition(MouseEventArgs e)
        {
            TextView textView = TextView;
            if (textView == null)
            {
                return 0;
            }
            // Adding ScrollOffset.Y turns a view-relative mouse position into a document-space
            // visual top: a click at y=10 with the view scrolled 300 down looks up the line at
            // 310.
            VisualLine visualLineFromVisualTop = textView.GetVisualLineFromVisualTop(e.GetPosition(textView).Y + textView.ScrollOffset.Y);
            if (visualLineFromVisualTop == null)
            {
                return 0;
            }
            return visualLineFromVisualTop.FirstDocumentLine.LineNumber;
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Every point in the margin counts as a hit, so clicks on its empty background still
            // reach OnMouseDown.
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Fixed width of 18 pixels; height 0 leaves the vertical size to the layout.
            return new Size(18, 0.0);
        }
    }
}
