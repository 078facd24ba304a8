using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Contains various extensions related to the ScrollViewer class.
    /// </summary>
    public static class ScrollViewerExtensions
    {
        /// <summary>
        /// Get's the usable width of a scroll viewer.  The value takes into account scroll bars.
        /// </summary>
        /// <param name="scrollViewer"></param>
        /// <returns></returns>
        /// <remarks>
        /// The ActualHeight and ActualWidth properties of the scroll viewer also include the height/width of scroll bars
        /// when such scroll bars are visible.  This returns the actual ScrollContentPresenter's ActualHeight and ActualWidth
        /// values which inidcate the available Width and Height taking into account scroll bars.
        /// </remarks>
        public static double UsableActualWidth(this ScrollViewer scrollViewer)
        {
            // Stays zero unless a visible scroll bar and a presenter are found, so zero doubles as
            // the "fall back to the viewer's own width" signal.
            double width = 0d;

            // Make sure there are scroll bars actually visible
            if (scrollViewer.ComputedVerticalScrollBarVisibility != Visibility.Collapsed)
            {
                // Only the first ScrollContentPresenter in the visual tree is used; a nested
                // scroll viewer inside the content is not reached before it only if tree order
                // puts the outer one first.
                var presenter = scrollViewer.GetFirstDescendent<ScrollContentPresenter>();

                // This should never happen (I know), but I'll check just to make sure the ScrollContentPresenter could
                // just not really be found...
                if (presenter != null)
                {
                    width = presenter.ActualWidth;
                }
            }

            // If this is 0, that would mean that the scroll bars are not visible and we should just return the 
            // scrollViewer.ActualWidth, since really we're wasting cycles...
            if (width == 0d)
            {
                // A presenter whose ActualWidth is genuinely zero (for example before layout) also
                // lands here, so the result then includes any scroll bar width.
                width = scrollViewer.ActualWidth;
            }

            return width;
        }

        /// <summary>
        /// Get's the usable height of a scroll viewer.  The value takes into account scroll bars.
        /// </summary>
        /// <param name="scrollViewer"></param>
        /// <returns></returns>
        /// <remarks>
        /// The ActualHeight and ActualWidth properties of the scroll viewer also include the height/width of scroll bars
        /// when such scroll bars are visible.  This returns the actual ScrollContentPresenter's ActualHeight and ActualWidth
        /// values which inidcate the available Width and Height taking into account scroll bars.
        /// </remarks>
        public static double UsableActualHeight(this ScrollViewer scrollViewer)
        {
            // Zero means "no presenter width found", and triggers the fallback to the viewer's own
            // height below.
            double height = 0d;

            // Make sure there are scroll bars actually visible
            if (scrollViewer.ComputedHorizontalScrollBarVisibility != Visibility.Collapsed)
            {
                // Mirrors UsableActualWidth but keys off the horizontal bar, since that is the bar
                // that eats height.
                var presenter = scrollViewer.GetFirstDescendent<ScrollContentPresenter>();

                // This should never happen (I know), but I'll check just to make sure the ScrollContentPresenter could
                // just not really be found...
                if (presenter != null)
                {
                    height = presenter.ActualHeight;
                }
            }

            // If this is 0, that would mean that the scroll bars are not visible and we should just return the 
            // scrollViewer.ActualHeight, since really we're wasting cycles...
            if (height == 0d)
            {
                // A zero presenter height, such as before the first layout pass, also falls
                // through to the full viewer height.
                height = scrollViewer.ActualHeight;
            }

            return height;
        }

        /// <summary>
        /// Get's the usable width and height of a scroll viewer.  The values take into account the 
        /// scroll bars on the scroll viewer.
        /// </summary>
        /// <param name="scrollViewer"></param>
        /// <param name="width">Receives the width that is usable.</param>
        /// <param name="height">Receives the height that is usable.</param>
        public static void GetUsableActualHeightAndWidth(this ScrollViewer scrollViewer, out double width, out double height)
        {
            // Make sure there are scroll bars actually visible
            if (scrollViewer.ComputedVerticalScrollBarVisibility != Visibility.Collapsed || scrollViewer.ComputedHorizontalScrollBarVisibility != Visibility.Collapsed)
            {
                // One presenter lookup serves both dimensions when either bar is visible; unlike
                // the single-axis methods, a zero presenter size is returned as is rather than
                // replaced.
                var presenter = scrollViewer.GetFirstDescendent<ScrollContentPresenter>();

                // This should never happen (I know), but I'll check just to make sure the ScrollContentPresenter could
                // just not really be found...
                if (presenter != null)
                {
                    width = presenter.ActualWidth;
                    height = presenter.ActualHeight;
                    return;
                }
            }

            // Reached when no bar is visible or no presenter exists; both outputs must be assigned
            // on every path.
            width = scrollViewer.ActualWidth;
            height = scrollViewer.ActualHeight;
        }
    }
}
