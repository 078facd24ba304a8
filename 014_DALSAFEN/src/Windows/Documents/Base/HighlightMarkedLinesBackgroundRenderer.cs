/*
 * Paints a translucent blue band behind every line held in MarkedLines, on the background layer of
 * an AvalonEdit text view. Callers edit the list directly, and the next Draw picks up the change.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace DALSAFEN.Windows.Documents.Base
{
    /// <summary>
    /// Highlight marked lines.
    /// </summary>
    public class HighlightMarkedLinesBackgroundRenderer : IBackgroundRenderer
    {
        /// <summary>
        /// Holds DocumentLine objects rather than line numbers, so a marked line keeps following
        /// its own text when edits above it move it.
        /// </summary>
        public List<DocumentLine> MarkedLines { get; private set; }

        public HighlightMarkedLinesBackgroundRenderer()
        {
            MarkedLines = new List<DocumentLine>();
        }

        /// <summary>
        /// Gives us the layer to render on.
        /// </summary>
        public KnownLayer Layer
        {
            get { return KnownLayer.Background; }
        }

        /// <summary>
        /// Override method to draw the backgrounds
        /// </summary>
        /// <param name="textView">The TextView to us</param>
        /// <param name="drawingContext">The document's DrawingContext</param>
        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            textView.EnsureVisualLines();
            foreach (DocumentLine line in MarkedLines)
            {
                // Null entries and lines already removed from the document are skipped, not drawn.
                if (line == null || line.IsDeleted) continue;

                foreach (var rect in BackgroundGeometryBuilder.GetRectsForSegment(textView, line))
                {
                    try
                    {
                        // The band uses the view's full ActualWidth rather than the segment's
                        // width, so it spans the whole row. Alpha 60 of 255 keeps the text
                        // readable.
                        drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(60, 0, 0, 255)), null,
                                                     new Rect(rect.Location, new Size(textView.ActualWidth, rect.Height)));
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
