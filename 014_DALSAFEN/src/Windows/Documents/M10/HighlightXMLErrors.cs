/*
 * An AvalonEdit colorizing transformer that underlines every text line reported in the parent
 * M10Document's XmlErrors. The underline decoration and its pen are built once in the constructor.
 * That one collection is then applied to every matching line.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace DALSAFEN.Windows.Documents.M10 {
    class HighlightXMLErrors : DocumentColorizingTransformer {
        private readonly M10Document ParentDocument;
        private readonly TextDecoration WavyDecoration;
        private readonly TextDecorationCollection WavyDecorationCollection;

        public HighlightXMLErrors(Brush wavyBrush, M10Document parent) {
            ParentDocument = parent;
            WavyDecoration = new TextDecoration {
                Location = TextDecorationLocation.Underline,
                PenThicknessUnit = TextDecorationUnit.FontRecommended
            };
            
            // Thickness 6 is scaled by the font's recommended thickness, because the unit is
            // FontRecommended.
            var wavyErrorPen = new Pen(wavyBrush, 6);
            WavyDecoration.Pen = wavyErrorPen;
            WavyDecorationCollection = new TextDecorationCollection {
                WavyDecoration
            };
        }

        protected override void ColorizeLine(DocumentLine line) {            
            // Returns early when there is no parent or there are no errors, so lines are left
            // uncoloured.
            if(ParentDocument == null || ParentDocument.XmlErrors == null || !ParentDocument.XmlErrors.Any()) return;
            int lineStartOffset = line.Offset;
            
            // DocumentLine numbers start at 1, so each error's LineNumber must use the same
            // numbering to match.
            if(ParentDocument.XmlErrors.Any(err => err.LineNumber == line.LineNumber)) {
                // The span runs from the line start to EndOffset, which covers the text but not
                // the line delimiter.
                ChangeLinePart(lineStartOffset, line.EndOffset,
                    delegate(VisualLineElement e) {
                        e.TextRunProperties.SetTextDecorations(WavyDecorationCollection);
                    });
            }
        }

    }
}
