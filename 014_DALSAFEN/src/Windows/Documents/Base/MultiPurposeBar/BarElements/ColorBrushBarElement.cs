/*
 * Colour swatches for the editor's side bar: each element remembers a span on one document line,
 * paints its current brush into the rectangle the bar gives it, and opens a colour picker when
 * clicked. When the user confirms a colour, the element swaps in a new brush and has its subclass
 * rewrite the span in the editor text. It then raises VisualUpdated so its owner repaints. The two
 * subclasses differ only in how the chosen colour is written back: the Smali one writes a signed
 * hex integer literal, and the XML one writes a lowercase #aarrggbb string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using DALSAFEN.Windows.Misc;

namespace DALSAFEN.Windows.Documents.Base.MultiPurposeBar.BarElements
{
    public abstract class ColorBrushBarElement : IBarElement
    {
        /// <summary>
        /// A new brush replaces this one when a colour is picked; Render draws whichever instance
        /// is current.
        /// </summary>
        private SolidColorBrush ColorBrush;
        private readonly Pen ColorPen;

        protected readonly BaseDocument ParentDocument;

        public abstract bool WantsSinglePopup
        {
            get;
        }

        /// <summary>
        /// The offsets are relative to the start of the LineNumber line, since both overrides add
        /// that line's document offset before replacing.
        /// </summary>
        protected abstract void ReplaceOldWithNewColor(int startOffset, int endOffset, Color newColor);

        protected ColorBrushBarElement(BaseDocument parentDoc, int lineNumber, int startOffset, int endOffset, SolidColorBrush brush, string originalText)
        {
            ParentDocument = parentDoc;
            LineNumber = lineNumber;
            StartOffset = startOffset;
            EndOffset = endOffset;
            ColorBrush = brush;
            ColorPen = new Pen {Brush = Brushes.DarkGray, Thickness = 0.5};
            OriginalEntryText = originalText;
        }

        #region IBarElement Members

        public int LineNumber { get; private set; }
        public int StartOffset { get; private set; }
        public int EndOffset { get; private set; }
        public string OriginalEntryText { get; private set; }

        public void Render(DrawingContext drawingContext, Rect drawingRect)
        {
            drawingContext.DrawRectangle(ColorBrush, ColorPen, drawingRect);
        }

        public void HandleClick()
        {
            // The picker opens on the swatch's current colour.
            var dialog = new ColorPickerDialog(ColorBrush.Color);
            bool result = dialog.ShowDialog().Value;
            // Cancelling leaves the brush, the text and the display unchanged.
            if(!result)
            {
                return;
            }

            ColorBrush = new SolidColorBrush(dialog.SelectedColor);
            // The brush is replaced before the text is rewritten, and VisualUpdated fires last, so
            // the repaint draws the new colour.
            ReplaceOldWithNewColor(StartOffset, EndOffset, dialog.SelectedColor);
            OnVisualUpdated();
        }

        public event Action VisualUpdated;

        private void OnVisualUpdated()
        {
            if(VisualUpdated != null)
            {
                VisualUpdated();
            }
        }

        #endregion
    }

    public class SmaliColorBrushBarElement : ColorBrushBarElement
    {
        #region Overrides of ColorBrushBarElement

        public override bool WantsSinglePopup
        {
            get
            {
                return true;
            }
        }

        #endregion

        public SmaliColorBrushBarElement(BaseDocument parentDoc, int lineNumber, int startOffset, int endOffset, SolidColorBrush brush, string originalText) :
            base(parentDoc, lineNumber, startOffset, endOffset, brush, originalText)
        {
        }

        #region Overrides of ColorBrushBarElement

        protected override void ReplaceOldWithNewColor(int startOffset, int endOffset, Color newColor)
        {
            // Without an editor the text is not rewritten, although HandleClick has already
            // swapped the brush.
            var editor = ParentDocument.GetTextEditor();
            if(editor == null)
            {
                return;
            }

            //Convert Color To Smali Color
            var tmp = newColor.ToString().Replace("#", "");
            //Signed Parse
            var value = Int64.Parse(tmp, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            //Convert to negative value if needed
            bool isNegative = false;
            // Color.ToString gives #AARRGGBB, so any alpha of 0x80 or more exceeds Int32.MaxValue
            // and is turned into the magnitude of its 32-bit two's-complement value. For example,
            // #FF102030 is 4279246896, and 4294967296 minus that is 15720400, which is written as
            // -0xEFDFD0. Colours with a lower alpha stay positive, so #7F000000 gives 0x7F000000.
            if(value > Int32.MaxValue)
            {
                value = 4294967296 - value;
                isNegative = true;
            }
            //Convert Back to Hex
            tmp = value.ToString("X");
            //Add negative sign if needed
            var newValue = string.Format("{0}0x{1}", isNegative ? "-" : "", tmp);
            // Unless the legacy format is set, the original text picks the form: eight trailing
            // zeros for wide/high16, and only the high 16 bits for /high16, which is what the
            // reader widens again. The wide check must come first because any text containing
            // wide/high16 also contains /high16.
            if(!AppSettings.EditorSettings.Instance.UseLegacyColorFormatForSmali)
            {
                //Add trailing zeros
                if(OriginalEntryText.Contains("wide/high16"))
                {
                    // This turns the 32-bit literal into a 64-bit one whose upper half holds the
                    // colour, for example -0xEFDFD000000000.
                    newValue += "00000000";
                }
                else if(OriginalEntryText.Contains("/high16"))
                {
                    // The arithmetic shift of the signed value keeps the sign, e.g. #FF102030 gives "-0xF0".
                    long high = (isNegative ? -value : value) >> 16;
                    // Writing the sign separately and the hex of Math.Abs keeps the digits free of
                    // two's-complement FFFF padding.
                    newValue = string.Format("{0}0x{1}", high < 0 ? "-" : "", Math.Abs(high).ToString("X"));
                }
            }

            //Generate Full Logic
            var currentLine = editor.Document.GetLineByNumber(LineNumber);
            int offset = currentLine.Offset;
            // Only the old span's length is replaced, so any text after it on the line shifts by
            // the difference in length.
            editor.Document.Replace(offset + startOffset, endOffset - startOffset, newValue);
        }

        #endregion
    }

    public class XmlColorBrushBarElement : ColorBrushBarElement
    {
        #region Overrides of ColorBrushBarElement

        public override bool WantsSinglePopup
        {
            get
            {
                return true;
            }
        }

        #endregion

        public XmlColorBrushBarElement(BaseDocument parentDoc, int lineNumber, int startOffset, int endOffset, SolidColorBrush brush, string originalText) :
            base(parentDoc, lineNumber, startOffset, endOffset, brush, originalText)
        {
        }

        #region Overrides of ColorBrushBarElement

        protected override void ReplaceOldWithNewColor(int startOffset, int endOffset, Color newColor)
        {
            var editor = ParentDocument.GetTextEditor();
            if(editor == null)
            {
                return;
            }

            // Color.ToString gives #AARRGGBB, so the result is, for example, #ff102030, and it
            // replaces the span with the alpha included.
            string newValue = newColor.ToString().ToLower();

            var currentLine = editor.Document.GetLineByNumber(LineNumber);
            int offset = currentLine.Offset;
            editor.Document.Replace(offset + startOffset, endOffset - startOffset, newValue);
        }

        #endregion
    }
}
