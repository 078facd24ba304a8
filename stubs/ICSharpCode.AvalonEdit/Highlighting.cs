// Stand-in for ICSharpCode.AvalonEdit (the WPF text editor, not served by any registry here):
// syntax highlighting definitions loaded from .xshd (version 2 format), the highlighter that
// splits a document line into coloured sections, and the runs built from them for printing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
        HighlightingRuleSet MainRuleSet { get; }
        HighlightingRuleSet GetNamedRuleSet(string name);
        HighlightingColor GetNamedColor(string name);
    }

    public interface IHighlightingDefinitionReferenceResolver
    {
        IHighlightingDefinition GetDefinition(string name);
    }

    public abstract class HighlightingBrush
    {
        public abstract Brush GetBrush(Rendering.ITextRunConstructionContext context);
    }

    public sealed class SimpleHighlightingBrush : HighlightingBrush
    {
        readonly SolidColorBrush brush;
        public SimpleHighlightingBrush(Color color) { brush = new SolidColorBrush(color); brush.Freeze(); }
        public override Brush GetBrush(Rendering.ITextRunConstructionContext context) { return brush; }
        public override string ToString() { return brush.ToString(); }
    }

    public class HighlightingColor
    {
        public string Name { get; set; }
        public HighlightingBrush Foreground { get; set; }
        public HighlightingBrush Background { get; set; }
        public FontWeight? FontWeight { get; set; }
        public FontStyle? FontStyle { get; set; }
        public override string ToString() { return "[HighlightingColor " + Name + "]"; }
    }

    public class HighlightingRule
    {
        public Regex Regex { get; set; }
        public HighlightingColor Color { get; set; }
    }

    public class HighlightingSpan
    {
        public Regex StartExpression { get; set; }
        public Regex EndExpression { get; set; }
        public HighlightingRuleSet RuleSet { get; set; }
        public HighlightingColor StartColor { get; set; }
        public HighlightingColor SpanColor { get; set; }
        public HighlightingColor EndColor { get; set; }
        public bool EndsAtLineEnd { get; set; }
    }

    public class HighlightingRuleSet
    {
        public string Name { get; set; }
        public IList<HighlightingSpan> Spans { get; } = new List<HighlightingSpan>();
        public IList<HighlightingRule> Rules { get; } = new List<HighlightingRule>();
    }

    public class HighlightedSection : ISegment
    {
        public int Offset { get; set; }
        public int Length { get; set; }
        public int EndOffset { get { return Offset + Length; } }
        public HighlightingColor Color { get; set; }
    }

    public class HighlightedLine
    {
        public HighlightedLine(TextDocument document, DocumentLine documentLine)
        {
            Document = document;
            DocumentLine = documentLine;
        }
        public TextDocument Document { get; private set; }
        public DocumentLine DocumentLine { get; private set; }
        /// <summary>Sections in document offsets; later sections lie over earlier ones.</summary>
        public IList<HighlightedSection> Sections { get; } = new List<HighlightedSection>();
    }

    public interface IHighlighter
    {
        TextDocument Document { get; }
        HighlightedLine HighlightLine(int lineNumber);
    }

    /// <summary>Highlights the lines of a document by a definition; spans may run over several lines.</summary>
    public class DocumentHighlighter : IHighlighter
    {
        readonly IHighlightingDefinition definition;
        readonly List<HighlightingSpan[]> stacksAtLineStart = new List<HighlightingSpan[]>();

        public DocumentHighlighter(TextDocument document, IHighlightingDefinition definition)
        {
            Document = document;
            this.definition = definition;
            document.Changed += (s, e) =>
            {
                int line = document.GetLineByOffset(Math.Min(e.Offset, document.TextLength)).LineNumber;
                if (stacksAtLineStart.Count > line) stacksAtLineStart.RemoveRange(line, stacksAtLineStart.Count - line);
            };
        }

        public TextDocument Document { get; private set; }

        public HighlightedLine HighlightLine(int lineNumber)
        {
            var stack = new Stack<HighlightingSpan>(StackAt(lineNumber).Reverse());
            var result = new HighlightedLine(Document, Document.GetLineByNumber(lineNumber));
            Highlight(result.DocumentLine, stack, result.Sections);
            return result;
        }

        // Span stack at the start of line n (1-based); computed line by line and kept until the document changes.
        HighlightingSpan[] StackAt(int lineNumber)
        {
            if (stacksAtLineStart.Count == 0) stacksAtLineStart.Add(new HighlightingSpan[0]);
            while (stacksAtLineStart.Count < lineNumber)
            {
                int n = stacksAtLineStart.Count;
                var stack = new Stack<HighlightingSpan>(stacksAtLineStart[n - 1].Reverse());
                Highlight(Document.GetLineByNumber(n), stack, null);
                stacksAtLineStart.Add(stack.ToArray());
            }
            return stacksAtLineStart[lineNumber - 1];
        }

        void Highlight(DocumentLine line, Stack<HighlightingSpan> stack, IList<HighlightedSection> sections)
        {
            string text = Document.GetText(line);
            int pos = 0;
            var spanStarts = new Stack<int>();
            foreach (var s in stack) spanStarts.Push(0);
            while (true)
            {
                var current = stack.Count > 0 ? stack.Peek() : null;
                var ruleSet = current != null ? current.RuleSet : definition.MainRuleSet;
                Match best = null;
                object bestItem = null;
                if (current != null && current.EndExpression != null)
                {
                    var m = current.EndExpression.Match(text, pos);
                    if (m.Success) { best = m; bestItem = current; }
                }
                if (ruleSet != null)
                {
                    foreach (var span in ruleSet.Spans)
                    {
                        var m = span.StartExpression.Match(text, pos);
                        if (m.Success && (best == null || m.Index < best.Index)) { best = m; bestItem = span; }
                    }
                    foreach (var rule in ruleSet.Rules)
                    {
                        var m = rule.Regex.Match(text, pos);
                        // A rule whose match is empty is skipped here, unlike AvalonEdit's
                        // highlighting engine, which throws InvalidOperationException when a rule
                        // matches zero characters.
                        if (m.Success && m.Length > 0 && (best == null || m.Index < best.Index)) { best = m; bestItem = rule; }
                    }
                }
                if (best == null) break;
                var r = bestItem as HighlightingRule;
                if (r != null)
                {
                    Add(sections, line, best.Index, best.Length, r.Color);
                }
                else if (bestItem == current)
                {
                    Add(sections, line, best.Index, best.Length, current.EndColor);
                    Add(sections, line, spanStarts.Pop(), best.Index + best.Length, current.SpanColor, true);
                    stack.Pop();
                }
                else
                {
                    var span = (HighlightingSpan)bestItem;
                    Add(sections, line, best.Index, best.Length, span.StartColor);
                    stack.Push(span);
                    spanStarts.Push(best.Index);
                }
                int next = best.Index + best.Length;
                if (best.Length == 0) next++;
                if (next > text.Length) break;
                pos = next;
            }
            // Spans still open here run to the end of the line; those that are not multi-line stop there.
            var open = stack.ToArray();
            var starts = spanStarts.ToArray();
            for (int i = 0; i < open.Length; i++) Add(sections, line, starts[i], text.Length, open[i].SpanColor, true);
            while (stack.Count > 0 && stack.Peek().EndsAtLineEnd) stack.Pop();
        }

        static void Add(IList<HighlightedSection> sections, DocumentLine line, int start, int lengthOrEnd, HighlightingColor color, bool isEnd = false)
        {
            if (sections == null || color == null) return;
            int length = isEnd ? lengthOrEnd - start : lengthOrEnd;
            if (length <= 0) return;
            var section = new HighlightedSection { Offset = line.Offset + start, Length = length, Color = color };
            // A span's section is added when it closes; it goes under what was coloured inside it.
            if (isEnd) sections.Insert(0, section); else sections.Add(section);
        }
    }

    /// <summary>Builds WPF runs from a text with highlighting set on parts of it.</summary>
    public sealed class HighlightedInlineBuilder
    {
        readonly string text;
        readonly HighlightingColor[] colors;

        public HighlightedInlineBuilder(string text)
        {
            this.text = text ?? "";
            colors = new HighlightingColor[this.text.Length];
        }

        public string Text { get { return text; } }

        public void SetHighlighting(int offset, int length, HighlightingColor color)
        {
            int start = Math.Max(0, offset), end = Math.Min(text.Length, offset + length);
            for (int i = start; i < end; i++) colors[i] = Merge(colors[i], color);
        }

        static HighlightingColor Merge(HighlightingColor under, HighlightingColor over)
        {
            if (under == null || over == null) return over ?? under;
            return new HighlightingColor
            {
                Name = over.Name,
                Foreground = over.Foreground ?? under.Foreground,
                Background = over.Background ?? under.Background,
                FontWeight = over.FontWeight ?? under.FontWeight,
                FontStyle = over.FontStyle ?? under.FontStyle,
            };
        }

        public Run[] CreateRuns()
        {
            var runs = new List<Run>();
            int start = 0;
            for (int i = 1; i <= text.Length; i++)
            {
                if (i < text.Length && colors[i] == colors[start]) continue;
                var run = new Run(text.Substring(start, i - start));
                var c = colors[start];
                if (c != null)
                {
                    if (c.Foreground != null) run.Foreground = c.Foreground.GetBrush(null);
                    if (c.Background != null) run.Background = c.Background.GetBrush(null);
                    if (c.FontWeight != null) run.FontWeight = c.FontWeight.Value;
                    if (c.FontStyle != null) run.FontStyle = c.FontStyle.Value;
                }
                runs.Add(run);
                start = i;
            }
            return runs.ToArray();
        }
    }

    /// <summary>Holds the registered definitions by name; carries the XML and Java definitions.</summary>
    public class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        static readonly Lazy<HighlightingManager> instance = new Lazy<HighlightingManager>(() => new HighlightingManager(true));
        readonly Dictionary<string, IHighlightingDefinition> byName = new Dictionary<string, IHighlightingDefinition>(StringComparer.OrdinalIgnoreCase);

        public HighlightingManager() { }

        HighlightingManager(bool builtIn)
        {
            // Only the XML and Java definitions are registered here; AvalonEdit's manager also
            // carries C#, HTML, JavaScript and its other built-in definitions.
            foreach (var xshd in new[] { BuiltInDefinitions.Xml, BuiltInDefinitions.Java })
            {
                var def = (XshdDefinition)HighlightingLoader.Load(XmlReader.Create(new System.IO.StringReader(xshd)), this);
                RegisterHighlighting(def.Name, def.Extensions, def);
            }
        }

        public static HighlightingManager Instance { get { return instance.Value; } }

        public IHighlightingDefinition GetDefinition(string name)
        {
            IHighlightingDefinition d;
            return name != null && byName.TryGetValue(name, out d) ? d : null;
        }

        public void RegisterHighlighting(string name, string[] extensions, IHighlightingDefinition highlighting)
        {
            // The extensions are ignored here; AvalonEdit also registers the definition under each
            // extension, so GetDefinitionByExtension can find it.
            if (name != null) byName[name] = highlighting;
        }
    }

    static class BuiltInDefinitions
    {
        public const string Xml = @"<SyntaxDefinition name='XML' extensions='.xml;.xaml;.xshd;.config' xmlns='http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008'>
  <Color name='Comment' foreground='Green' />
  <Color name='CData' foreground='Blue' />
  <Color name='DocType' foreground='Blue' />
  <Color name='XmlDeclaration' foreground='Blue' />
  <Color name='XmlTag' foreground='DarkMagenta' />
  <Color name='AttributeName' foreground='Red' />
  <Color name='AttributeValue' foreground='Blue' />
  <Color name='Entity' foreground='Teal' />
  <RuleSet>
    <Span color='Comment' multiline='true' begin='&lt;!--' end='--&gt;' />
    <Span color='CData' multiline='true' begin='&lt;!\[CDATA\[' end='\]\]&gt;' />
    <Span color='DocType' multiline='true' begin='&lt;!DOCTYPE' end='&gt;' />
    <Span color='XmlDeclaration' multiline='true' begin='&lt;\?' end='\?&gt;' />
    <Span color='XmlTag' multiline='true' begin='&lt;' end='&gt;'>
      <RuleSet>
        <Span color='AttributeValue' multiline='true' begin='""' end='""' />
        <Span color='AttributeValue' multiline='true' begin=""'"" end=""'"" />
        <Rule color='AttributeName'>[\w\-\.:]+(?=\s*=)</Rule>
      </RuleSet>
    </Span>
    <Rule color='Entity'>&amp;[\w\d\#]+;</Rule>
  </RuleSet>
</SyntaxDefinition>";

        public const string Java = @"<SyntaxDefinition name='Java' extensions='.java' xmlns='http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008'>
  <Color name='Comment' foreground='Green' />
  <Color name='String' foreground='Blue' />
  <Color name='Keyword' foreground='Blue' fontWeight='bold' />
  <Color name='Type' foreground='DarkCyan' fontWeight='bold' />
  <Color name='Number' foreground='DarkBlue' />
  <Color name='Annotation' foreground='Gray' />
  <RuleSet>
    <Span color='Comment' begin='//' />
    <Span color='Comment' multiline='true' begin='/\*' end='\*/' />
    <Span color='String' begin='""' end='""'><RuleSet><Span begin='\\' end='.' /></RuleSet></Span>
    <Span color='String' begin=""'"" end=""'""><RuleSet><Span begin='\\' end='.' /></RuleSet></Span>
    <Keywords color='Keyword'>
      <Word>abstract</Word><Word>assert</Word><Word>break</Word><Word>case</Word><Word>catch</Word><Word>class</Word>
      <Word>const</Word><Word>continue</Word><Word>default</Word><Word>do</Word><Word>else</Word><Word>enum</Word>
      <Word>extends</Word><Word>final</Word><Word>finally</Word><Word>for</Word><Word>goto</Word><Word>if</Word>
      <Word>implements</Word><Word>import</Word><Word>instanceof</Word><Word>interface</Word><Word>native</Word>
      <Word>new</Word><Word>package</Word><Word>private</Word><Word>protected</Word><Word>public</Word><Word>return</Word>
      <Word>static</Word><Word>strictfp</Word><Word>super</Word><Word>switch</Word><Word>synchronized</Word><Word>this</Word>
      <Word>throw</Word><Word>throws</Word><Word>transient</Word><Word>try</Word><Word>volatile</Word><Word>while</Word>
      <Word>true</Word><Word>false</Word><Word>null</Word>
    </Keywords>
    <Keywords color='Type'>
      <Word>boolean</Word><Word>byte</Word><Word>char</Word><Word>double</Word><Word>float</Word><Word>int</Word>
      <Word>long</Word><Word>short</Word><Word>void</Word>
    </Keywords>
    <Rule color='Annotation'>@\w+</Rule>
    <Rule color='Number'>\b0[xX][0-9a-fA-F]+[lL]?|\b\d+(\.\d+)?([eE][+-]?\d+)?[fFdDlL]?</Rule>
  </RuleSet>
</SyntaxDefinition>";
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    /// <summary>A definition read from an .xshd file.</summary>
    internal sealed class XshdDefinition : IHighlightingDefinition
    {
        internal readonly Dictionary<string, HighlightingRuleSet> RuleSets = new Dictionary<string, HighlightingRuleSet>();
        internal readonly Dictionary<string, HighlightingColor> Colors = new Dictionary<string, HighlightingColor>();
        public string Name { get; internal set; }
        public string[] Extensions { get; internal set; }
        public HighlightingRuleSet MainRuleSet { get; internal set; }

        public HighlightingRuleSet GetNamedRuleSet(string name)
        {
            HighlightingRuleSet r;
            return string.IsNullOrEmpty(name) ? MainRuleSet : RuleSets.TryGetValue(name, out r) ? r : null;
        }

        public HighlightingColor GetNamedColor(string name)
        {
            HighlightingColor c;
            return name != null && Colors.TryGetValue(name, out c) ? c : null;
        }

        public override string ToString() { return Name; }
    }

    /// <summary>Loads .xshd syntax definitions (version 2 format, namespace .../syntaxdefinition/2008).</summary>
    public static class HighlightingLoader
    {
        public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
        {
            var root = XDocument.Load(reader).Root;
            // Any root named SyntaxDefinition is read as the version 2 format here, whatever its
            // namespace; AvalonEdit reads a root outside the 2008 namespace with its version 1
            // loader.
            if (root == null || root.Name.LocalName != "SyntaxDefinition")
                throw new HighlightingDefinitionInvalidException("The root element must be SyntaxDefinition.");
            var def = new XshdDefinition
            {
                Name = (string)root.Attribute("name"),
                Extensions = ((string)root.Attribute("extensions") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries),
            };
            foreach (var c in root.Elements().Where(e => e.Name.LocalName == "Color"))
            {
                var color = ReadColor(c);
                def.Colors[color.Name ?? ""] = color;
            }
            var ruleSetElements = root.Descendants().Where(e => e.Name.LocalName == "RuleSet").ToList();
            // Named rule sets first, so spans can point at them wherever they stand.
            foreach (var e in ruleSetElements.Where(e => e.Attribute("name") != null))
                def.RuleSets[(string)e.Attribute("name")] = new HighlightingRuleSet { Name = (string)e.Attribute("name") };
            var main = root.Elements().FirstOrDefault(e => e.Name.LocalName == "RuleSet" && e.Attribute("name") == null);
            if (main == null) throw new HighlightingDefinitionInvalidException("Could not find the main RuleSet.");
            def.MainRuleSet = Fill(def, main, new HighlightingRuleSet(), resolver);
            foreach (var e in ruleSetElements.Where(e => e.Attribute("name") != null))
                Fill(def, e, def.RuleSets[(string)e.Attribute("name")], resolver);
            return def;
        }

        static HighlightingRuleSet Fill(XshdDefinition def, XElement element, HighlightingRuleSet ruleSet, IHighlightingDefinitionReferenceResolver resolver)
        {
            var options = RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture;
            if ((string)element.Attribute("ignoreCase") == "true") options |= RegexOptions.IgnoreCase;
            foreach (var e in element.Elements())
            {
                // Elements other than Span, Rule, Keywords and Import are skipped without error
                // here, unlike AvalonEdit, which checks the file against its .xshd schema and
                // rejects unknown elements.
                switch (e.Name.LocalName)
                {
                    case "Span":
                        ruleSet.Spans.Add(ReadSpan(def, e, options, resolver));
                        break;
                    case "Rule":
                        ruleSet.Rules.Add(new HighlightingRule { Regex = new Regex(e.Value.Trim(), options), Color = ColorOf(def, e, resolver) });
                        break;
                    case "Keywords":
                        var words = e.Elements().Where(w => w.Name.LocalName == "Word").Select(w => Regex.Escape(w.Value.Trim())).ToList();
                        if (words.Count > 0)
                            ruleSet.Rules.Add(new HighlightingRule { Regex = new Regex(@"\b(?>" + string.Join("|", words.OrderByDescending(w => w.Length)) + @")\b", options), Color = ColorOf(def, e, resolver) });
                        break;
                    case "Import":
                        var imported = RuleSetOf(def, (string)e.Attribute("ruleSet"), resolver);
                        if (imported != null)
                        {
                            foreach (var s in imported.Spans) ruleSet.Spans.Add(s);
                            foreach (var r in imported.Rules) ruleSet.Rules.Add(r);
                        }
                        break;
                }
            }
            return ruleSet;
        }

        static HighlightingSpan ReadSpan(XshdDefinition def, XElement e, RegexOptions options, IHighlightingDefinitionReferenceResolver resolver)
        {
            var beginElement = e.Elements().FirstOrDefault(x => x.Name.LocalName == "Begin");
            var endElement = e.Elements().FirstOrDefault(x => x.Name.LocalName == "End");
            string begin = beginElement != null ? beginElement.Value : (string)e.Attribute("begin");
            string end = endElement != null ? endElement.Value : (string)e.Attribute("end");
            if (string.IsNullOrEmpty(begin)) throw new HighlightingDefinitionInvalidException("A Span needs a begin expression.");
            var span = new HighlightingSpan
            {
                StartExpression = new Regex(begin, options),
                EndExpression = string.IsNullOrEmpty(end) ? null : new Regex(end, options),
                SpanColor = ColorOf(def, e, resolver),
                StartColor = beginElement != null ? ColorOf(def, beginElement, resolver) : null,
                EndColor = endElement != null ? ColorOf(def, endElement, resolver) : null,
                EndsAtLineEnd = string.IsNullOrEmpty(end) || (string)e.Attribute("multiline") != "true",
            };
            var inner = e.Elements().FirstOrDefault(x => x.Name.LocalName == "RuleSet");
            if (inner != null)
                span.RuleSet = inner.Attribute("name") != null ? def.RuleSets[(string)inner.Attribute("name")] : Fill(def, inner, new HighlightingRuleSet(), resolver);
            else if (e.Attribute("ruleSet") != null)
                span.RuleSet = RuleSetOf(def, (string)e.Attribute("ruleSet"), resolver);
            else
                span.RuleSet = new HighlightingRuleSet();
            return span;
        }

        static HighlightingRuleSet RuleSetOf(XshdDefinition def, string reference, IHighlightingDefinitionReferenceResolver resolver)
        {
            if (reference == null) return null;
            int slash = reference.LastIndexOf('/');
            // A rule set name that is not defined gives null here, so an Import adds nothing and a
            // span refers to no rule set; AvalonEdit rejects such a file with
            // HighlightingDefinitionInvalidException.
            if (slash < 0) return def.GetNamedRuleSet(reference);
            var other = resolver == null ? null : resolver.GetDefinition(reference.Substring(0, slash));
            if (other == null) throw new HighlightingDefinitionInvalidException("Could not find definition " + reference.Substring(0, slash) + ".");
            return other.GetNamedRuleSet(reference.Substring(slash + 1));
        }

        static HighlightingColor ColorOf(XshdDefinition def, XElement e, IHighlightingDefinitionReferenceResolver resolver)
        {
            string reference = (string)e.Attribute("color");
            if (reference != null)
            {
                int slash = reference.LastIndexOf('/');
                // A color name that is not defined, here or in the other definition, gives null
                // and leaves the text uncoloured; AvalonEdit rejects such a file with
                // HighlightingDefinitionInvalidException.
                if (slash < 0) return def.GetNamedColor(reference);
                var other = resolver == null ? null : resolver.GetDefinition(reference.Substring(0, slash));
                return other == null ? null : other.GetNamedColor(reference.Substring(slash + 1));
            }
            if (e.Attribute("foreground") == null && e.Attribute("background") == null && e.Attribute("fontWeight") == null && e.Attribute("fontStyle") == null)
                return null;
            return ReadColor(e);
        }

        static HighlightingColor ReadColor(XElement e)
        {
            var c = new HighlightingColor { Name = (string)e.Attribute("name") };
            if (e.Attribute("foreground") != null) c.Foreground = new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString((string)e.Attribute("foreground")));
            if (e.Attribute("background") != null) c.Background = new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString((string)e.Attribute("background")));
            if (e.Attribute("fontWeight") != null) c.FontWeight = (FontWeight)new FontWeightConverter().ConvertFromInvariantString((string)e.Attribute("fontWeight"));
            if (e.Attribute("fontStyle") != null) c.FontStyle = (FontStyle)new FontStyleConverter().ConvertFromInvariantString((string)e.Attribute("fontStyle"));
            return c;
        }
    }

    public class HighlightingDefinitionInvalidException : Exception
    {
        public HighlightingDefinitionInvalidException(string message) : base(message) { }
    }
}
