using System.Linq;
using System.Windows;
using System.Windows.Media;
using DevComponents.WpfRibbon;
using DALSAFEN.Windows.Misc;

namespace DALSAFEN.Windows.Documents.Smali
{
    /// <summary>
    /// A very simple tooltip that allows changing the ToolTip's Background binding the keyboard
    /// </summary>
    public class ColorPreviewToolTip : BackgroundChangingToolTip
    {
        /// <summary>
        /// Colour filled rectangle
        /// </summary>
        private readonly System.Windows.Shapes.Rectangle Rect;
        
        /// <summary>
        /// Single constructor
        /// </summary>
        public ColorPreviewToolTip()
        {
            Rect = new System.Windows.Shapes.Rectangle
            {
                Width = 150, Height = 50,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 7, 0)
            };
            // The rectangle is the tooltip's only content; the Color setter only refills it.
            Content = Rect;
        }

        /// <summary>
        /// use this to color the small colour rectangle
        /// </summary>
        public Brush Color
        {
            set
            {
                // Write-only: the current brush cannot be read back through this property.
                Rect.Fill = value;
            }
        }
    }

    /// <summary>
    /// A very simple tooltip that shows a FlowDocument
    /// </summary>
    public class FlowDocumentToolTip : DevComponents.WpfRibbon.SuperToolTip
    {
        /// <summary>
        /// FlowDocument box
        /// </summary>
        private readonly System.Windows.Controls.FlowDocumentScrollViewer Reader;

        /// <summary>
        /// single constructor
        /// </summary>
        public FlowDocumentToolTip()
        {
            // Vertical scrolling is off, so a long document is clipped to the tooltip height
            // rather than scrolled.
            Reader = new System.Windows.Controls.FlowDocumentScrollViewer {VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled};
            Content = Reader;
        }

        /// <summary>
        /// Document of this document
        /// </summary>
        public System.Windows.Documents.FlowDocument Document
        {
            set
            {
                Reader.Document = value;
            }
        }
    }

    /// <summary>
    /// Highlight the current line.
    /// </summary>
    public class HighlightCurrentLineBackgroundRenderer : ICSharpCode.AvalonEdit.Rendering.IBackgroundRenderer
    {
        /// <summary>
        /// The SmaliDocument to higlight this line in
        /// </summary>
        private readonly SmaliDocument Document;

        /// <summary>
        /// single Constructor
        /// </summary>
        /// <param name="doc">SmaliDocument</param>
        public HighlightCurrentLineBackgroundRenderer(SmaliDocument doc)
        {
            Document = doc;
        }

        /// <summary>
        /// Gives us the layer to render on.
        /// </summary>
        public ICSharpCode.AvalonEdit.Rendering.KnownLayer Layer
        {
            get { return ICSharpCode.AvalonEdit.Rendering.KnownLayer.Background; }
        }

        /// <summary>
        /// Override method to draw the backgrounds
        /// </summary>
        /// <param name="textView">The TextView to us</param>
        /// <param name="drawingContext">The document's DrawingContext</param>
        public void Draw(ICSharpCode.AvalonEdit.Rendering.TextView textView, System.Windows.Media.DrawingContext drawingContext)
        {
            // CaretOffset is always within the document, so this finds the caret line; the null
            // check covers only an unexpected empty result.
            ICSharpCode.AvalonEdit.Document.DocumentLine line = Document.textEditor.Document.GetLineByOffset(Document.textEditor.CaretOffset);
            if (line == null)
            {
                return;
            }
            textView.EnsureVisualLines();
            // EnsureVisualLines above is required, since GetRectsForSegment only returns
            // rectangles for lines already built.
            var rectangles = ICSharpCode.AvalonEdit.Rendering.BackgroundGeometryBuilder.GetRectsForSegment(textView, line).ToList();
            foreach (var rectangle in rectangles)
            {
                try
                {
                    // The rectangle is widened to the full view width so the highlight spans the
                    // whole row, not just the text; alpha 65 keeps text readable.
                    drawingContext.DrawRectangle(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(65, 255, 253, 0)), null, 
                        new Rect(rectangle.Location, new Size(textView.ActualWidth, rectangle.Height)));
                }
                catch (System.Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Highlight the current Smali method.
    /// </summary>
    public class HighlightCurrentMethodBackgroundRenderer : ICSharpCode.AvalonEdit.Rendering.IBackgroundRenderer
    {
        /// <summary>
        /// The SmaliDocument to highlight the method in
        /// </summary>
        private readonly SmaliDocument Document;

        /// <summary>
        /// Single constructor
        /// </summary>
        /// <param name="doc">The SmaliDocument instance</param>
        public HighlightCurrentMethodBackgroundRenderer(SmaliDocument doc)
        {
            Document = doc;
        }

        /// <summary>
        /// Gives us the layer to render on.
        /// </summary>
        public ICSharpCode.AvalonEdit.Rendering.KnownLayer Layer
        {
            get { return ICSharpCode.AvalonEdit.Rendering.KnownLayer.Background; }
        }

        /// <summary>
        /// Override method to draw the backgrounds
        /// </summary>
        /// <param name="textView">The TextView to us</param>
        /// <param name="drawingContext">The document's DrawingContext</param>
        public void Draw(ICSharpCode.AvalonEdit.Rendering.TextView textView, System.Windows.Media.DrawingContext drawingContext)
        {
            if (Document.textEditor.Document == null) return;
            var line = Document.textEditor.Document.GetLineByOffset(Document.textEditor.CaretOffset);

            // On the first line there is no previous line to end the upper segment, so nothing is
            // drawn.
            if (line.PreviousLine == null) return;

            textView.EnsureVisualLines();

            try
            {
                // Both bounds are inclusive, so a caret exactly on a method's start or end offset
                // counts as inside it.
                var method = Document.SmaliFileViewModel.SmaliFile.SmaliMethods.FirstOrDefault(m => m.SourceOffset <= Document.textEditor.CaretOffset &&
                                Document.textEditor.CaretOffset <= m.SourceEndOffset);
                if (method != null)
                {
                    // Upper segment runs from method start to the start of the line before the
                    // caret line; the caret line itself is left unshaded.
                    var segment = new ICSharpCode.AvalonEdit.Editing.SelectionSegment(method.SourceOffset, line.PreviousLine.Offset);
                    // NextLine is null on the last line; the resulting exception is caught below
                    // and only logged.
                    var backSegment = new ICSharpCode.AvalonEdit.Editing.SelectionSegment(line.NextLine.Offset, method.SourceEndOffset);

                    var onMethodStart = method.Offset == line.Offset;
                    // When the text after the caret line starts on the caret line itself, the
                    // caret is on the method's final line and the lower part is skipped.
                    var isAtEndOfMethod = Document.textEditor.Document.GetLineByOffset(backSegment.Offset).LineNumber == line.LineNumber;

                    // Skips the upper part when the caret is on the method start or when the
                    // method begins on the caret line.
                    if (!onMethodStart && Document.textEditor.Document.GetLineByOffset(segment.Offset) != line)
                    {
                        var rectangles = ICSharpCode.AvalonEdit.Rendering.BackgroundGeometryBuilder.GetRectsForSegment(textView, segment).ToList();
                        foreach (var rectangle in rectangles)
                        {
                            try
                            {
                                drawingContext.DrawRectangle(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(28, 203, 203, 190)), null,
                                    new Rect(rectangle.Location, new Size(textView.ActualWidth, rectangle.Height)));
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }

                    if (!isAtEndOfMethod)
                    {
                        var rectangles = ICSharpCode.AvalonEdit.Rendering.BackgroundGeometryBuilder.GetRectsForSegment(textView, backSegment).ToList();
                        foreach (var rectangle in rectangles)
                        {
                            try
                            {
                                drawingContext.DrawRectangle(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(28, 203, 203, 190)), null,
                                    new Rect(rectangle.Location, new Size(textView.ActualWidth, rectangle.Height)));
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure just leaves the method unhighlighted for this frame instead of
                // breaking rendering.
                LogFramework.Logger.LogDebug("Can't highlight current method, exception: " + ex.Message);
            }
        }
    }
}
