/*
 * Underlines with a wavy pen every line that has an entry in the parent document's SmaliErrors
 * list. A TextDecoration built once from the given brush is reused for each line. AvalonEdit calls
 * ColorizeLine for each visual line, and each call checks the current list, so the marks follow
 * the list each time lines are redrawn.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace DALSAFEN.Windows.Documents.Smali
{
    /// <summary>
    /// Draws a wavy underline under every line that has a smali syntax error.
    /// </summary>
    public class SmaliErrorsLineTransformer : DocumentColorizingTransformer
    {
        private readonly SmaliDocument ParentDocument;
        private readonly TextDecorationCollection WavyDecorationCollection;

        public SmaliErrorsLineTransformer(VisualBrush wavyBrush, SmaliDocument parent)
        {
            ParentDocument = parent;
            // Pen thickness 6 is measured against the font's recommended decoration thickness, so
            // it scales with the font.
            var wavyDecoration = new TextDecoration
            {
                Location = TextDecorationLocation.Underline,
                PenThicknessUnit = TextDecorationUnit.FontRecommended,
                Pen = new Pen(wavyBrush, 6)
            };
            WavyDecorationCollection = new TextDecorationCollection { wavyDecoration };
        }

        protected override void ColorizeLine(DocumentLine line)
        {
            // A missing document or error list draws nothing instead of throwing.
            if (ParentDocument == null || ParentDocument.SmaliErrors == null) return;

            // SmaliError.Line is 1-based, as DocumentLine.LineNumber.
            if (ParentDocument.SmaliErrors.Any(err => err.Line == line.LineNumber))
            {
                // The whole line is marked, because only a line number is compared.
                ChangeLinePart(line.Offset, line.EndOffset,
                    e => e.TextRunProperties.SetTextDecorations(WavyDecorationCollection));
            }
        }
    }
}
