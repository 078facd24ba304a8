namespace DALSAFEN.Windows.Documents.Base.MultiPurposeBar
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Entry drawn in the side bar of a document editor.
    /// </summary>
    public interface IBarElement
    {
        /// <summary>
        /// Gets the line number of this element. This is always 1-based.
        /// </summary>
        int LineNumber { get; }
        /// <summary>
        /// Character offsets of the entry inside the document text.
        /// </summary>
        int StartOffset { get; }
        int EndOffset { get; }

        string OriginalEntryText { get; }

        /// <summary>
        /// If true, the bookmark margin will only open one popup at a time.
        /// If false, multiple popups can be open at the same time.
        /// </summary>
        bool WantsSinglePopup { get; }

        /// <summary>
        /// Renders this element.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="drawingRect">The rect where you're supposed to paint.</param>
        void Render(DrawingContext drawingContext, Rect drawingRect);

        /// <summary>
        /// Called when the user clicks the entry in the bar.
        /// </summary>
        void HandleClick();

        /// <summary>
        /// Raised when the entry needs repainting.
        /// </summary>
        event System.Action VisualUpdated;
    }
}
