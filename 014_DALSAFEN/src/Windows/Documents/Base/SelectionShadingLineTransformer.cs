using System;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace DALSAFEN.Windows.Documents.Base
{
    /// <summary>
    /// Shades every other occurrence of the selected text, so the uses of a register or label
    /// stand out.
    /// </summary>
    public class SelectionShadingLineTransformer : DocumentColorizingTransformer
    {
        private static readonly Brush ShadingBrush = new SolidColorBrush(Color.FromArgb(80, 255, 200, 0));

        /// <summary>
        /// The text to look for; nothing is shaded while it is empty or spans lines.
        /// </summary>
        public string SelectedText { get; set; }

        /// <summary>
        /// Offset of the selection itself, which is left unshaded.
        /// </summary>
        public int SelectionStart { get; set; }

        protected override void ColorizeLine(DocumentLine line)
        {
            if (string.IsNullOrWhiteSpace(SelectedText) || SelectedText.Contains("\n"))
                return;

            string lineText = CurrentContext.Document.GetText(line);
            int index = lineText.IndexOf(SelectedText, StringComparison.Ordinal);
            while (index >= 0)
            {
                int start = line.Offset + index;
                if (start != SelectionStart)
                {
                    ChangeLinePart(start, start + SelectedText.Length,
                        e => e.TextRunProperties.SetBackgroundBrush(ShadingBrush));
                }
                index = lineText.IndexOf(SelectedText, index + SelectedText.Length, StringComparison.Ordinal);
            }
        }
    }
}
