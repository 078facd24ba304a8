/*
 * Lays out one row's cell controls side by side, using the row's column definitions. Right-pinned
 * cells are placed leftward from a right boundary, left-pinned cells from zero, and unpinned cells
 * after them, shifted by the horizontal scroll and clipped between the pinned areas. UpdateCells
 * keeps the children in step with the visible columns: it connects or reuses one cell per column
 * through GetCell, disconnects cells of virtualized or removed columns, then lets CleanUp trim the
 * disconnected ones. Connect subscribes to the collection's invalidation event and the table's
 * ScrollViewer, and Disconnect undoes both. ParentRow is set in OnInitialized and used without
 * null checks by most members.
 */
using System.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Implements basic cell panel that when connected to ColumnDefinitionCollection will properly lay out cell controls to achieve desired result.
    /// </summary>
    public class AdvCellPanel : Panel
    {
        #region Private Variables

        /// <summary>
        /// CleanUp keeps at most this many disconnected cells as children while virtualizing, so
        /// GetCell can reconnect one instead of creating a new cell.
        /// </summary>
        private const int VirtualizationCacheSize = 1;
        /// <summary>
        /// Set when a column's virtualized state changes; the next MeasureOverride sees it and runs
        /// UpdateCells before measuring.
        /// </summary>
        private bool _CellsNeedUpdating;
        /// <summary>
        /// Lets repeated invalidations queue only one dispatcher update until that update runs.
        /// </summary>
        private bool _IsUpdateCellsPending;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets parent row of the panel.
        /// </summary>
        internal AdvRowControl ParentRow { get; private set; }

        /// <summary>
        /// Gets whether elements are virtualized.
        /// </summary>
        protected bool IsVirtualizing
        {
            // Each link must be present: a row, its table, a virtualizing mode other than None,
            // and no suppression; otherwise the result is false.
            get { return ParentRow != null && ParentRow.ParentTable != null && ParentRow.ParentTable.VirtualizingMode != AdvGridCellVirtualizingMode.None && !ParentRow.ParentTable.SuppressCellVirtualization; }
        }

        #endregion

        #region Control Core

        /// <summary>
        /// Called when control is initialized.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Found by walking visual ancestors, so it stays null when the panel is not inside an
            // AdvRowControl.
            ParentRow = this.GetVisualParent<AdvRowControl>();
        }
        /// <summary>
        /// Called to measure the panel.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (InternalChildren.Count == 0)
            {
                return base.MeasureOverride(availableSize);
            }

            double measuredWidth = 0;
            double measuredHeight = 0;
            int visibleIndex = 0;
            // A flagged virtualization change rebuilds the cell set first, so newly connected
            // cells are part of this measure.
            if (_CellsNeedUpdating || InternalChildren.Count == 0)
                UpdateCells();

            // Only connected cells are measured, in column order, and visibleIndex counts them
            // from 0, which subclasses can use to single out the first cell.
            foreach (AdvCellControl cell in InternalChildren.OfType<AdvCellControl>().Where(c => c.IsConnected).OrderBy(c => c.IndexInRow))
            {
                var desiredSize = MeasureCell(cell, availableSize.Height, visibleIndex++);
                // Widths add up and height takes the tallest: cells of 80x20 and 120x24 give
                // 200x24 before the separators are added.
                measuredWidth += desiredSize.Width;
                measuredHeight = Math.Max(measuredHeight, desiredSize.Height);
            }
            // Both pin separators are added to the width.
            measuredWidth += ParentRow.CellsColumnsPresenter.RightPinSeparatorWidth;
            measuredWidth += ParentRow.CellsColumnsPresenter.LeftPinSeparatorWidth;
            // The width is clamped only when the available width is finite; under infinite width
            // the full sum is returned.
            if (!double.IsInfinity(availableSize.Width) && measuredWidth > availableSize.Width)
            {
                measuredWidth = availableSize.Width;
            }

            return new Size(
                measuredWidth,
                measuredHeight);
        }

        /// <summary>
        /// Called to arrange cells in the panel.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (InternalChildren.Count == 0)
            {
                return base.ArrangeOverride(finalSize);
            }

            var visibleCells = InternalChildren.OfType<AdvCellControl>().Where(c => c.IsConnected).OrderBy(c => c.IndexInRow).ToList();
            var arrangeBounds = new Rect(0, 0, 0, finalSize.Height);

            int visibleIndex = 0;
            double pinLeftEnd = 0;
            // With no right-pinned cells this stays at the full width, so unpinned cells are
            // clipped only at the panel's right edge.
            double pinRightStart = finalSize.Width;
            // Zero here means no right-pinned cell has been placed yet.
            double pinRightStartWithOffset = 0;

            // When useOffset is true, unpinned cells are shifted left by the scroll offset;
            // otherwise the right-pinned start is pushed right by that offset and unpinned cells
            // are not shifted.
            bool useOffset = false;
            AdvTabularControlPanel tablePanel = ParentRow.ParentTable.ItemsHost as AdvTabularControlPanel;
            if (tablePanel != null)
                useOffset = !tablePanel.ShouldArrangeUsingHorizontalOffset();

            // HorizontalOffset can be changed when having scroll animation running
            double hOffset = ParentRow.ParentTable.ScrollViewer != null ? ParentRow.ParentTable.ScrollViewer.HorizontalOffset : 0;

            // Reversed column order places each right-pinned cell to the left of the previous one:
            // with boundary 500 and widths 60 then 40, the last cell spans 460..500, the other
            // 400..460, and pinRightStart ends at 400.
            foreach (var cell in visibleCells.Where(c => c.CellDefinition.Pin == ColumnPin.Right).Reverse())
            {
                cell.ClearValue(UIElement.ClipProperty);

                if (pinRightStartWithOffset == 0)
                {
                    pinRightStartWithOffset = GetRightBoundary();
                    arrangeBounds.X = pinRightStartWithOffset;
                    if (!useOffset)
                        arrangeBounds.X += hOffset;
                }

                // The index argument is not used by the base width calculation.
                arrangeBounds.Width = GetArrangeWidth(cell, int.MaxValue);
                arrangeBounds.X -= arrangeBounds.Width;
                cell.Arrange(arrangeBounds);
                pinRightStart = arrangeBounds.X;
            }
            // The separator width moves the clip edge for unpinned cells to its left: 400 with a
            // separator of 2 gives 398.
            if (pinRightStartWithOffset != 0)
                pinRightStart = arrangeBounds.X - ParentRow.CellsColumnsPresenter.RightPinSeparatorWidth;

            arrangeBounds.X = 0;

            // Left pin cells...
            foreach (var cell in visibleCells.Where(c => c.CellDefinition.Pin == ColumnPin.Left).ToArray())
            {
                cell.ClearValue(UIElement.ClipProperty);
                arrangeBounds.Width = GetArrangeWidth(cell, visibleIndex++);
                // The last left-pinned cell is arranged one grid line wider, but X advances only
                // by its own width: widths 50 and 70 with a line of 1 place the second at 50 with
                // width 71, and X ends at 120.
                if (cell == visibleCells.Where(c => c.CellDefinition.Pin == ColumnPin.Left).ToArray().Last())
                    arrangeBounds.Width += cell.CellDefinition.GridLineWidth;
                cell.Arrange(arrangeBounds);
                arrangeBounds.X += arrangeBounds.Width;
                if (cell == visibleCells.Where(c => c.CellDefinition.Pin == ColumnPin.Left).ToArray().Last())
                    arrangeBounds.X -= cell.CellDefinition.GridLineWidth;
                pinLeftEnd = arrangeBounds.X;
            }

            // Non-Pinned cells...
            if( visibleCells.Where(c => c.CellDefinition.Pin == ColumnPin.Left).ToArray().Length >0)
            {
                arrangeBounds.X += ParentRow.CellsColumnsPresenter.LeftPinSeparatorWidth;
                pinLeftEnd = arrangeBounds.X;
            }

            // Leading virtualized columns are arranged with zero width, so their widths are added
            // here to keep later cells at their column positions.
            arrangeBounds.X += GetStartingPositionAdjustmentForNonPinnedCells();
            if (useOffset) // using X offset instead of translate for cells arrange
                arrangeBounds.X -= hOffset;
            var nonPinned = visibleCells.Where(c => c.CellDefinition.Pin == ColumnPin.NotPinned);
            // Special handling for non pinned cells...
            foreach (var cell in nonPinned)
            {
                if( !cell.IsConnected)
                {
                    cell.Arrange(Rect.Empty);
                    continue;
                }
                // The index continues from the left-pinned count, so unpinned cells are numbered
                // after the pinned ones.
                double width=GetArrangeWidth(cell, visibleIndex++);
                arrangeBounds.Width = width;
                // Zero-width cells (collapsed or virtualized) are arranged without a clip and do
                // not advance X.
                if (width == 0)
                {
                    cell.Arrange(arrangeBounds);
                    continue;
                }
                // Last inner-arranged cell might need clipping
                var nonPinnedClip=new Rect(0,0,width,arrangeBounds.Height);
                // With pinRightStart 398, a cell at X 350 and width 80 is clipped to width 48.
                if (arrangeBounds.X+width>pinRightStart)
                    nonPinnedClip.Width = Math.Max(0, pinRightStart-arrangeBounds.X);
                // With pinLeftEnd 120, a cell at X 100 gets a clip starting at 20, which hides the
                // part lying under the left-pinned area.
                if (pinLeftEnd > 0 &&  arrangeBounds.X<pinLeftEnd)
                    nonPinnedClip.X = pinLeftEnd - arrangeBounds.Left;
                // A clip is set only when something is trimmed; otherwise it is cleared so that a
                // clip from an earlier scroll position does not linger.
                if( nonPinnedClip.X>0 || nonPinnedClip.Width<arrangeBounds.Width)
                    cell.Clip=new RectangleGeometry(nonPinnedClip);
                else
                    cell.ClearValue(UIElement.ClipProperty);
                cell.Arrange(arrangeBounds);
                arrangeBounds.X += arrangeBounds.Width;
            }
            // Disconnected cells kept as a cache by CleanUp get a zero rectangle, so they take no
            // space.
            foreach (var cell in InternalChildren.OfType<AdvCellControl>().Where(c => !c.IsConnected))
            {
                cell.Arrange(new Rect(0, 0, 0, 0));
            }
            return finalSize;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Gets arrange size for cell
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="visibleIndex"></param>
        /// <returns></returns>
        protected virtual double GetArrangeWidth(AdvCellControl cell, int visibleIndex)
        {
            // Checks run in this order: collapsed or disconnected cells give 0, then virtualized
            // columns give 0 only while virtualizing, then a known pixel width, and finally the
            // width desired at measure time.
            if (cell.Visibility == Visibility.Collapsed || !cell.IsConnected)
                return 0;

            if (cell.CellDefinition.IsColumnVirtualized && IsVirtualizing)
                return 0;

            if (!double.IsNaN(cell.CellDefinition.PixelWidth))
            {
                // we need to calculate it using column width
                return cell.CellDefinition.PixelWidth;
            }

            return cell.DesiredSize.Width;
        }
        /// <summary>
        /// Measures the cell of the panel that has connected cells
        /// </summary>
        protected virtual Size MeasureCell(AdvCellControl cell, double measureHeight, int visibleIndex)
        {
            // The index is dropped here and no offset is applied; overrides can use the index
            // before calling this.
            return MeasureCell(cell, measureHeight, 0.0);
        }
        /// <summary>
        /// Measures the cell of the panel that has connected cells taking offset into account
        /// </summary>
        internal Size MeasureCell(AdvCellControl cell, double measureHeight, double cellOffset)
        {
            var cellDefinition = cell.CellDefinition;
            double measureWidth = cellDefinition.PixelWidth;
            var autoSize = cellDefinition.IsAutoSizing;
            double cellMeasureAvailableWidth;
            // Auto-sizing or unknown widths measure without a limit; otherwise the column width
            // minus the offset, floored at 0, is offered.
            if (autoSize || double.IsNaN(measureWidth))
                cellMeasureAvailableWidth = double.PositiveInfinity;
            else
                cellMeasureAvailableWidth = Math.Max(0, measureWidth - cellOffset);
            cell.Measure(new Size(cellMeasureAvailableWidth, measureHeight));
            if (autoSize) // if autosize is scheduled this cell must always be measured. set it to *false* if there are no cells in this column.
                cellDefinition.RegisterWidthForAutoSize(cell.DesiredSize.Width + 2 + cellOffset, true);
            var size = cell.DesiredSize;
            // Whenever the column width is known it overrides the desired width, so the row's
            // measured width follows the columns rather than the content.
            if( !double.IsNaN(cellDefinition.PixelWidth))
                size.Width = Math.Max(0, cellDefinition.PixelWidth - cellOffset);
            return size;
        }

        /// <summary>
        /// Gets the startting position adjustement for non-pinned cells to take into account column virtualization
        /// </summary>
        /// 
        /// <remarks>
        /// When column virtualization is used, this is sum of all non pinned columns *before* the virtualized column, that are virtualized
        /// </remarks>
        protected virtual double GetStartingPositionAdjustmentForNonPinnedCells()
        {
            if (!this.IsVirtualizing)
                return 0;

            var startPosAdjustement = 0.0;
            // Left-pinned columns are skipped and the leading run of virtualized columns is summed
            // up to the first realized one: virtualized 100 and 80, then a realized column, give
            // 180.
            foreach (var cellDefinition in ParentRow.CellDefinitions.PinOrderedVisibleColumns)
            {
                if (cellDefinition.Pin == ColumnPin.Left)
                    continue;

                if( !cellDefinition.IsColumnVirtualized )
                    break;

                startPosAdjustement += cellDefinition.PixelWidth;
            }

            return startPosAdjustement;
        }

        /// <summary>
        /// Returns true if particular cell of the panel should be virtualized. Cells that are focused or selected, or in edit mode are not virtualized.
        /// </summary>
        protected virtual bool ShouldVirtualize(AdvCellControl cell)
        {
            // Focused, selected or dirty cells stay realized even while virtualizing.
            return IsVirtualizing && !cell.IsFocused && !cell.IsSelected && !cell.IsDirty;
        }

        /// <summary>
        /// Implements scroll rendering invalidation
        /// </summary>
        protected virtual void HandleScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only horizontal scrolling or a viewport width change re-measures the panel; vertical
            // scrolling is ignored.
            if (e.HorizontalChange != 0 || e.ViewportWidthChange != 0)
                InvalidateMeasure();
        }

        /// <summary>
        /// Implements re-rendering when column definitions change.
        /// </summary>
        protected virtual void HandleColumnRenderDataInvalidated(object sender, ColumnRenderDataInvidatedEventArgs e)
        {
            // A virtualization change waits for the next measure, a collection change updates
            // cells at once, and a width change posts a measure invalidation.
            if (e.Reason == ColumnRenderDataInvlidatedReason.ColumnIsVirtualizedChanged)
            {
                _CellsNeedUpdating = true;
            }
            else if (e.Reason == ColumnRenderDataInvlidatedReason.CollectionChanged)
            {
                UpdateCells();
            }
            else if (e.Reason == ColumnRenderDataInvlidatedReason.ColumnPixelWidthChanged)
            {
                Dispatcher.BeginInvoke(new Action(InvalidateMeasure), DispatcherPriority.Send);
            }
            else
            {
                // Every other reason is merged into one deferred update at Loaded priority.
                SchedualUpdateCells();
            }
        }

        /// <summary>
        /// Returns the right boundary for layout. Only pin left and non pinned cells can be layed out to the right boundary of this panel.
        /// </summary>
        internal virtual double GetRightBoundary()
        {
            // The base boundary is the panel's own rendered width; overrides may use a wider table
            // width.
            return ActualWidth;
        }

        #endregion

        #region Internal methods

        internal void Clear()
        {
            // Removes the children without disconnecting them.
            InternalChildren.Clear();
        }

        internal void Disconnect(ColumnDefinitionCollection cellDefinitions)
        {
            // The handler is removed only from the collection passed in, so this must be the same
            // collection that Connect received.
            cellDefinitions.RenderDataInvalidated -= HandleColumnRenderDataInvalidated;
            foreach (AdvCellControl cell in InternalChildren.OfType<AdvCellControl>())
            {
                cell.Disconnect();
            }

            ScrollViewer sv = ParentRow.ParentTable.ScrollViewer;
            if (sv != null)
                sv.ScrollChanged -= HandleScrollChanged;
        }

        internal virtual void Connect(ColumnDefinitionCollection cellDefinitions)
        {
            cellDefinitions.RenderDataInvalidated += HandleColumnRenderDataInvalidated;
            // Cells are built before the scroll subscription exists.
            UpdateCells();
            ScrollViewer sv = ParentRow.ParentTable.ScrollViewer;
            if (sv != null)
                sv.ScrollChanged += HandleScrollChanged;
        }

        /// <summary>
        /// Prefers a cell already bound to cellDef, reconnecting it when it is disconnected and
        /// create is set. Otherwise, with create, it reuses the last disconnected cell of another
        /// column or creates one. Without create it returns only a connected cell, or null.
        /// </summary>
        internal AdvCellControl GetCell(ColumnDefinition cellDef, bool create)
        {
            // first try to return connected cell
            AdvCellControl candidate = null;
            AdvCellControl connected = null;
            for (int index = 0; index < InternalChildren.Count; index++)
            {
                AdvCellControl cell = InternalChildren[index] as AdvCellControl;
                if (cell != null)
                {
                    if (cell.CellDefinition == cellDef)
                    {
                        if (cell.IsConnected)
                            connected = cell;
                        else if (create)
                        {
                            cell.Connect(ParentRow, cellDef);
                            connected = cell;
                        }
                        if (connected != null)
                            break;
                    }
                    else if (create && !cell.IsConnected)
                        candidate = cell;
                }
            }

            if (connected == null)
            {
                if (create)
                {
                    // Editor settings and binding are ensured for the row's item type and data
                    // context before a cell is reused or created.
                    cellDef.EnsureEditorSettingsAndBinding(ParentRow.ItemOwner.Items.ItemType, ParentRow.DataContext);
                    connected = candidate;
                    if (connected == null)
                        connected = CreateCell(cellDef);
                    else
                        connected.Connect(ParentRow, cellDef);
                }
            }

            return connected;
        }

        #endregion

        #region Private Members

        private void SchedualUpdateCells()
        {
            if (_IsUpdateCellsPending)
                return;

            _IsUpdateCellsPending = true;
            Dispatcher.BeginInvoke(new Action(() =>
                                                  {
                                                      // The flag is cleared before the update, so an
                                                      // invalidation raised during it can schedule another
                                                      // one.
                                                      _IsUpdateCellsPending = false;
                                                      UpdateCells();
                                                  }), DispatcherPriority.Loaded);
        }

        private void UpdateCells()
        {
            _CellsNeedUpdating = false;
            ColumnDefinitionCollection cellDefinitionCollection = ParentRow.CellDefinitions;

            // With no definitions all children are removed, cached ones included.
            if (cellDefinitionCollection == null || cellDefinitionCollection.Count == 0)
            {
                if (InternalChildren.Count>0)
                    InternalChildren.Clear();
                return;
            }

            int validCellCount = 0;
            var visibleColumns = cellDefinitionCollection.InternalColumns.Where(c => c.Visibility != Visibility.Collapsed).ToArray();
            foreach (ColumnDefinition cellDef in visibleColumns)
            {
                // While virtualizing, cells of virtualized columns are not created; GetCell
                // returns only one that is already connected.
                bool shouldCreate = IsVirtualizing && cellDef.IsColumnVirtualized ? false : true;
                AdvCellControl cell = GetCell(cellDef, shouldCreate);
                if(cell!=null)
                {
                    validCellCount++;
                    // An existing cell of a virtualized column is disconnected unless
                    // ShouldVirtualize spares it, yet it still counts as valid.
                    if( !shouldCreate && ShouldVirtualize(cell))
                        cell.Disconnect();
                }
            }

            // Cells of columns no longer visible are disconnected here; cached disconnected
            // children also count toward the total, so this branch can run because of them alone.
            if (InternalChildren.Count > validCellCount)
            {
                foreach(AdvCellControl cell in InternalChildren.OfType<AdvCellControl>().Where(c=>!visibleColumns.Contains(c.CellDefinition)))
                {
                    cell.Disconnect();
                }
            }

            // CleanUp prunes what was just disconnected, then layout is refreshed.
            CleanUp();
            InvalidateMeasure();
        }

        private AdvCellControl CreateCell(ColumnDefinition cellDef)
        {
            AdvCellControl cell = ParentRow.CreateCell(cellDef);
            // The cell is added to the children before it is connected to its column.
            InternalChildren.Add(cell);
            cell.Connect(ParentRow, cellDef);
            return cell;
        }

        private void CleanUp()
        {
            int visibleCount = 0;
            // Scanning from the end keeps RemoveAt from shifting unvisited indices; with three
            // disconnected cells while virtualizing, the one nearest the end is kept and two are
            // removed, and without virtualization all three go.
            for (int i = InternalChildren.Count - 1; i >= 0; i--)
            {
                AdvCellControl cell = InternalChildren[i] as AdvCellControl;
                if (cell != null && !cell.IsConnected)
                {
                    visibleCount++;
                    if (visibleCount > VirtualizationCacheSize || !IsVirtualizing)
                        InternalChildren.RemoveAt(i);
                }
            }
        }

        #endregion
    }
}
