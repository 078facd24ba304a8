/*
 * Colours a whole M10 line grey when its trimmed text starts with one of the prefixes in
 * HideUnknownDataElementGenerator.UnwantedNodes. The greyed lines are therefore the same lines
 * whose text that generator hides.
 */
using System.Linq;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace DALSAFEN.Windows.Documents.M10
{
    /// <summary>
    /// Greys out the lines of an M10 document that hold data of unknown meaning.
    /// </summary>
    public class GreyOutUnknownDataLineTransformer : DocumentColorizingTransformer
    {
        private readonly TextDocument Document;

        public GreyOutUnknownDataLineTransformer(TextDocument document)
        {
            Document = document;
        }

        protected override void ColorizeLine(DocumentLine line)
        {
            // Trimmed so that indented XML lines match the prefixes.
            string lineText = Document.GetText(line).Trim();
            if (HideUnknownDataElementGenerator.UnwantedNodes.Any(s => lineText.StartsWith(s)))
            {
                ChangeLinePart(line.Offset, line.EndOffset, e => e.TextRunProperties.SetForegroundBrush(Brushes.Gray));
            }
        }
    }
}
