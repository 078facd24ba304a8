using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace DALSAFEN.Windows.Documents.M10
{
    /// <summary>
    /// Hides the text of the lines that hold data of unknown meaning (the Unknown elements of the
    /// M10 XML); M10Document also collapses those lines.
    /// </summary>
    public class HideUnknownDataElementGenerator : VisualLineElementGenerator
    {
        /// <summary>
        /// Starts of the trimmed lines that are hidden.
        /// </summary>
        public static IEnumerable<string> UnwantedNodes
        {
            get { return new[] { "<Unknown" }; }
        }

        public override int GetFirstInterestedOffset(int startOffset)
        {
            // Generators are asked per visual line, so only the line of startOffset is looked at.
            TextDocument document = CurrentContext.Document;
            DocumentLine line = document.GetLineByOffset(startOffset);
            string text = document.GetText(line);
            string trimmed = text.TrimStart();
            if (!UnwantedNodes.Any(s => trimmed.StartsWith(s)))
                return -1;

            int offset = line.Offset + text.Length - trimmed.Length;
            return offset >= startOffset ? offset : -1;
        }

        public override VisualLineElement ConstructElement(int offset)
        {
            // The element takes the rest of the line and shows nothing.
            DocumentLine line = CurrentContext.Document.GetLineByOffset(offset);
            return new VisualLineElement(0, line.EndOffset - offset);
        }
    }
}
