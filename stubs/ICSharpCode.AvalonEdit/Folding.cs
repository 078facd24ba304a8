// Stand-in for ICSharpCode.AvalonEdit (the WPF text editor, not served by any registry here):
// folding sections kept per text area and computed by folding strategies. The stand-in draws no
// fold markers; IsFolded is state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>A fold to be created by FoldingManager.UpdateFoldings.</summary>
    public class NewFolding : ISegment
    {
        public NewFolding() { }
        public NewFolding(int start, int end)
        {
            if (start > end) throw new ArgumentException("'start' must be less than 'end'");
            StartOffset = start;
            EndOffset = end;
        }
        public int StartOffset { get; set; }
        public int EndOffset { get; set; }
        public string Name { get; set; }
        public bool DefaultClosed { get; set; }
        int ISegment.Offset { get { return StartOffset; } }
        int ISegment.Length { get { return EndOffset - StartOffset; } }
    }

    public sealed class FoldingSection : ISegment
    {
        internal FoldingSection(FoldingManager manager, int start, int end)
        {
            Manager = manager;
            StartOffset = start;
            EndOffset = end;
        }
        internal FoldingManager Manager { get; private set; }
        public int StartOffset { get; internal set; }
        public int EndOffset { get; internal set; }
        public int Length { get { return EndOffset - StartOffset; } }
        public string Title { get; set; }
        public bool IsFolded { get; set; }
        int ISegment.Offset { get { return StartOffset; } }
    }

    public class FoldingManager
    {
        readonly List<FoldingSection> foldings = new List<FoldingSection>();

        public FoldingManager(TextDocument document)
        {
            Document = document;
            document.Changed += Document_Changed;
        }

        public TextDocument Document { get; private set; }
        public IEnumerable<FoldingSection> AllFoldings { get { return foldings.ToList(); } }

        public static FoldingManager Install(TextArea textArea)
        {
            return new FoldingManager(textArea.Document);
        }

        /// <summary>Replaces the foldings by the new ones; a section whose range and name still match keeps its IsFolded.</summary>
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            var old = foldings.ToList();
            foldings.Clear();
            foreach (var nf in newFoldings.OrderBy(n => n.StartOffset))
            {
                if (firstErrorOffset >= 0 && nf.StartOffset >= firstErrorOffset)
                {
                    // Behind the first error the old sections are kept as they are.
                    continue;
                }
                // A section keeps its IsFolded here only when start, end and title all match;
                // AvalonEdit's FoldingManager matches an old section by its start offset alone and
                // then takes over the new length and title.
                var keep = old.FirstOrDefault(o => o.StartOffset == nf.StartOffset && o.EndOffset == nf.EndOffset && o.Title == nf.Name);
                if (keep != null) { old.Remove(keep); foldings.Add(keep); continue; }
                var f = new FoldingSection(this, nf.StartOffset, nf.EndOffset) { Title = nf.Name, IsFolded = nf.DefaultClosed };
                foldings.Add(f);
            }
            if (firstErrorOffset >= 0)
                foldings.AddRange(old.Where(o => o.StartOffset >= firstErrorOffset));
            foldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
        }

        void Document_Changed(object sender, DocumentChangeEventArgs e)
        {
            int removedEnd = e.Offset + e.RemovedText.Length, delta = e.InsertedText.Length - e.RemovedText.Length;
            foreach (var f in foldings.ToList())
            {
                f.StartOffset = Move(f.StartOffset, e.Offset, removedEnd, delta);
                f.EndOffset = Move(f.EndOffset, e.Offset, removedEnd, delta);
                if (f.EndOffset <= f.StartOffset) foldings.Remove(f);
            }
        }

        static int Move(int offset, int start, int removedEnd, int delta)
        {
            if (offset <= start) return offset;
            if (offset >= removedEnd) return offset + delta;
            return start;
        }
    }

    public abstract class AbstractFoldingStrategy
    {
        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            int firstErrorOffset;
            var foldings = CreateNewFoldings(document, out firstErrorOffset);
            manager.UpdateFoldings(foldings, firstErrorOffset);
        }

        public abstract IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset);
    }

    /// <summary>Folds each XML element that spans more than one line.</summary>
    public class XmlFoldingStrategy : AbstractFoldingStrategy
    {
        public bool ShowAttributesWhenFolded { get; set; }

        public override IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            var result = new List<NewFolding>();
            firstErrorOffset = -1;
            try
            {
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (var reader = XmlReader.Create(new System.IO.StringReader(document.Text), settings))
                {
                    var info = (IXmlLineInfo)reader;
                    var open = new Stack<Tuple<int, string>>();
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // The reader stands on the name; the element starts one character before.
                            int start = document.GetOffset(info.LineNumber, info.LinePosition - 1);
                            string title = Title(reader);
                            if (!reader.IsEmptyElement) open.Push(Tuple.Create(start, title));
                            else AddIfMultiline(document, result, start, EndOfTag(document, start), title);
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement && open.Count > 0)
                        {
                            var o = open.Pop();
                            int end = EndOfTag(document, document.GetOffset(info.LineNumber, info.LinePosition - 2));
                            AddIfMultiline(document, result, o.Item1, end, o.Item2);
                        }
                        else if (reader.NodeType == XmlNodeType.Comment)
                        {
                            int start = document.GetOffset(info.LineNumber, info.LinePosition - 4);
                            int close = document.Text.IndexOf("-->", start + 4, StringComparison.Ordinal);
                            int end = close < 0 ? document.TextLength : close + 3;
                            AddIfMultiline(document, result, start, end, "<!--" + FirstLine(reader.Value) + "-->");
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                // Not well-formed: no folds rather than half of them.
                result.Clear();
                // AvalonEdit's XmlFoldingStrategy reports the offset where reading failed and
                // keeps the folds found before it; here every fold is dropped and 0 is reported,
                // so UpdateFoldings keeps all old sections unchanged.
                firstErrorOffset = 0;
            }
            result.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
            return result;
        }

        string Title(XmlReader reader)
        {
            var sb = new StringBuilder("<").Append(reader.Name);
            if (ShowAttributesWhenFolded && reader.HasAttributes)
            {
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);
                    sb.Append(' ').Append(reader.Name).Append("=\"").Append(reader.Value).Append('"');
                }
                reader.MoveToElement();
            }
            return sb.Append('>').ToString();
        }

        static string FirstLine(string s)
        {
            s = s.Trim();
            int i = s.IndexOfAny(new[] { '\r', '\n' });
            return i < 0 ? s : s.Substring(0, i) + "...";
        }

        static int EndOfTag(TextDocument document, int from)
        {
            for (int i = from; i < document.TextLength; i++)
                if (document.GetCharAt(i) == '>') return i + 1;
            return document.TextLength;
        }

        static void AddIfMultiline(TextDocument document, List<NewFolding> result, int start, int end, string title)
        {
            if (end <= start || document.GetLineByOffset(start) == document.GetLineByOffset(end)) return;
            result.Add(new NewFolding(start, end) { Name = title });
        }
    }
}
