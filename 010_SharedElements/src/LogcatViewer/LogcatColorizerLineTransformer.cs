/*
 * Colors each AvalonEdit line by the level prefix of its logcat text, then highlights every
 * case-insensitive occurrence of the filter text. ColorizeLine reads the line's text from the
 * stored document and picks one foreground brush for the whole line from its first two characters.
 * A second pass repaints each filter match white on dark gray, and because it runs after the level
 * pass, its foreground wins inside matches.
 */
using System.Text.RegularExpressions;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace SharedElements.LogcatViewer
{
    public class LogcatColorizerLineTransformer : DocumentColorizingTransformer
    {
        /// <summary>
        /// Line text is read from this document, so it must be the document the editor renders.
        /// </summary>
        private readonly TextDocument Document;

        public LogcatColorizerLineTransformer(TextDocument doc)
        {
            Document = doc;
        }

        public string FilterText { private get; set; }

        protected override void ColorizeLine(DocumentLine line)
        {
            var lineText = Document.GetText(line.Offset, line.Length);
            // Lines of two characters or fewer get no level color and keep the editor's default
            // foreground; "E/x" is the shortest line that is checked.
            if (lineText.Length > 2)
            {
                var logType = lineText.Substring(0, 2);
                // Any prefix not listed below, such as "N/", leaves the line black.
                Brush brush = Brushes.Black;
                switch (logType)
                {
                    case "A/":
                        brush = Brushes.Green;
                        break;
                    case "D/":
                        brush = Brushes.Blue;
                        break;
                    case "E/":
                        brush = Brushes.Red;
                        break;
                    case "I/":
                        brush = Brushes.Black;
                        break;
                    case "V/":
                        brush = Brushes.Blue;
                        break;
                    case "W/":
                        brush = Brushes.Orange;
                        break;
                }

                ChangeLinePart(line.Offset, line.EndOffset, e =>
                {
                    e.TextRunProperties.SetForegroundBrush(brush);
                });
            }

            if (!string.IsNullOrEmpty(FilterText))
            {
                // Escaping makes the filter literal, so "a.b" matches only "a.b" and never "axb".
                var regex = new Regex(Regex.Escape(FilterText), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
                var matches = regex.Matches(lineText);
                foreach (Match match in matches)
                {
                    // Match.Index is relative to the line text, so the line offset is added. For
                    // "E/Foo" filtered by "foo", Index is 2 and Length is 3, which gives the range
                    // Offset+2 to Offset+5.
                    var start = line.Offset + match.Index;
                    var end = line.Offset + match.Index + match.Length;
                    ChangeLinePart(start, end, e =>
                    {
                        e.TextRunProperties.SetBackgroundBrush(Brushes.DarkGray);
                        e.TextRunProperties.SetForegroundBrush(Brushes.White);
                    });
                }
            }
        }
    }
}
