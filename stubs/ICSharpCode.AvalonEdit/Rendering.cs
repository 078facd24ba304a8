// Stand-in for ICSharpCode.AvalonEdit (the WPF text editor, not served by any registry here):
// the rendering side. The stand-in draws no visual lines: it keeps the transformers, background
// renderers and generators it is given, reports no visual lines (VisualLinesValid stays false), and
// follows the hosted TextBox for scrolling.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public enum KnownLayer { Background, Selection, Text, Caret }

    public enum VisualYPosition { LineTop, TextTop, LineBottom, TextBottom, LineMiddle, TextMiddle, Baseline }

    public interface IBackgroundRenderer
    {
        KnownLayer Layer { get; }
        void Draw(TextView textView, DrawingContext drawingContext);
    }

    public interface IVisualLineTransformer
    {
        void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements);
    }

    public interface ITextRunConstructionContext
    {
        TextDocument Document { get; }
        TextView TextView { get; }
        VisualLine VisualLine { get; }
    }

    /// <summary>The view of the text. Hosts the editing TextBox; keeps what renders into it.</summary>
    public class TextView : FrameworkElement
    {
        readonly TextBox box;

        internal TextView(TextBox box)
        {
            this.box = box;
            AddVisualChild(box);
            AddLogicalChild(box);
            // The TextBox handles mouse-down itself, so MouseDown is raised on the view before the
            // TextBox sees it; a handler that handles it keeps the caret where it is. The TextBox's
            // own mouse-down then goes no further.
            box.PreviewMouseDown += (s, e) =>
            {
                var args = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton, e.StylusDevice) { RoutedEvent = Mouse.MouseDownEvent, Source = this };
                RaiseEvent(args);
                if (args.Handled) e.Handled = true;
            };
            AddHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler((s, e) => { if (e.OriginalSource != this) e.Handled = true; }), true);
        }

        public TextDocument Document { get; internal set; }
        public IList<IVisualLineTransformer> LineTransformers { get; } = new ObservableCollection<IVisualLineTransformer>();
        public IList<IBackgroundRenderer> BackgroundRenderers { get; } = new ObservableCollection<IBackgroundRenderer>();
        public IList<VisualLineElementGenerator> ElementGenerators { get; } = new ObservableCollection<VisualLineElementGenerator>();
        public ReadOnlyCollection<VisualLine> VisualLines { get; } = new ReadOnlyCollection<VisualLine>(new List<VisualLine>());
        public bool VisualLinesValid { get { return false; } }
        public event EventHandler VisualLinesChanged;
        public Vector ScrollOffset { get { return new Vector(box.HorizontalOffset, box.VerticalOffset); } }
        public double VerticalOffset { get { return box.VerticalOffset; } }

        public void EnsureVisualLines() { }
        public void Redraw() { InvalidateVisual(); }
        public void InvalidateLayer(KnownLayer knownLayer) { InvalidateVisual(); }
        public VisualLine GetVisualLine(int documentLineNumber) { return null; }
        public VisualLine GetVisualLineFromVisualTop(double visualTop) { return null; }
        public CollapsedLineSection CollapseLines(DocumentLine start, DocumentLine end) { return new CollapsedLineSection(start, end); }

        protected override int VisualChildrenCount { get { return 1; } }
        protected override Visual GetVisualChild(int index) { return box; }
        protected override System.Collections.IEnumerator LogicalChildren { get { yield return box; } }
        protected override Size MeasureOverride(Size availableSize) { box.Measure(availableSize); return box.DesiredSize; }
        protected override Size ArrangeOverride(Size finalSize) { box.Arrange(new Rect(finalSize)); return finalSize; }
    }

    /// <summary>Lines hidden from the view (kept as state; the stand-in shows every line).</summary>
    public sealed class CollapsedLineSection
    {
        internal CollapsedLineSection(DocumentLine start, DocumentLine end) { Start = start; End = end; }
        public DocumentLine Start { get; private set; }
        public DocumentLine End { get; private set; }
    }

    public class VisualLine
    {
        public DocumentLine FirstDocumentLine { get; internal set; }
        public ReadOnlyCollection<TextLine> TextLines { get; } = new ReadOnlyCollection<TextLine>(new List<TextLine>());
        public double VisualTop { get; internal set; }
        public double GetTextLineVisualYPosition(TextLine textLine, VisualYPosition yPositionMode) { return VisualTop; }
    }

    public class VisualLineElementTextRunProperties
    {
        public Brush ForegroundBrush { get; private set; }
        public Brush BackgroundBrush { get; private set; }
        public TextDecorationCollection TextDecorations { get; private set; }
        public void SetForegroundBrush(Brush brush) { ForegroundBrush = brush; }
        public void SetBackgroundBrush(Brush brush) { BackgroundBrush = brush; }
        public void SetTextDecorations(TextDecorationCollection textDecorations) { TextDecorations = textDecorations; }
    }

    public class VisualLineElement
    {
        public VisualLineElement(int visualLength, int documentLength)
        {
            VisualLength = visualLength;
            DocumentLength = documentLength;
        }
        public int VisualLength { get; private set; }
        public int DocumentLength { get; private set; }
        public int RelativeTextOffset { get; set; }
        public VisualLineElementTextRunProperties TextRunProperties { get; } = new VisualLineElementTextRunProperties();
    }

    /// <summary>Makes elements for parts of a line (the stand-in draws none of them).</summary>
    public abstract class VisualLineElementGenerator
    {
        protected ITextRunConstructionContext CurrentContext { get; private set; }
        public virtual void StartGeneration(ITextRunConstructionContext context) { CurrentContext = context; }
        public virtual void FinishGeneration() { CurrentContext = null; }
        public abstract int GetFirstInterestedOffset(int startOffset);
        public abstract VisualLineElement ConstructElement(int offset);
    }

    public abstract class ColorizingTransformer : IVisualLineTransformer
    {
        protected IList<VisualLineElement> CurrentElements { get; private set; }

        public void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements)
        {
            CurrentElements = elements;
            try { Colorize(context); }
            finally { CurrentElements = null; }
        }

        protected abstract void Colorize(ITextRunConstructionContext context);

        protected void ChangeVisualElements(int visualStartColumn, int visualEndColumn, Action<VisualLineElement> action)
        {
            if (CurrentElements == null || action == null) return;
            int column = 0;
            foreach (var e in CurrentElements)
            {
                if (column + e.VisualLength > visualStartColumn && column < visualEndColumn) action(e);
                column += e.VisualLength;
            }
        }
    }

    /// <summary>Colours document lines: ColorizeLine is called for each line of a visual line.</summary>
    public abstract class DocumentColorizingTransformer : ColorizingTransformer
    {
        int firstLineStart;

        protected ITextRunConstructionContext CurrentContext { get; private set; }

        protected override void Colorize(ITextRunConstructionContext context)
        {
            CurrentContext = context;
            try
            {
                var line = context.VisualLine.FirstDocumentLine;
                firstLineStart = line.Offset;
                ColorizeLine(line);
            }
            finally { CurrentContext = null; }
        }

        protected abstract void ColorizeLine(DocumentLine line);

        protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action)
        {
            ChangeVisualElements(startOffset - firstLineStart, endOffset - firstLineStart, action);
        }
    }

    public static class BackgroundGeometryBuilder
    {
        /// <summary>The rectangles that cover a segment in the view; none while no visual lines are built.</summary>
        public static IEnumerable<Rect> GetRectsForSegment(TextView textView, ISegment segment)
        {
            return Enumerable.Empty<Rect>();
        }
    }
}

namespace ICSharpCode.AvalonEdit.Utils
{
    public static class PixelSnapHelpers
    {
        /// <summary>Rounds a value to the nearest multiple of the pixel size.</summary>
        public static double Round(double value, double pixelSize)
        {
            return pixelSize * Math.Round(value / pixelSize, MidpointRounding.AwayFromZero);
        }
    }
}
