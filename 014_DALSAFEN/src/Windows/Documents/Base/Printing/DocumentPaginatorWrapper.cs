/*
 * Prints a document with a header and a footer. It asks the wrapped paginator for each page, puts
 * that page's visual into a container and adds a drawn layer with the title in the top margin and
 * "Page n of m" in the bottom margin. Page count, size and source are passed straight through, so
 * the pagination stays the same.
 */
using System;
using System.Drawing.Printing;
using System.Globalization;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DALSAFEN.Windows.Documents.Base.Printing
{
    /// <summary>
    /// Wraps the paginator of a printed document and draws the title above and the page number
    /// below each page.
    /// </summary>
    public class DocumentPaginatorWrapper : DocumentPaginator
    {
        private readonly DocumentPaginator Paginator;
        private readonly PageSettings PageSettings;
        private readonly PrintTicket PrintTicket;
        private readonly Typeface Typeface;

        /// <summary>
        /// Printed in the header of each page.
        /// </summary>
        public string Title { get; set; }

        public DocumentPaginatorWrapper(DocumentPaginator paginator, PageSettings pageSettings, PrintTicket printTicket, FontFamily fontFamily)
        {
            Paginator = paginator;
            PageSettings = pageSettings;
            PrintTicket = printTicket;
            Typeface = new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            DocumentPage page = Paginator.GetPage(pageNumber);

            var newPage = new ContainerVisual();
            newPage.Children.Add(page.Visual);

            // Header and footer sit in the top and bottom margins (PageSettings margins are in
            // hundredths of an inch, WPF units are 1/96 inch).
            double left = PageSettings.Margins.Left * 0.96;
            // Example: a one-inch margin is 100 hundredths, and 100 × 0.96 = 96 WPF units, which
            // is also one inch.
            double top = PageSettings.Margins.Top * 0.96;
            double bottom = PageSettings.Margins.Bottom * 0.96;

            var header = new DrawingVisual();
            using (DrawingContext ctx = header.RenderOpen())
            {
                FormattedText title = CreateText(Title ?? string.Empty);
                // The title ends 8 units above the top margin. Example: top 96 and title height 13
                // give y = 96 − 13 − 8 = 75. A margin too small for the text is clamped to y = 0.
                ctx.DrawText(title, new Point(left, Math.Max(0, top - title.Height - 8)));

                // pageNumber is zero-based, so the first page prints as "Page 1".
                FormattedText number = CreateText(string.Format("Page {0} of {1}", pageNumber + 1, Paginator.PageCount));
                // Right-aligned to the right margin, starting 8 units below the start of the
                // bottom margin.
                ctx.DrawText(number, new Point(page.Size.Width - left - number.Width,
                    page.Size.Height - bottom + 8));
            }
            newPage.Children.Add(header);

            // The original size and boxes are kept, so the added layer changes nothing in the
            // layout.
            return new DocumentPage(newPage, page.Size, page.BleedBox, page.ContentBox);
        }

        private FormattedText CreateText(string text)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Typeface, 10, Brushes.Black);
        }

        public override bool IsPageCountValid
        {
            get { return Paginator.IsPageCountValid; }
        }

        public override int PageCount
        {
            get { return Paginator.PageCount; }
        }

        public override Size PageSize
        {
            get { return Paginator.PageSize; }
            set { Paginator.PageSize = value; }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return Paginator.Source; }
        }
    }
}
