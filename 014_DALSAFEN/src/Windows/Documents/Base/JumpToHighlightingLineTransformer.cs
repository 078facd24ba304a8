using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using System.Windows;

namespace DALSAFEN.Windows.Documents.Base
{
    /// <summary>
    /// Helper class for search and various coloring services.
    /// </summary>
    public class JumpToHighlightingLineTransformer : DocumentColorizingTransformer
    {
        /// <summary>
        /// Every line we're about to highlight is underlined.
        /// </summary>
        private readonly TextDecorationCollection TextDecorations;

        /// <summary>
        /// Constructor for JumpToHighlightinglineTransformer
        /// </summary>
        public JumpToHighlightingLineTransformer()
        {
            // One shared collection is reused for every element, so each change here affects all
            // underlined text.
            TextDecorations = new TextDecorationCollection();

            var textDecoration = new TextDecoration(TextDecorationLocation.Underline, new Pen(Brushes.Blue, 1.0), 1.0, TextDecorationUnit.Pixel, TextDecorationUnit.Pixel);
            TextDecorations.Add(textDecoration);
        }

        /// <summary>
        /// Is highlighting enabled.
        /// </summary>
        public bool IsEnabled { private get; set; }

        /// <summary>
        /// The line number we're looking to transform.
        /// </summary>
        public int LineNumber { private get; set; }

        /// <summary>
        /// The offset after which we are to start transformations
        /// </summary>
        public int StartOffset { private get; set; }

        /// <summary>
        /// The offset after which we are to stop transformations
        /// </summary>
        public int EndOffset { private get; set; }

        /// <summary>
        /// Override method to colour the lines of interest.
        /// </summary>
        /// <param name="line">The line to check</param>
        protected override void ColorizeLine(DocumentLine line)
        {
            if (IsEnabled && line.LineNumber == LineNumber)
            {
                int startOffset = StartOffset;
                int endOffset = EndOffset;
                // Both offsets are clamped to the line end; e.g. start 120, end 150 on a line
                // ending at 130 gives 130..130, which ChangeLinePart leaves undecorated.
                if (startOffset > line.EndOffset)
                {
                    startOffset = line.EndOffset;
                }
                if (endOffset > line.EndOffset)
                {
                    endOffset = line.EndOffset;
                }
                // After clamping, a start past the end collapses to an empty range instead of an
                // invalid one.
                if (startOffset > endOffset)
                {
                    startOffset = endOffset;
                }
                // Offsets below line.Offset are not clamped, so callers must pass offsets on this
                // line.
                int changeStart = startOffset;
                int changeEnd = endOffset;
                ChangeLinePart(changeStart, changeEnd, delegate(VisualLineElement e)
                {
                    // Only the decoration is set; colours come from other transformers.
                    e.TextRunProperties.SetTextDecorations(TextDecorations);
                });
            }
        }
    }
}
