/*
 * Produces AvalonEdit foldings for smali methods by pairing each line that starts with '.method'
 * with a later '.end method' line. Stacks are used, so the most recently opened method is closed
 * first. A '.end method' with no open method is ignored, and an unclosed '.method' yields no
 * folding. Tags count only at column 0, because lines are not trimmed.
 */
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;

namespace DALSAFEN.Windows.Documents.Smali
{
    public class SmaliMethodFoldingStrategy : AbstractFoldingStrategy
    {
        private const string OpeningTag = ".method";
        private const string ClosingTag = ".end method";
        private readonly Stack<string> Names = new Stack<string>();
        private readonly List<NewFolding> NewFoldings = new List<NewFolding>();
        private readonly Stack<int> StartOffsets = new Stack<int>();

        public override IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            firstErrorOffset = -1;

            // The field collections are reused and cleared on each call; the returned sequence is
            // the NewFoldings field itself.
            NewFoldings.Clear();
            StartOffsets.Clear();
            Names.Clear();

            foreach (var line in document.Lines)
            {
                var text = document.GetText(line.Offset, line.Length);
                if (text.StartsWith(OpeningTag))
                {
                    var startOffset = line.Offset;
                    StartOffsets.Push(startOffset);
                    // The name is the text after '.method ', so '.method public foo()V' gives
                    // 'public foo()V'; Min keeps a bare '.method' line in range and gives it an
                    // empty name.
                    Names.Push(text.Substring(System.Math.Min(OpeningTag.Length + 1, text.Length)));
                }
                else if (text.StartsWith(ClosingTag) && StartOffsets.Any())
                {
                    var startOffset = StartOffsets.Pop();

                    var newFolding = new NewFolding(startOffset, line.Offset + line.Length)
                    {
                        Name = Names.Pop()
                    };
                    NewFoldings.Add(newFolding);
                }
            }

            // Foldings are added in closing order, so they are sorted by start offset as
            // AvalonEdit's folding manager expects.
            NewFoldings.Sort(
                (a, b) => a.StartOffset.CompareTo(b.StartOffset));

            return NewFoldings;
        }
    }
}
