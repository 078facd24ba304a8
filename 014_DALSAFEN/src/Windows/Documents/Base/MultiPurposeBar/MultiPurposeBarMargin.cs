/*
 * An editor margin that shows small per-line markers beside the text and lets the user act on
 * them. Elements are registered with a line number. On each render the margin walks the visible
 * lines and draws each line's elements into slots from GetRenderRect, scaled by the font size
 * ratio. Hovering over a line with several elements, or with one that asks for it, opens a delayed
 * pop-up showing them enlarged. A left click on a line with a single element that does not ask for
 * a pop-up calls HandleClick directly. Repaints follow the text view's VisualLinesChanged and each
 * element's VisualUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using AppSettings;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Utils;
using LogFramework;
using Utilities;
using DALSAFEN.Windows.Documents.Base.MultiPurposeBar.BarElements;
using DALSAFEN.Windows.MainWindow.ViewModel;
using DALSAFEN.Windows.Misc;

namespace DALSAFEN.Windows.Documents.Base.MultiPurposeBar
{
    public class MultiPurposeBarMargin : AbstractMargin, IDisposable
    {
        /// <summary>
        /// Elements are kept in registration order, and that order decides each element's slot
        /// within its line.
        /// </summary>
        private readonly List<IBarElement> Elements;
        private readonly BaseDocument ParentDocument;
        private readonly Brush BackgroundBrush;
        private readonly Pen SeperatorPen;
        /// <summary>
        /// The pop-up is created once and reused; each hover swaps its content through SetElements.
        /// </summary>
        private readonly MultiPurposeBarPopUp ElementPopUp;

        public MultiPurposeBarMargin(BaseDocument document)
        {
            ParentDocument = document;
            Elements = new List<IBarElement>();
            BackgroundBrush = new SolidColorBrush(Colors.White);
            SeperatorPen = new Pen(SystemColors.ControlDarkBrush, 1);

            ElementPopUp = new MultiPurposeBarPopUp(this);
            MouseMove += MultiPurposeBarMargin_MouseMove;
            ElementPopUp.MouseLeave += ElementPopUp_MouseLeave;
            // This subscribes to the main view model's parent, and Dispose removes the handler
            // again.
            MainViewModel.Instance.Parent.PreviewMouseMove += Parent_PreviewMouseMove;
        }

        #region Handling Elements

        /// <summary>
        /// Null and duplicate elements are ignored. Passing false for redraw lets a caller register
        /// many elements and repaint once.
        /// </summary>
        public void RegisterElement(IBarElement element, bool redraw)
        {
            if(element == null)
            {
                return;
            }

            if(Elements.Contains(element))
            {
                return;
            }

            // This subscription is what makes a colour change from HandleClick appear in the
            // margin.
            element.VisualUpdated += element_VisualUpdated;
            Elements.Add(element);

            if(redraw)
            {
                Redraw();
            }
        }

        private void element_VisualUpdated()
        {
            Redraw();
        }

        public void UnregisterElement(IBarElement element)
        {
            if(element == null)
            {
                return;
            }

            if(!Elements.Contains(element))
            {
                return;
            }

            element.VisualUpdated -= element_VisualUpdated;
            Elements.Remove(element);
            Redraw();
        }

        /// <summary>
        /// Unlike UnregisterElement, this method does not trigger a repaint.
        /// </summary>
        public void ClearElements()
        {
            foreach(var element in Elements)
            {
                element.VisualUpdated -= element_VisualUpdated;
            }
            Elements.Clear();
        }

        /// <summary>
        /// Elements are filtered by runtime type, so GetElements&lt;SmaliColorBrushBarElement&gt;()
        /// returns only those, in registration order.
        /// </summary>
        public List<T> GetElements<T>()
        {
            return (from e in Elements
                    where e is T
                    select (T)e).ToList();
        }

        public void ClosePopUp()
        {
            // The pop-up stays open while the pointer is over it, so moving from the margin into
            // the pop-up does not close it.
            if(ElementPopUp.IsMouseOverPopup())
            {
                return;
            }

            ElementPopUp.Close();
        }

        #endregion

        #region Redraw

        /// <summary>
        /// The VisualLinesChanged subscription moves to the new view, so the margin repaints
        /// whenever the view lays out its lines again, such as after scrolling or editing.
        /// </summary>
        protected override void OnTextViewChanged(TextView oldTextView, TextView newTextView)
        {
            if(oldTextView != null)
            {
                oldTextView.VisualLinesChanged -= OnRedrawRequested;
            }

            base.OnTextViewChanged(oldTextView, newTextView);

            if(newTextView != null)
            {
                newTextView.VisualLinesChanged += OnRedrawRequested;
            }

            InvalidateVisual();
        }

        private void OnRedrawRequested(object sender, EventArgs e)
        {
            Redraw();
        }

        public void Redraw()
        {
            // Painting needs valid visual lines; if they are not valid, the repaint is skipped and
            // the next VisualLinesChanged requests it again.
            if(TextView != null && TextView.VisualLinesValid)
            {
                InvalidateVisual();
            }
        }

        #endregion

        #region Rendering

        protected override void OnRender(DrawingContext drawingContext)
        {
            //Render Background Box
            drawingContext.DrawRectangle(BackgroundBrush, null, new Rect(0, 0, RenderSize.Width, RenderSize.Height));
            // The separator is drawn half a pixel inside the right edge so that the 1-pixel line
            // covers whole pixels.
            drawingContext.DrawLine(SeperatorPen, new Point(RenderSize.Width - 0.5, 0), new Point(RenderSize.Width - 0.5, RenderSize.Height));

            //Render Item Boxes
            if(TextView == null || !TextView.VisualLinesValid)
            {
                return;
            }
            
            // Only lines currently laid out are visited, so elements on lines scrolled out of view
            // are never drawn.
            foreach(var line in TextView.VisualLines)
            {
                // Elements are matched against each visual line's first document line only, so
                // elements on further document lines inside the same visual line are not drawn.
                int lineNumber = line.FirstDocumentLine.LineNumber;

                var elementsInCurrentLine = GetElementsFromLine(lineNumber);
                if(!elementsInCurrentLine.Any())
                {
                    continue;
                }

                double lineStart = GetVerticalLineCenter(line);
                var counter = 0;
                var margin = GetScale();
                foreach(var element in elementsInCurrentLine)
                {
                    // At scale 1, elements sit 3 pixels in from the left inside a 12-pixel square,
                    // which leaves 3 pixels on the right of the 18-pixel width set by
                    // MeasureOverride.
                    element.Render(drawingContext, GetRenderRect(lineStart, 3 * margin, 12 * margin, elementsInCurrentLine.Count, counter));
                    counter++;
                }
            }
        }

        private double GetVerticalLineCenter(VisualLine line)
        {
            // LineMiddle is measured in document space, and subtracting VerticalOffset converts it
            // to the margin's own coordinates.
            return line.GetTextLineVisualYPosition(line.TextLines[0], VisualYPosition.LineMiddle) - TextView.VerticalOffset;
        }

        /// <summary>
        /// Places member memberIndex of memberCount inside a square of side unifiedRectSize,
        /// centred vertically on verticalCenter. For example, with size 12 and centre 50, one
        /// member fills 12×12 at top 44, and two become 6×12 halves. Three put two 6×6 cells on top
        /// at top 44 and a third below at left plus 3, top 50. Four or more form a 2×2 grid. Tops
        /// are pixel-snapped, and an index outside the layout logs a fatal error and returns an
        /// empty Rect.
        /// </summary>
        public static Rect GetRenderRect(double verticalCenter, double leftMargin, double unifiedRectSize, int memberCount, int memberIndex)
        {
            double size;
            double rectSize;
            Rect rect;
            switch(memberCount)
            {
                case 1:
                    size = unifiedRectSize;
                    rectSize = unifiedRectSize;
                    rect = new Rect(leftMargin, PixelSnapHelpers.Round(verticalCenter - (rectSize / 2), 1), size, rectSize);
                    break;
                case 2:
                    size = unifiedRectSize / 2;
                    rectSize = unifiedRectSize;
                    switch(memberIndex)
                    {
                        case 0:
                            rect = new Rect(leftMargin, PixelSnapHelpers.Round(verticalCenter - (rectSize / 2), 1), size, rectSize);
                            break;
                        case 1:
                            rect = new Rect(leftMargin + size, PixelSnapHelpers.Round(verticalCenter - (rectSize / 2), 1), size, rectSize);
                            break;
                        default:
                            Logger.LogFatalError("MemberIndex is bigger than memberCount!!!");
                            rect = new Rect();
                            break;
                    }
                    break;
                case 3:
                    size = unifiedRectSize / 2;
                    rectSize = unifiedRectSize / 2;
                    switch(memberIndex)
                    {
                        case 0:
                            rect = new Rect(leftMargin, PixelSnapHelpers.Round(verticalCenter - rectSize, 1), size, rectSize);
                            break;
                        case 1:
                            rect = new Rect(leftMargin + size, PixelSnapHelpers.Round(verticalCenter - rectSize, 1), size, rectSize);
                            break;
                        case 2:
                            rect = new Rect(leftMargin + size / 2, PixelSnapHelpers.Round(verticalCenter, 1), size, rectSize);
                            break;
                        default:
                            Logger.LogFatalError("MemberIndex is bigger than memberCount!!!");
                            rect = new Rect();
                            break;
                    }
                    break;
                default:
                    size = unifiedRectSize / 2;
                    rectSize = unifiedRectSize / 2;
                    switch(memberIndex)
                    {
                        case 0:
                            rect = new Rect(leftMargin, PixelSnapHelpers.Round(verticalCenter - rectSize, 1), size, rectSize);
                            break;
                        case 1:
                            rect = new Rect(leftMargin + size, PixelSnapHelpers.Round(verticalCenter - rectSize, 1), size, rectSize);
                            break;
                        case 2:
                            rect = new Rect(leftMargin, PixelSnapHelpers.Round(verticalCenter, 1), size, rectSize);
                            break;
                        case 3:
                            rect = new Rect(leftMargin + size, PixelSnapHelpers.Round(verticalCenter, 1), size, rectSize);
                            break;
                        default:
                            Logger.LogFatalError("MemberIndex is bigger than MemberCount!!!");
                            rect = new Rect();
                            break;
                    }
                    break;
            }

            return rect;
        }

        #endregion

        #region MouseEvts

        private void Parent_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Any mouse move in the parent closes the pop-up and cancels a pending delayed open,
            // unless the pointer is over the pop-up.
            ClosePopUp();
        }

        private void ElementPopUp_MouseLeave(object sender, MouseEventArgs e)
        {
            ClosePopUp();
        }

        private void MultiPurposeBarMargin_MouseMove(object sender, MouseEventArgs e)
        {
            // No pop-up is shown while the parent is not active.
            if(!MainViewModel.Instance.Parent.IsActive)
            {
                return;
            }

            var line = GetLineFromMousePosition(e);
            var visualLine = TextView.GetVisualLine(line);
            if(visualLine == null)
            {
                return;
            }

            var elementsInCurrentLine = GetElementsFromLine(line);

            // The cursor is reset on every move; the hand cursor is set only for a line whose
            // single element is clicked directly.
            Cursor = Cursors.Arrow;

            if(elementsInCurrentLine.Count < 1)
            {
                return;
            }

            // A lone element that does not want a pop-up is clicked straight from the margin, so
            // hovering only changes the cursor.
            if(elementsInCurrentLine.Count == 1)
            {
                if(!elementsInCurrentLine.Any(element => element.WantsSinglePopup))
                {
                    Cursor = Cursors.Hand;
                    return;
                }
            }

            double lineStartTop = GetVerticalLineCenter(visualLine);

            // Each move calls Open again, which restarts the delay, so the pop-up appears only
            // once the pointer stays on the line long enough.
            ElementPopUp.SetElements(elementsInCurrentLine);

            // The pop-up is centred horizontally on the margin and vertically on the middle of the
            // line.
            ElementPopUp.SetPosition(ActualWidth / 2, lineStartTop);
            ElementPopUp.Open();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // The event is marked handled so that handlers further up the tree skip it.
            e.Handled = true;

            if(!MainViewModel.Instance.Parent.IsActive)
            {
                return;
            }

            var line = GetLineFromMousePosition(e);

            if(e.ChangedButton == MouseButton.Left)
            {
                // A line number of 0 means there is no line under the pointer, as returned by
                // GetLineFromMousePosition.
                if(line <= 0)
                {
                    return;
                }

                ElementPopUp.Close();

                var elementsInCurrentLine = GetElementsFromLine(line);

                // Lines that use the pop-up are operated by hovering, not by clicking the margin.
                if(elementsInCurrentLine.Count > 1 || elementsInCurrentLine.Any(element => element.WantsSinglePopup))
                {
                    return;
                }
                
                if(elementsInCurrentLine.Count == 1)
                {
                    elementsInCurrentLine[0].HandleClick();
                }
                else
                {
                    CreateNewElementInLine(line);
                }

                // Both the margin and the editor's text view are repainted, because HandleClick
                // may have rewritten the text of the line.
                Redraw();         
                
                var editor = ParentDocument.GetTextEditor();
                if(editor != null)
                {
                    editor.TextArea.TextView.Redraw();
                }
            }
            else if(e.ChangedButton == MouseButton.Right)
            {
                // A right click goes straight to CreateNewElementInLine and skips the line and
                // pop-up checks that the left button uses.
                CreateNewElementInLine(line);
                Redraw();
            }
        }

        private void CreateNewElementInLine(int line)
        {
        }
        
        /// <summary>
        /// This returns a new list, which is empty for a line without elements.
        /// </summary>
        private List<IBarElement> GetElementsFromLine(int line)
        {
            return (from be in Elements
                    where be.LineNumber == line
                    select be).ToList();
        }

        private int GetLineFromMousePosition(MouseEventArgs e)
        {
            var textView = TextView;
            if(textView == null)
            {
                return 0;
            }

            // The pointer's y is relative to the view, so ScrollOffset.Y is added to get the
            // document-space top that GetVisualLineFromVisualTop expects.
            var lineNumber = textView.GetVisualLineFromVisualTop(e.GetPosition(textView).Y + textView.ScrollOffset.Y);
            if(lineNumber == null)
            {
                return 0;
            }

            // Line numbers are 1-based, so 0 can signal that there is no text view or no line at
            // that height.
            return lineNumber.FirstDocumentLine.LineNumber;
        }

        #endregion

        #region IVisualTargetOwner Members

        /// <summary>
        /// Every tested point reports a hit, so the margin receives mouse input across its whole
        /// area.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        #endregion

        #region Size Calculation

        protected override Size MeasureOverride(Size availableSize)
        {
            // The width scales with font size: with a font size of 18 and a default of 12, the
            // scale is 1.5 and the margin is 27 wide.
            return new Size(18 * GetScale(), 0);
        }

        #endregion

        #region Misc

        public void Dispose()
        {
            // Removing the handler stops the parent from holding a reference to this margin and
            // calling into it. Clearing TextView also removes the VisualLinesChanged handler
            // through OnTextViewChanged.
            MainViewModel.Instance.Parent.PreviewMouseMove -= Parent_PreviewMouseMove;
            TextView = null;
        }

        #endregion

        private double GetScale()
        {
            // This is the ratio of the current font size to the default, and it is 1 when the two
            // match.
            return UISettings.Instance.FontSize / UISettings.Instance.DefaultFontSize;
        }
    }
}
