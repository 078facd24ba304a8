// Stand-in for ICSharpCode.AvalonEdit (the WPF text editor, not served by any registry here):
// the document model (text, lines, offsets, locations) with its undo stack.
using System;
using System.Collections.Generic;
using System.Text;

namespace ICSharpCode.AvalonEdit.Document
{
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
        int EndOffset { get; }
    }

    public struct TextLocation
    {
        public TextLocation(int line, int column) : this() { Line = line; Column = column; }
        public int Line { get; private set; }
        public int Column { get; private set; }
        public override string ToString() { return "(Line " + Line + " Col " + Column + ")"; }
    }

    /// <summary>One line of a TextDocument; stays the same object while the line exists.</summary>
    public sealed class DocumentLine : ISegment
    {
        internal TextDocument document;
        internal int index;
        internal int offset, length, delimiterLength;

        public int Offset { get { return offset; } }
        public int Length { get { return length; } }
        public int EndOffset { get { return offset + length; } }
        public int TotalLength { get { return length + delimiterLength; } }
        public int DelimiterLength { get { return delimiterLength; } }
        public int LineNumber { get { return index + 1; } }
        public bool IsDeleted { get; internal set; }
        public DocumentLine PreviousLine { get { return IsDeleted || index == 0 ? null : document.lines[index - 1]; } }
        public DocumentLine NextLine { get { return IsDeleted || index + 1 >= document.lines.Count ? null : document.lines[index + 1]; } }
        public override string ToString() { return "[DocumentLine " + LineNumber + " " + offset + "+" + length + "]"; }
    }

    public class DocumentChangeEventArgs : EventArgs
    {
        public DocumentChangeEventArgs(int offset, string removedText, string insertedText)
        {
            Offset = offset; RemovedText = removedText; InsertedText = insertedText;
        }
        public int Offset { get; private set; }
        public string RemovedText { get; private set; }
        public string InsertedText { get; private set; }
    }

    /// <summary>Undo and redo of document changes; changes made inside one update form one step.</summary>
    public sealed class UndoStack
    {
        readonly List<List<DocumentChangeEventArgs>> undo = new List<List<DocumentChangeEventArgs>>();
        readonly List<List<DocumentChangeEventArgs>> redo = new List<List<DocumentChangeEventArgs>>();
        List<DocumentChangeEventArgs> group;
        internal bool replaying;

        public bool CanUndo { get { return undo.Count > 0; } }
        public bool CanRedo { get { return redo.Count > 0; } }

        internal void Push(DocumentChangeEventArgs change, bool grouped)
        {
            if (replaying) return;
            redo.Clear();
            if (grouped && group != null) { group.Add(change); return; }
            var step = new List<DocumentChangeEventArgs> { change };
            undo.Add(step);
            if (grouped) group = step;
        }

        internal void EndGroup() { group = null; }

        public bool Undo(TextDocument doc) { return Replay(doc, undo, redo, true); }
        public bool Redo(TextDocument doc) { return Replay(doc, redo, undo, false); }

        bool Replay(TextDocument doc, List<List<DocumentChangeEventArgs>> from, List<List<DocumentChangeEventArgs>> to, bool back)
        {
            if (from.Count == 0) return false;
            var step = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            replaying = true;
            try
            {
                for (int i = 0; i < step.Count; i++)
                {
                    var c = step[back ? step.Count - 1 - i : i];
                    if (back) doc.Replace(c.Offset, c.InsertedText.Length, c.RemovedText);
                    else doc.Replace(c.Offset, c.RemovedText.Length, c.InsertedText);
                }
            }
            finally { replaying = false; }
            to.Add(step);
            return true;
        }

        public void ClearAll() { undo.Clear(); redo.Clear(); group = null; }
    }

    /// <summary>The text of an editor as lines; lines are 1-based and split on \r\n, \n or \r.</summary>
    public sealed class TextDocument
    {
        readonly StringBuilder text = new StringBuilder();
        internal readonly List<DocumentLine> lines = new List<DocumentLine>();
        int updateLevel;

        public TextDocument() { Rebuild(); }
        public TextDocument(string initialText) : this() { Text = initialText; UndoStack.ClearAll(); }

        public UndoStack UndoStack { get; } = new UndoStack();
        public event EventHandler<DocumentChangeEventArgs> Changed;
        public event EventHandler TextChanged;

        public string Text
        {
            get { return text.ToString(); }
            // A null value becomes empty text here, unlike AvalonEdit, whose Text setter throws
            // ArgumentNullException.
            set { Replace(0, text.Length, value ?? ""); }
        }

        public int TextLength { get { return text.Length; } }
        public int LineCount { get { return lines.Count; } }
        public IList<DocumentLine> Lines { get { return lines.AsReadOnly(); } }

        public char GetCharAt(int offset) { return text[offset]; }
        public string GetText(int offset, int length) { return text.ToString(offset, length); }
        public string GetText(ISegment segment) { return GetText(segment.Offset, segment.Length); }

        public DocumentLine GetLineByNumber(int number)
        {
            if (number < 1 || number > lines.Count) throw new ArgumentOutOfRangeException("number", number, "Line number out of range");
            return lines[number - 1];
        }

        public DocumentLine GetLineByOffset(int offset)
        {
            if (offset < 0 || offset > text.Length) throw new ArgumentOutOfRangeException("offset", offset, "Offset out of range");
            int lo = 0, hi = lines.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (lines[mid].offset <= offset) lo = mid; else hi = mid - 1;
            }
            return lines[lo];
        }

        public int GetOffset(int line, int column)
        {
            var l = GetLineByNumber(line);
            if (column <= 0) return l.Offset;
            return Math.Min(l.Offset + column - 1, l.EndOffset);
        }

        public int GetOffset(TextLocation location) { return GetOffset(location.Line, location.Column); }

        public TextLocation GetLocation(int offset)
        {
            var l = GetLineByOffset(offset);
            return new TextLocation(l.LineNumber, offset - l.Offset + 1);
        }

        public void Insert(int offset, string insertText) { Replace(offset, 0, insertText); }
        public void Remove(int offset, int length) { Replace(offset, length, ""); }

        public void Replace(int offset, int length, string newText)
        {
            // A null newText counts as empty here, so Insert with null does nothing and Replace
            // with null only removes; AvalonEdit throws ArgumentNullException for null text.
            newText = newText ?? "";
            if (offset < 0 || length < 0 || offset + length > text.Length) throw new ArgumentOutOfRangeException("offset");
            string removed = text.ToString(offset, length);
            if (removed.Length == 0 && newText.Length == 0) return;
            int first = GetLineByOffset(offset).index, last = GetLineByOffset(offset + length).index;
            int oldCount = lines.Count;
            text.Remove(offset, length).Insert(offset, newText);
            UpdateLines(first, last, oldCount);
            var change = new DocumentChangeEventArgs(offset, removed, newText);
            UndoStack.Push(change, updateLevel > 0);
            Changed?.Invoke(this, change);
            // TextChanged is raised after every single change here, also between BeginUpdate and
            // EndUpdate, unlike AvalonEdit, which raises it once when the outermost update ends.
            TextChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Groups the changes until the returned object is disposed into one undo step.</summary>
        public IDisposable RunUpdate()
        {
            BeginUpdate();
            return new Update(this);
        }

        public void BeginUpdate() { updateLevel++; }

        public void EndUpdate()
        {
            // An EndUpdate without a matching BeginUpdate is silently ignored here; AvalonEdit
            // throws InvalidOperationException when no update is active.
            if (updateLevel == 0) return;
            if (--updateLevel == 0) UndoStack.EndGroup();
        }

        sealed class Update : IDisposable
        {
            TextDocument doc;
            public Update(TextDocument d) { doc = d; }
            public void Dispose() { if (doc != null) doc.EndUpdate(); doc = null; }
        }

        List<int[]> ScanLines()
        {
            var result = new List<int[]>();
            int start = 0, i = 0, n = text.Length;
            while (i < n)
            {
                char c = text[i];
                if (c == '\r' || c == '\n')
                {
                    int delim = c == '\r' && i + 1 < n && text[i + 1] == '\n' ? 2 : 1;
                    result.Add(new[] { start, i - start, delim });
                    i += delim;
                    start = i;
                }
                else i++;
            }
            result.Add(new[] { start, n - start, 0 });
            return result;
        }

        void Rebuild()
        {
            foreach (var l in lines) l.IsDeleted = true;
            lines.Clear();
            var scan = ScanLines();
            foreach (var s in scan) lines.Add(new DocumentLine { document = this });
            Renumber(scan);
        }

        // Lines before the changed ones and after them keep their objects; the first changed line keeps
        // its object, the other old ones are deleted and new ones are made for the new text.
        void UpdateLines(int first, int last, int oldCount)
        {
            var scan = ScanLines();
            int tail = oldCount - last - 1;
            int middle = scan.Count - first - tail;
            if (middle < 1) { Rebuild(); return; }
            var newLines = new List<DocumentLine>(scan.Count);
            for (int i = 0; i < first; i++) newLines.Add(lines[i]);
            newLines.Add(lines[first]);
            for (int i = first + 1; i <= last; i++) lines[i].IsDeleted = true;
            for (int i = 1; i < middle; i++) newLines.Add(new DocumentLine { document = this });
            for (int i = last + 1; i < oldCount; i++) newLines.Add(lines[i]);
            lines.Clear();
            lines.AddRange(newLines);
            Renumber(scan);
        }

        void Renumber(List<int[]> scan)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                var l = lines[i];
                l.index = i;
                l.offset = scan[i][0];
                l.length = scan[i][1];
                l.delimiterLength = scan[i][2];
            }
        }
    }
}
