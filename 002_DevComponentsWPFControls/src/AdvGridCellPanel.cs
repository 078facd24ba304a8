using System.Windows;
using System.Windows.Media;
using System.Linq;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents Panel used for arrangement of cells in AdvRow.
    /// </summary>
    public class AdvGridCellPanel: AdvCellPanel
    {
        #region Constructor

        /// <summary>
        /// Represents Panel class constructor.
        /// </summary>
        public AdvGridCellPanel()
        {
            // A transparent background lets the whole panel area receive hit tests, not only the
            // cells.
            Background = Brushes.Transparent;
        }

        #endregion

        #region Layout

        /// <summary>
        /// Gets the clip region for the developer-specified layout.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            Rect clipRect = new Rect(layoutSlotSize);
            // The clip is widened by the grouping indent, so content pushed right by the indent is
            // not cut off.
            clipRect.Width += ((AdvGridRow)ParentRow).IsGroupingHorizontalOffset;
            // Inflate by 1px top/left so that clip rectangle would include Top & Left row border
            clipRect.Inflate(1, 1);
            var hOffset = ParentRow.ParentTable.ScrollViewer != null ? ParentRow.ParentTable.ScrollViewer.HorizontalOffset : 0;
            // Once scrolled horizontally, the clip's left edge moves back in by one pixel, so the
            // left border inflated in above is no longer shown.
            if (hOffset > 0)
                clipRect.X += 1;
            return new RectangleGeometry(clipRect);
        }

        #endregion

        #region Layout Implementation

        /// <summary>
        /// Measures the row of the control that has connected cells.
        /// </summary>
        protected override Size MeasureCell(AdvCellControl cell, double measureHeight, int visibleIndex)
        {
            // The offset is cleared on every cell, so a cell that was first before a column
            // reorder does not keep its indent.
            cell.ClearValue(AdvGridCell.InnerOffsetWidthProperty);
            // Only the first column of the row, left-pinned if there is one, gets the group
            // indent. The indent is then taken off its measured width.
            if (ParentRow.ParentTable.IsGrouping && visibleIndex == 0 && cell.CellDefinition == GetFirstColumnDefinition())
                cell.SetValue(AdvGridCell.InnerOffsetWidthProperty, ((AdvGridRow)ParentRow).IsGroupingHorizontalOffset);
            return base.MeasureCell(cell, measureHeight, visibleIndex);
        }


        private ColumnDefinition GetFirstColumnDefinition()
        {
            var columnDef = ParentRow.CellDefinitions.Where(c => c.Pin == ColumnPin.Left).FirstOrDefault();
            if (columnDef == null)
                columnDef = ParentRow.CellDefinitions.Where(c => c.Pin == ColumnPin.NotPinned).FirstOrDefault();
            return columnDef;
        }

        internal override double GetRightBoundary()
        {
            AdvTabularControlPanel tablePanel = ParentRow.ParentTable.ItemsHost as AdvTabularControlPanel;
            if (tablePanel != null)
            {
                // The right edge is the table panel's available width plus its left margin, less
                // the row header width when headers are shown.
                double rightBoundary = tablePanel.AvailableWidth + tablePanel.Margin.Left;
                if (((AdvGrid)ParentRow.ParentTable).ShowRowHeaders)
                    rightBoundary -= ((AdvGrid)ParentRow.ParentTable).RowHeaderWidth;
                return rightBoundary;
            }
            return base.GetRightBoundary();
        }

        #endregion
    }
}
