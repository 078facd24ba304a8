/*
 * Lays out and scrolls the rows of a tabular host control, keeping its own IScrollInfo state
 * instead of relying on a ScrollViewer's child layout. Pinned top and bottom rows and their
 * separators are stacked at the edges, and the scrolling rows run between them; any scrolling row
 * that passes under a pinned band is clipped. Horizontal viewport and extent come from the host's
 * column definitions: pinned columns narrow the viewport and unpinned columns add to the extent.
 * These are recomputed on load, on column changes and on scroll content resizes. Vertical
 * viewport, extent and layout offset are pushed in through UpdateLayout. Every offset change goes
 * through SetHorizontalOffset or SetVerticalOffset, which clamp the value, notify ScrollOwner and
 * invalidate layout.
 */
namespace DevComponents.WPF.Controls
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// Abstract base for the tabular panels; subclasses can override AdjustedAvailableWidth,
    /// UpdateLayout, ShouldArrangeUsingHorizontalOffset and several BringIntoView overloads to
    /// change width, vertical data and scrolling behaviour.
    /// </summary>
    [DesignTimeVisible(false)]
    public abstract class AdvTabularControlPanel : ItemsControlPanel, IScrollInfo
    {
        /// <summary>
        /// Set once ArrangeOverride has installed an opacity mask on a pin separator, so a later
        /// arrange that builds no mask clears the old one a single time rather than on every pass.
        /// </summary>
        private bool _UsingPinnedColumnSeparatorOpacityMask;

        #region Internal Properties

        /// <summary>
        /// Gets or sets layout vertical offset
        /// </summary>
        protected double LayoutVerticalOffset { get; set; }
        /// <summary>
        /// Gets or sets the unit which vertical scroll offset is expressed
        /// </summary>
        internal LayoutUnit VerticalScrollDataUnit { get; set; }
        /// <summary>
        /// Gets the ColumnDefinitions for the host control
        /// </summary>
        protected ColumnDefinitionCollection ColumnDefinitions
        {
            // Returns null when Host is not an AdvTabularControl; MeasureOverride and
            // UpdateHorizontalScrollData treat null as having no column layout.
            get
            {
                var table = Host as AdvTabularControl;
                return table != null ? table.ColumnDefinitions : null;
            }
        }
        /// <summary>
        /// Gets the table current scroll mode
        /// </summary>
        internal ScrollMode ScrollMode
        {
            // Falls back to Normal without a tabular host, so the plain, unrounded offset rules
            // apply.
            get
            {
                var table = Host as AdvTabularControl;
                return table != null ? table.ScrollMode : ScrollMode.Normal;
            }
        }
        /// <summary>
        /// The reset flag is passed through as the request to reset starred column widths.
        /// </summary>
        internal void InvalidateHorizontalScrollData(bool reset)
        {
            UpdateHorizontalScrollData(reset);
        }
        /// <summary>
        /// Gets available height
        /// </summary>
        internal double AvailableHeight { get; set; }
        /// <summary>
        /// Gets available width
        /// </summary>
        internal double AvailableWidth { get; set; }
        /// <summary>
        /// Gets the adjusted available width. This is automatically computed for grouping
        /// </summary>
        internal virtual double AdjustedAvailableWidth
        {
            // The base returns the measured width unchanged; UpdateHorizontalScrollData builds its
            // available width from this value, so an override changes the horizontal viewport.
            get { return AvailableWidth; }
        }
        #endregion

        #region OnInitialized

        /// <summary>
        /// Wires column notifications after initialization. When the host swaps its
        /// ColumnDefinitions collection, the handler moves from the old collection to the new one,
        /// so only the current collection can trigger horizontal recalculation.
        /// </summary>
        protected override void OnInitialized(EventArgs args)
        {
            base.OnInitialized(args);
            if (Host == null) return;

            var table = Host as AdvTabularControl;
            if (table != null)
            {
                table.ColumnDefinitionsChanged += (s, e) =>
                                                      {
                                                          if (e.OldValue != null)
                                                              ((ColumnDefinitionCollection) e.OldValue).RenderDataInvalidated -=
                                                                  HandleColumnRenderDataInvalidated;
                                                          if (e.NewValue != null)
                                                              ((ColumnDefinitionCollection) e.NewValue).RenderDataInvalidated
                                                                  += HandleColumnRenderDataInvalidated;
                                                      };

                if (table.ColumnDefinitions != null)
                {
                    table.ColumnDefinitions.RenderDataInvalidated += HandleColumnRenderDataInvalidated;
                    // Deferred to Loaded priority so the first computation runs once layout has
                    // given the panel a size; true requests a starred-width reset.
                    Dispatcher.BeginInvoke(new Action<bool>(UpdateHorizontalScrollData), DispatcherPriority.Loaded, true);
                }
            }

            // HandleLoaded unsubscribes itself, so the size-change hookup it performs runs once
            // per panel.
            Loaded += HandleLoaded;
        }

        #endregion

        #region Measure Layout

        /// <summary>
        /// Measures each pinned row, each separator and each visible container at infinite size so
        /// that each reports its natural size. The desired width is the widest of them and the
        /// desired height is the sum of their heights.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // A NaN dimension keeps the previously stored value; an infinite one is stored, and
            // GetBoundingBoxHeight later ignores an infinite height.
            if (!Double.IsNaN(availableSize.Width))
                AvailableWidth = availableSize.Width;

            if (!Double.IsNaN(availableSize.Height))
                AvailableHeight = availableSize.Height;

            var manager = (TabularControlItemContainerManager)Host.ItemContainerManager;

            Size size = new Size(double.PositiveInfinity, double.PositiveInfinity);
            double wid = 0.0, het = 0.0;

            foreach (AdvRowControl container in manager.TopPinnedContainers)
            {
                container.Measure(size);
                wid = Math.Max(wid, container.DesiredSize.Width);
                het += container.DesiredSize.Height;
            }

            foreach (AdvRowControl container in manager.BottomPinnedContainers)
            {
                container.Measure(size);
                wid = Math.Max(wid, container.DesiredSize.Width);
                het += container.DesiredSize.Height;
            }

            if (manager.TopPinnedRowsSeparator != null)
            {
                manager.TopPinnedRowsSeparator.Measure(size);
                het += manager.TopPinnedRowsSeparator.DesiredSize.Height;
            }

            if (manager.BottomPinnedRowsSeparator != null)
            {
                manager.BottomPinnedRowsSeparator.Measure(size);
                het += manager.BottomPinnedRowsSeparator.DesiredSize.Height;
            }

            foreach (FrameworkElement container in Host.ItemContainerManager.VisibleContainers)
            {
                container.Measure(size);
                wid = Math.Max(wid, container.DesiredSize.Width);
                // Visible container heights are rounded before summing, so three rows of 20.4 add
                // up to 60 rather than 61.2.
                het += Math.Round(container.DesiredSize.Height);
            }

            // update horizontal scrolldata
            if (ColumnDefinitions == null)
                UpdateViewportAndExtentWidth(AvailableWidth, wid);

            return new Size(wid, het);
        }

        /// <summary>
        /// Arranges in three bands. Bottom pinned rows are stacked upward from the bounding height,
        /// top pinned rows downward from zero, and unpinned rows start below the top band, shifted
        /// by LayoutVerticalOffset. topOffset and bottomOffset mark the inner edges of the pinned
        /// bands and drive the clipping of unpinned rows.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double boundHeight = 0.0;
            var manager = (TabularControlItemContainerManager)Host.ItemContainerManager;

            // When the offset applies, each row starts at -HorizontalOffset and is widened by the
            // same amount, so its right edge stays at finalSize.Width; for example, offset 40 and
            // width 500 give x -40 and width 540.
            var x = ShouldArrangeUsingHorizontalOffset() ? -HorizontalOffset : 0;
            Rect arrangeRect = new Rect(x, 0, finalSize.Width - x, 0);

            // first arrange the from bottom pinned rows
            foreach (AdvRowControl container in manager.BottomPinnedContainers)
            {
                // The bounding height is fetched only for the first bottom row, while Y is still
                // 0. With no bottom rows boundHeight stays 0, and that turns off the bottom
                // clipping below.
                if (arrangeRect.Y == 0.0)
                {
                    boundHeight = GetBoundingBoxHeight();
                    arrangeRect.Y = boundHeight;
                }
                Size sz = container.DesiredSize;
                arrangeRect.Height = Math.Round(sz.Height);
                // Y moves up before the row is arranged, so each row sits directly above the
                // previous one; with bound 300 and two rows of 25, they land at Y 275 and 250.
                arrangeRect.Y -= arrangeRect.Height;
                container.Arrange(arrangeRect);
            }

            if (manager.BottomPinnedRowsSeparator != null)
            {
                Size sz = manager.BottomPinnedRowsSeparator.DesiredSize;
                arrangeRect.Height = sz.Height;
                arrangeRect.Y -= arrangeRect.Height;
                manager.BottomPinnedRowsSeparator.Arrange(arrangeRect);
            }

            // bottomOffset is the top edge of the bottom band, separator included; unpinned rows
            // reaching below it are clipped.
            double bottomOffset = arrangeRect.Y;
            arrangeRect.Y = 0.0;



            // next arrange from Top
            foreach (AdvRowControl container in manager.TopPinnedContainers)
            {
                Size sz = container.DesiredSize;
                arrangeRect.Height = Math.Round(sz.Height);
                container.Arrange(arrangeRect);
                arrangeRect.Y += arrangeRect.Height;
            }

            if (manager.TopPinnedRowsSeparator != null)
            {
                Size sz = manager.TopPinnedRowsSeparator.DesiredSize;
                arrangeRect.Height = sz.Height;
                manager.TopPinnedRowsSeparator.Arrange(arrangeRect);
                arrangeRect.Y += arrangeRect.Height;
            }

            // topOffset is the first Y below the top pinned rows and their separator.
            double topOffset = arrangeRect.Y;
            // A negative LayoutVerticalOffset lets the first unpinned row start partly under the
            // top band, where the clip below hides it.
            arrangeRect.Y += LayoutVerticalOffset;

            // Masks are built only when columns are pinned. maskBrush stays null until the first
            // qualifying row creates it, and then it collects the stops for each later qualifying
            // row.
            bool updateMaskBrush = ColumnDefinitions!=null && ColumnDefinitions.HasPinnedColumns;
            LinearGradientBrush maskBrush = null;
            foreach (FrameworkElement container in manager.UnpinnedContainers)
            {
                arrangeRect.Height = container.DesiredSize.Height;
                // A row that starts above topOffset shows only its part below the top band.
                // Example: topOffset 50 and a row at Y 40 with height 25 get a clip starting at 10
                // with height 15.
                if (topOffset > 0.0 && arrangeRect.Y < topOffset)
                {
                    container.Clip = new RectangleGeometry(new Rect(0, topOffset - arrangeRect.Y, arrangeRect.Width,
                        Math.Max(0, arrangeRect.Height - (topOffset - arrangeRect.Y))));
                }
                else if (bottomOffset < boundHeight && arrangeRect.Y + arrangeRect.Height > bottomOffset)
                {
                    // A row that crosses bottomOffset keeps only its part above the bottom band.
                    // Example: bottomOffset 275 and a row at Y 260 with height 25 are clipped to
                    // height 15.
                    container.Clip = new RectangleGeometry(new Rect(0, 0, arrangeRect.Width,
                        Math.Max(0, bottomOffset - arrangeRect.Y)));
                }
                else
                {
                    // Removes any clip left by an earlier arrange pass from rows that now lie
                    // fully inside the scrolling band.
                    container.ClearValue(UIElement.ClipProperty);
                }

                // for pin separators...
                if (updateMaskBrush && arrangeRect.Y >= 0.0)
                {
                    var row = container as AdvRowControl;
                    // Only rows with no cells, starting at or below the panel top, cut a gap into
                    // the pin separators.
                    if (row != null && !row.HasCells)
                    {
                        this.CreateSeparatorOpacityMask(ref arrangeRect, ref maskBrush, row,
                            row.ParentTable.ColumnsPresenter.ItemsHost.LeftPinSeparator, ref _UsingPinnedColumnSeparatorOpacityMask);
                        this.CreateSeparatorOpacityMask(ref arrangeRect, ref maskBrush, row,
                            row.ParentTable.ColumnsPresenter.ItemsHost.RightPinSeparator, ref _UsingPinnedColumnSeparatorOpacityMask);
                    }
                }

                container.Arrange(arrangeRect);
                arrangeRect.Y += arrangeRect.Height;
            }

            // If this pass built no mask but an earlier pass did, the separators get their masks
            // removed and draw solid again.
            if (maskBrush == null && _UsingPinnedColumnSeparatorOpacityMask)
            {
                ClearSeparatorOpacityMask((AdvTabularControl)Host);
                _UsingPinnedColumnSeparatorOpacityMask = false;
            }

            // Hidden containers are arranged at zero size at the last Y, so they take part in
            // layout but occupy no space.
            arrangeRect.Width = arrangeRect.Height = 0;
            foreach (FrameworkElement container in manager.HiddenContainers)
            {
                container.Arrange(arrangeRect);
            }

            return finalSize;
        }

        /// <summary>
        /// Cuts a transparent band into the separator's vertical opacity mask over the row's
        /// height. Positions are the row's Y plus the header height, divided by the separator
        /// height. Example: Y 100, header 30, separator 400 and stacking height 20 give black at
        /// 0.325, transparent just after it, transparent just before 0.375 and black at 0.375. The
        /// tiny offsets give hard edges instead of a fade.
        /// </summary>
        private void CreateSeparatorOpacityMask(ref Rect arrangeRect, ref LinearGradientBrush mask, AdvRowControl row, PinnedColumnsSeparator separator, ref bool isMaskInUse)
        {
            if (separator == null)
                return;

            if (mask == null)
            {
                // The brush is created on the first call and assigned to that separator there;
                // later calls with the same brush only add stops.
                mask = new LinearGradientBrush { StartPoint = new Point(0.0, 0.0), EndPoint = new Point(0.0, 1.0) };
                mask.GradientStops.Add(new GradientStop(Colors.Black, 0.0));
                mask.GradientStops.Add(new GradientStop(Colors.Black, 1.0));
                separator.OpacityMask = mask;
            }

            var sepHeight = separator.RenderSize.Height;
            double headerHeight = row.ParentTable.ColumnsPresenter.HeaderHeight;
            double relOffset = (arrangeRect.Y + headerHeight) / sepHeight;
            mask.GradientStops.Add(new GradientStop(Colors.Black, relOffset));
            mask.GradientStops.Add(new GradientStop(Colors.Transparent, relOffset + 0.000001));
            relOffset += row.StackingHeight / sepHeight;
            mask.GradientStops.Add(new GradientStop(Colors.Transparent, relOffset - 0.000001));
            mask.GradientStops.Add(new GradientStop(Colors.Black, relOffset));

            // Set through ref so ArrangeOverride knows a mask is installed and must clear it when
            // no later pass builds one.
            isMaskInUse = true;
        }

        /// <summary>
        /// Removes the mask from whichever separators exist, making them fully opaque again.
        /// </summary>
        private static void ClearSeparatorOpacityMask(AdvTabularControl table)
        {
            if (table.ColumnsPresenter.ItemsHost.LeftPinSeparator != null)
                table.ColumnsPresenter.ItemsHost.LeftPinSeparator.OpacityMask = null;

            if (table.ColumnsPresenter.ItemsHost.RightPinSeparator != null)
                table.ColumnsPresenter.ItemsHost.RightPinSeparator.OpacityMask = null;
        }

        /// <summary>
        /// Receives vertical scroll data computed outside the panel. The unit says how offsets are
        /// counted, and the viewport and extent update the scroll bar, each re-clamping the offset.
        /// The layout offset shifts the unpinned rows in the next arrange. A non-null adjusted
        /// offset is applied after the new bounds are stored, so it is clamped against them.
        /// Measure is invalidated even when nothing changed.
        /// </summary>
        protected internal virtual void UpdateLayout(double viewportHeight, double extentHeight,
            double layoutVerticalOffset, double? adjustedVerticalOffset, LayoutUnit unit)
        {
            VerticalScrollDataUnit = unit;
            

            UpdateViewportHeight(viewportHeight);
            UpdateExtentHeight(extentHeight);
            LayoutVerticalOffset = layoutVerticalOffset;
            if (adjustedVerticalOffset != null)
                SetVerticalOffset(adjustedVerticalOffset.Value);
            InvalidateMeasure();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Determines whether the Host should arrange its
        /// container elements using HorizontalOffset
        /// </summary>
        protected internal virtual bool ShouldArrangeUsingHorizontalOffset()
        {
            // Any left-pinned column makes rows arrange at x 0; otherwise ArrangeOverride shifts
            // them by -HorizontalOffset.
            if (ColumnDefinitions != null)
            {
                if (ColumnDefinitions.InternalColumns.Where(c => c.Pin == ColumnPin.Left).HasItems())
                {
                    // we have columns pinned on the left - do not arrange using offset
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Delegates with validated false, so a dispatcher re-check is queued if the scroll moves.
        /// </summary>
        protected internal virtual double BringIntoView(AdvRowControl row)
        {
            return BringIntoView(row, false);
        }

        /// <summary>
        /// Returns the vertical scroll change. With ScrollOwner in non-virtualizing Normal mode,
        /// the row's pixel position decides the scroll; otherwise the row's index is scrolled to by
        /// item. Without ScrollOwner, the element's own BringIntoView is used and the change in the
        /// host ScrollViewer's offset is reported.
        /// </summary>
        protected virtual double BringIntoView(AdvRowControl row, bool validated)
        {
            if (Host == null) return 0;

            if (ScrollOwner != null)
            {
                if (!IsVirtualizing && ((AdvTabularControl)Host).ScrollMode == ScrollMode.Normal)
                {
                    return BringIntoViewNonVirtualizing(row, validated);
                }

                var index = Host.ItemContainerManager.IndexFromContainer(row);
                // A row unknown to the container manager has no index to scroll to, so this
                // throws.
                if (index < 0)
                    throw new InvalidOperationException("Cannot find row.");
                return BringIntoView(index);
            }

            var table = ((AdvTabularControl) Host);
            var viewer = table.ScrollViewer;
            if (viewer != null)
            {
                // The offset is read before and after, so the difference is what row.BringIntoView
                // changed by the time it returns.
                var p = viewer.VerticalOffset;
                row.BringIntoView();
                return viewer.VerticalOffset - p;
            }

            return 0;
        }
        /// <summary>
        /// Ensures that the container at the corresponding index is visible in the viewport of Host.
        /// </summary>
        /// <param name="index">index of the item to bring into view.</param>
        protected internal virtual double BringIntoView(int index)
        {
            return BringIntoView(index, false);
        }

        /// <summary>
        /// Ensures that the container at the corresponding index is visible in the viewport of Host.
        /// </summary>
        /// <param name="index">index of the item to bring into view.</param>
        protected double BringIntoView(int index, bool validated)
        {
            // In item scrolling the offset counts items, so index and offset compare directly.
            // Example: offset 10 and viewport 5 show items 10 to 14, so index 7 scrolls by -3,
            // index 17 by 3, and index 12 not at all. After a scroll a check is queued with the
            // old viewport height; validated true stops that check from queuing another.
            if (ScrollOwner != null)
            {
                if (!IsVirtualizing && ((AdvTabularControl) Host).ScrollMode == ScrollMode.Normal)
                {
                    BringIntoViewNonVirtualizing(((AdvTabularControl) Host).ContainerFromIndex(index, true), false);
                }
                else
                {
                    double scrollDiff = 0;
                    if (index < VerticalOffset)
                    {
                        scrollDiff = index - VerticalOffset;
                        // The target offset is kept at zero or above.
                        if (VerticalOffset + scrollDiff < 0) scrollDiff = -VerticalOffset;
                    }
                    else if (index > VerticalOffset + ViewportHeight - 1)
                    {
                        // Scrolls just far enough that the item becomes the last one in the
                        // viewport.
                        scrollDiff = index - (VerticalOffset + ViewportHeight - 1);
                    }

                    if (scrollDiff != 0)
                    {
                        var viewport = ViewportHeight;
                        SetVerticalOffset(VerticalOffset + scrollDiff);
                        if (!validated)
                            Dispatcher.BeginInvoke(new Action<double, int>(ValidateBringInToView), viewport, index);
                    }

                    return scrollDiff;
                }
            }
            else if (Host != null)
            {
                // Without ScrollOwner, the container for the index is obtained and handled by the
                // row overload.
                return BringIntoView(((AdvTabularControl) Host).ContainerFromIndex(index, true), false);
            }

            return 0;
        }

        /// <summary>
        /// Runs on the dispatcher after the first scroll. The scroll is redone only if the viewport
        /// height changed in between, and with validated true, so at most once per request.
        /// </summary>
        private void ValidateBringInToView(double viewportWhenCalled, int targetIndex)
        {
            if (ViewportHeight != viewportWhenCalled)
            {
                BringIntoView(targetIndex, true);
            }
        }
        /// <summary>
        /// Same re-check as the index version, for a row.
        /// </summary>
        private void ValidateBringInToView(double viewportWhenCalled, AdvRowControl row)
        {
            if (ViewportHeight != viewportWhenCalled)
            {
                BringIntoView(row, true);
            }
        }

        /// <summary>
        /// Uses the row's position in ScrollOwner coordinates. A negative Y scrolls up by that many
        /// pixels, and a row ending below the usable height scrolls down by the overflow; usable
        /// height 300 and a row at Y 290 with stacking height 25 give 15.
        /// </summary>
        private double BringIntoViewNonVirtualizing(AdvRowControl row, bool validated)
        {
            double scrollDiff = 0;
            var rowPosition = row.TranslatePoint(new Point(), ScrollOwner);

            if (rowPosition.Y < 0)
                scrollDiff = rowPosition.Y;
            else
            {
                var availableHeight = ScrollOwner.UsableActualHeight();
                if (rowPosition.Y + row.StackingHeight > availableHeight)
                    scrollDiff = rowPosition.Y + row.StackingHeight - availableHeight;
            }

            if (scrollDiff != 0)
            {
                if (VerticalScrollDataUnit == LayoutUnit.Item)
                {
                    // In item units the pixel delta is scaled by viewport items per usable pixel:
                    // 15 px with a 10-item viewport over 300 px becomes 0.5.
                    scrollDiff = scrollDiff * ViewportHeight / ScrollOwner.UsableActualHeight();
                }

                var viewport = ViewportHeight;
                SetVerticalOffset(VerticalOffset + scrollDiff);
                if (!validated)
                    Dispatcher.BeginInvoke(new Action<double, AdvRowControl>(ValidateBringInToView), viewport, row);
            }

            return scrollDiff;
        }
        /// <summary>
        /// Ensures that the column is visible in ScrollOwner viewport
        /// </summary>
        protected internal virtual double BringIntoView(ColumnDefinition column)
        {
            // column is pinned, it is visible in ScrollOwner viewport
            if (column.Pin != ColumnPin.NotPinned) return 0.0;

            // Prefers the host's ScrollViewer, then ScrollOwner; returns 0 when neither exists.
            var viewer = ((AdvTabularControl) Host).ScrollViewer;

            if (viewer == null)
                viewer = ScrollOwner;

            if (viewer == null)
                return 0.0;

            return BringIntoView(column, 0, viewer);
        }

        /// <summary>
        /// colRightOffset accumulates the column's left edge as the sum of the unpinned widths
        /// before it, less presenterOffset. The viewer then scrolls just enough to show the column.
        /// Example: widths 100 and 80 before a target of 60, offset 0, viewport 150: the edge is
        /// 180, the column ends at 240, so the scroll is 90.
        /// </summary>
        internal double BringIntoView(ColumnDefinition column, double presenterOffset, ScrollViewer scrollViewer)
        {
            double scrollDiff = 0;
            double colRightOffset = -presenterOffset;

            // Pinned columns are skipped, and the loop stops at the target, so only unpinned
            // columns before it count.
            foreach (ColumnDefinition col in column.ParentCollection)
            {
                if (col.Pin != ColumnPin.NotPinned) continue;
                if (col == column) break;
                colRightOffset += col.PixelWidth;
            }

            double visibleXOffset = scrollViewer.HorizontalOffset;
            double visibleWidth = scrollViewer.ViewportWidth;

            if (colRightOffset < visibleXOffset)
            {
                // A column left of the visible area scrolls left to its edge, never past offset 0.
                scrollDiff = colRightOffset - visibleXOffset;
                if (visibleXOffset + scrollDiff < 0) scrollDiff = -visibleXOffset;
            }
            else if (colRightOffset + column.PixelWidth > visibleXOffset + visibleWidth)
            {
                // If scrolling plus the column width would pass the extent, the delta is cut so
                // the viewer lands at extent minus viewport.
                double extent = scrollViewer.ExtentWidth;
                scrollDiff = colRightOffset + column.PixelWidth - visibleXOffset - visibleWidth;
                if (scrollDiff + visibleXOffset + column.PixelWidth > extent)
                    scrollDiff = extent - visibleXOffset - visibleWidth;
            }

            // The returned value is the requested delta; the viewer is only asked to scroll when
            // it is non-zero.
            if (scrollDiff != 0)
                scrollViewer.ScrollToHorizontalOffset(visibleXOffset + scrollDiff);

            return scrollDiff;
        }
        #endregion

        #region Internal Run Time Events

        /// <summary>
        /// Unsubscribes itself, hooks size tracking, and when the panel already has width computes
        /// horizontal data with a starred-width reset.
        /// </summary>
        private void HandleLoaded(object sender, EventArgs e)
        {
            Loaded -= HandleLoaded;

            SetupSizeChangedEventHandler();
            if(ActualWidth > 0)
                UpdateHorizontalScrollData(true);
        }

        /// <summary>
        /// Listens to the ScrollContentPresenter inside ScrollOwner when there is one. When that
        /// presenter unloads, the handler removes itself and re-runs this setup at ContextIdle
        /// priority to hook whatever presenter exists then. Without a presenter, the host's
        /// SizeChanged is used.
        /// </summary>
        private void SetupSizeChangedEventHandler()
        {
            // Only a loaded panel is hooked; a re-run queued from Unloaded also stops here if the
            // panel has been unloaded.
            if (!IsLoaded) return;

            bool hasValidContentPresenter = false;
            if (ScrollOwner != null)
            {
                var scrollContent = ScrollOwner.GetFirstDescendent<ScrollContentPresenter>();
                if (scrollContent != null)
                {
                    hasValidContentPresenter = true;
                    scrollContent.SizeChanged += HandleSizeChanged;
                    // Declared before it is assigned so the lambda can refer to itself when
                    // unsubscribing.
                    RoutedEventHandler handler = null;
                    handler = (a, b) =>
                                  {
                                      scrollContent.Unloaded -= handler;
                                      Dispatcher.BeginInvoke(
                                          new Action(SetupSizeChangedEventHandler),
                                          DispatcherPriority.ContextIdle);
                                  };
                    scrollContent.Unloaded += handler;
                }
            }

            if (!hasValidContentPresenter)
                ((AdvTabularControl) Host).SizeChanged += HandleSizeChanged;
        }


        /// <summary>
        /// A width change recomputes horizontal data without a reset. A height increase alone that
        /// leaves empty space below the last row pulls the offset back: extent 100, viewport 20 and
        /// offset 85 become 80.
        /// </summary>
        private void HandleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                UpdateHorizontalScrollData(false);
            }
            else if (e.HeightChanged)
            {
                var size = e.NewSize;
                if (size.Height > e.PreviousSize.Height && VerticalOffset + ViewportHeight > ExtentHeight)
                    SetVerticalOffset(ExtentHeight - ViewportHeight);
            }
        }


        /// <summary>
        /// Ignored until loaded, since HandleLoaded does the first pass. Collection changes
        /// recompute at once with a reset. Other reasons are deferred through ScheduleInvoke
        /// without a reset, and virtualization-flag changes are ignored; SetColumnVirtualizingData,
        /// reached from the width update, sets that flag.
        /// </summary>
        private void HandleColumnRenderDataInvalidated(object sender, ColumnRenderDataInvidatedEventArgs e)
        {
            if (!IsLoaded) return;

            if (e.Reason == ColumnRenderDataInvlidatedReason.CollectionChanged)
            {
                UpdateHorizontalScrollData(true);
            }
            else if (e.Reason != ColumnRenderDataInvlidatedReason.ColumnIsVirtualizedChanged)
            {
                Dispatcher.ScheduleInvoke(new Action<bool>(UpdateHorizontalScrollData), false);
            }
        }

        /// <summary>
        /// Available width is the adjusted width plus the horizontal margin. Pinned columns and
        /// separators are subtracted from it to give the viewport, and unpinned widths give the
        /// extent. Starred columns may then be refitted and the widths summed again.
        /// _ExtentWidthInternal keeps the real column extent, while the published extent may be
        /// stretched so a view scrolled to the right keeps its offset.
        /// </summary>
        internal void UpdateHorizontalScrollData(bool resetColumnStarredWidths = false)
        {
            if (ColumnDefinitions == null) return;

            double availableWidth, extentWidth, viewportWidth;
            bool hasStarredColumns;
            var m = Margin;
            availableWidth = AdjustedAvailableWidth + m.Left + m.Right;
            GetExtentAndViewportWidths(ref availableWidth, out extentWidth, out viewportWidth,
                out hasStarredColumns, true);

            var diff = viewportWidth - ViewportWidth;
            // Extending applies while scrolled right when the viewport at the current offset runs
            // past the real extent, and either the viewport is unchanged or the published extent
            // already exceeds the real one. Example: offset 100, viewport 400 and columns of 450
            // give 500 > 450, so 500 is published.
            var extendingMethodOnly = viewportWidth + HorizontalOffset > extentWidth
                                          && HorizontalOffset > 0
                                          && (diff == 0 || _ExtentWidthInternal < ExtentWidth);

            if (hasStarredColumns)
            {
                // From here the flag means refit starred widths: forced by reset, or when the
                // viewport grew past the extent or shrank below it by more than 0.01.
                hasStarredColumns = resetColumnStarredWidths;

                if (!extendingMethodOnly)
                {
                    // reinforcing arrange may not be required when horizontal offset is zero and extending method is used.
                    hasStarredColumns |= diff > 0 && (viewportWidth - extentWidth) > 0.01;
                    hasStarredColumns |= diff < 0 && (extentWidth - viewportWidth) > 0.01;
                }
                else
                {
                    // While extending, any viewport growth forces a refit.
                    hasStarredColumns |= diff > 0;
                }
            }

            if (hasStarredColumns)
            {
                var available = availableWidth;
                // availableWidth now carries the viewport change less the extent growth since the
                // last publish: viewport +50 with extent +20 gives 30.
                availableWidth = diff - (extentWidth - ExtentWidth);

                var arranged = ColumnDefinitions.UpdateStarredColumnWidths(
                        available, availableWidth, viewportWidth, diff, extentWidth, resetColumnStarredWidths);

                // The widths are summed again with firstTime false, because available already had
                // the separator widths removed by the first call.
                if (arranged)
                {
                    // update widths after re-arrange
                    GetExtentAndViewportWidths(ref available, out extentWidth, out viewportWidth,
                                               out hasStarredColumns, false);
                }
            }

            // The real extent is stored before any stretching so the offset logic can compare
            // against it.
            _ExtentWidthInternal = extentWidth;

            if (extendingMethodOnly)
                extentWidth = viewportWidth + HorizontalOffset;

            UpdateViewportAndExtentWidth(viewportWidth, extentWidth);
        }

        /// <summary>
        /// Visible unpinned widths go into the extent, pinned widths come out of the viewport, and
        /// any star width is reported. On the first call with shown separators, their widths also
        /// come out of the viewport and, through ref, out of availableWidth. Example: available
        /// 600, pinned 100, separators 2+2, unpinned 300 and 250 give viewport 496, extent 550 and
        /// available 596.
        /// </summary>
        private void GetExtentAndViewportWidths(ref double availableWidth, out double extentWidth, out double viewportWidth,
            out bool hasStarredColumns, bool firstTime)
        {
            hasStarredColumns = false;
            var pinned = false;

            extentWidth = 0;
            viewportWidth = availableWidth;
            // Columns that are not Visible add to neither width.
            foreach (var column in ColumnDefinitions.InternalColumns.Where(c => c.Visibility == Visibility.Visible))
            {
                hasStarredColumns |= column.Width.IsStar;

                if (column.Pin == ColumnPin.NotPinned)
                    extentWidth += column.PixelWidth;
                else
                {
                    pinned = true;
                    viewportWidth -= column.PixelWidth;
                }
            }

            if (pinned && firstTime)
            {
                var table = (AdvTabularControl) Host;
                if (table.ShowPinnedColumnOrRowSeparator)
                {
                    var panel = table.ColumnsPresenter != null ? table.ColumnsPresenter.ItemsHost : null;
                    if (panel != null)
                    {
                        double w = panel.RightPinSeparatorWidth + panel.LeftPinSeparatorWidth;
                        viewportWidth -= w;
                        availableWidth -= w;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the height of the host control.
        /// </summary>
        private double GetBoundingBoxHeight()
        {
            // Prefers the stored height from measure when it is positive and finite. Otherwise it
            // uses the usable height of ScrollOwner or of the host's ScrollViewer, then
            // ActualHeight.
            if (AvailableHeight > 0 && !double.IsInfinity(AvailableHeight))
                return AvailableHeight;

            var scrollOwner = ScrollOwner;
            if (scrollOwner == null)
            {
                var host = Host as AdvTabularControl;
                if (host != null)
                    scrollOwner = host.ScrollViewer;
            }

            if (scrollOwner != null)
                return scrollOwner.UsableActualHeight();
            return ActualHeight;
        }

        /// <summary>
        /// Starts infinite so no offset comparison against it triggers before the first column
        /// computation stores the real value.
        /// </summary>
        private double _ExtentWidthInternal = double.PositiveInfinity;
        /// <summary>
        /// Walks the columns with offset as the position relative to the viewport's left edge,
        /// starting at -HorizontalOffset. Pinned columns, and every column when not virtualizing,
        /// stay realized and do not advance offset.
        /// </summary>
        private void SetColumnVirtualizingData()
        {
            var table = Host as AdvTabularControl;
            if (table == null || table.ColumnDefinitions == null)
                return;

            var offset = -HorizontalOffset;

            foreach (ColumnDefinition column in table.ColumnDefinitions.InternalColumns)
            {
                if (!IsVirtualizing || column.Pin != ColumnPin.NotPinned)
                {
                    column.IsColumnVirtualized = false;
                    continue;
                }

                var width = column.PixelWidth;

                // For a column starting left of the view, offset becomes its right edge, and the
                // column is virtualized only if that edge is 20 or more left of the view. With
                // HorizontalOffset 150 and widths 100 and 100, the first column ends at -50 and is
                // virtualized; the second ends at 50 and is kept.
                if (offset < 0)
                {
                    offset += width;

                    // wait before virtualizing column otherwise UI will be buggy
                    column.IsColumnVirtualized = offset <= -20;
                }
                else
                {
                    // A column starting at or right of the left edge is virtualized when it starts
                    // more than 20 beyond the viewport's right edge.
                    column.IsColumnVirtualized = offset > ViewportWidth + 20;
                    offset += width;
                }
            }
        }

        #endregion

        #region Internal Methods - extent/viewport properties

        /// <summary>
        /// Stores the extent only if it moved by more than 0.001, then re-clamps the vertical
        /// offset and refreshes ScrollOwner; returns whether it changed.
        /// </summary>
        protected internal bool UpdateExtentHeight(double height)
        {
            if (SignificantDifference(ExtentHeight, height))
            {
                ExtentHeight = height;
                EnsureValidVerticalOffset();
                if (ScrollOwner != null) ScrollOwner.InvalidateScrollInfo();
                return true;
            }

            return false;
        }
        /// <summary>
        /// Updates the ViewportHeight property and resets the scrollbars as necessary.
        /// </summary>
        protected internal bool UpdateViewportHeight(double height)
        {
            // Same change test and follow-up as UpdateExtentHeight, for the viewport.
            if (SignificantDifference(ViewportHeight, height))
            {
                ViewportHeight = height;
                EnsureValidVerticalOffset();
                if (ScrollOwner != null) ScrollOwner.InvalidateScrollInfo();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the ExtentWidth property and resets the scrollbars as necessary.
        /// </summary>
        /// <paramref name="width"/> represents
        /// the new value of the HorizontalExtent.
        protected internal bool UpdateExtentWidth(double width)
        {
            // A negative width counts as zero before comparing.
            if (width < 0) width = 0;
            if (SignificantDifference(ExtentWidth, width))
            {
                ExtentWidth = width;
                EnsureValidHorizontalOffset();
                if (ScrollOwner != null) ScrollOwner.InvalidateScrollInfo();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the ViewportWidth property and resets the scrollbars as necessary.
        /// </summary>
        /// <paramref name="width"/> represents
        /// the new value of the HorizontalViewport.
        protected internal bool UpdateViewportWidth(double width)
        {
            if (width < 0) width = 0;
            if (SignificantDifference(ViewportWidth, width))
            {
                ViewportWidth = width;
                EnsureValidHorizontalOffset();
                if (ScrollOwner != null) ScrollOwner.InvalidateScrollInfo();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets both horizontal values together. If they are within 0.001 of each other, the
        /// viewport is snapped to the extent, which forces an update unless the stored pair is
        /// already equal. Otherwise an update happens only when either value moved by more than
        /// 0.001.
        /// </summary>
        void UpdateViewportAndExtentWidth(double viewportWidth, double extentWidth)
        {
            if (viewportWidth < 0) viewportWidth = 0;
            if (extentWidth < 0) extentWidth = 0;

            bool needInvalidation = false;

            if (!SignificantDifference(viewportWidth, extentWidth))
            {
                // avoid creating flickering scrollbars
                viewportWidth = extentWidth;

                needInvalidation = !(ExtentWidth == ViewportWidth);
            }

            if (!needInvalidation)
            {
                if (SignificantDifference(viewportWidth, ViewportWidth))
                {
                    needInvalidation = true;
                }
                else if (SignificantDifference(extentWidth, ExtentWidth))
                {
                    needInvalidation = true;
                }
            }

            if (needInvalidation)
            {
                var diff = viewportWidth - ViewportWidth;

                ExtentWidth = extentWidth;
                ViewportWidth = viewportWidth;

                // If the viewport grew and now reaches past the real extent at the current offset,
                // the offset moves left by the growth: offset 100, viewport 400 to 450 and real
                // extent 480 give 550 > 480, so the offset becomes 50.
                if (diff > 0 && HorizontalOffset + viewportWidth > _ExtentWidthInternal)
                {
                    SetHorizontalOffset(HorizontalOffset - diff);
                }

                if (ScrollOwner != null) ScrollOwner.InvalidateScrollInfo();
                // Virtualized columns are recomputed because they depend on ViewportWidth.
                SetColumnVirtualizingData();
            }
        }

        #endregion

        #region IScrollInfo Implementation

        /// <summary>
        /// Set by the hosting ScrollViewer through IScrollInfo; many methods take a null value as
        /// not being hosted for scrolling.
        /// </summary>
        public ScrollViewer ScrollOwner { get; set; }
        public bool CanHorizontallyScroll { get; set; }
        public bool CanVerticallyScroll { get; set; }
        public double HorizontalOffset { get; private set; }
        /// <summary>
        /// Only SetVerticalOffset clamps and invalidates; assigning this property directly does
        /// neither.
        /// </summary>
        public double VerticalOffset { get; set; }
        public double ExtentHeight { get; private set; }
        public double ExtentWidth { get; private set; }
        public double ViewportHeight { get; private set; }
        public double ViewportWidth { get; private set; }

        /// <summary>
        /// In item units the offset moves up one item and is rounded up, so 3.4 becomes 3. In pixel
        /// units the step is one twenty-fifth of the scrollable range: extent 1000 and viewport 200
        /// give 32.
        /// </summary>
        public void LineUp()
        {
            double newOffset;

            if (VerticalScrollDataUnit == LayoutUnit.Item)
                newOffset = Math.Ceiling(VerticalOffset - 1);
            else
                newOffset = VerticalOffset - (ExtentHeight - ViewportHeight) / 25;

            SetVerticalOffset(newOffset);
        }

        /// <summary>
        /// In item units the offset moves down one item, floored in non-Normal modes (3.4 becomes
        /// 4). Pixel units use the LineUp step.
        /// </summary>
        public void LineDown()
        {
            double newOffset = 0;

            if (VerticalScrollDataUnit == LayoutUnit.Item)
            {
                newOffset = VerticalOffset + 1;
                if (ScrollMode != ScrollMode.Normal)
                    newOffset = Math.Floor(newOffset);
            }
            else
                newOffset = VerticalOffset + (ExtentHeight - ViewportHeight) / 25;

            SetVerticalOffset(newOffset);
        }

        /// <summary>
        /// Moves up one viewport; in item units the result is rounded up, so offset 12.5 with
        /// viewport 10 gives 3.
        /// </summary>
        public void PageUp()
        {
            double newOffset;

            if (VerticalScrollDataUnit == LayoutUnit.Item)
                newOffset = Math.Ceiling(VerticalOffset - ViewportHeight);
            else
                newOffset = VerticalOffset - ViewportHeight;

            SetVerticalOffset(newOffset);
        }

        /// <summary>
        /// Moves down one viewport; in item units offset 12.5 with viewport 10 gives 23.
        /// </summary>
        public void PageDown()
        {
            double newOffset;

            if (VerticalScrollDataUnit == LayoutUnit.Item)
                newOffset = Math.Ceiling(VerticalOffset + ViewportHeight);
            else
                newOffset = VerticalOffset + ViewportHeight;

            SetVerticalOffset(newOffset);
        }

        /// <summary>
        /// Wheel scrolling reuses the line step.
        /// </summary>
        public void MouseWheelUp()
        {
            LineUp();
        }

        public void MouseWheelDown()
        {
            LineDown();
        }

        /// <summary>
        /// In non-Normal modes the step is the distance to a column edge from
        /// GetColumnItemScrollDistance; otherwise it is 5% of the scrollable width, at most 10. A
        /// distance that is not positive leaves the offset alone.
        /// </summary>
        public void LineLeft()
        {
            var table = Host as AdvTabularControl;

            double distance;
            if (ScrollMode != ScrollMode.Normal && table != null)
                distance = GetColumnItemScrollDistance(table.ColumnsPresenter, true);
            else distance = Math.Min(10, (ExtentWidth - ViewportWidth) * 0.05);

            if (distance > 0)
                SetHorizontalOffset(HorizontalOffset - distance);
        }

        /// <summary>
        /// Mirror of LineLeft, measuring toward the next column edge on the right.
        /// </summary>
        public void LineRight()
        {
            var table = Host as AdvTabularControl;

            double distance;
            if (ScrollMode != ScrollMode.Normal && table != null)
                distance = GetColumnItemScrollDistance(table.ColumnsPresenter, false);
            else distance = Math.Min(10, (ExtentWidth - ViewportWidth) * 0.05);

            if (distance > 0)
                SetHorizontalOffset(HorizontalOffset + distance);
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return new Rect();
        }

        /// <summary>
        /// Uses the fixed 5%-or-10 step in every scroll mode.
        /// </summary>
        public void MouseWheelLeft()
        {
            double newOffset = Math.Min(10, (ExtentWidth - ViewportWidth) * 0.05);
            if (newOffset > 0)
                SetHorizontalOffset(HorizontalOffset - newOffset);
        }

        public void MouseWheelRight()
        {
            double newOffset = Math.Min(10, (ExtentWidth - ViewportWidth) * 0.05);
            if (newOffset > 0)
                SetHorizontalOffset(HorizontalOffset + newOffset);
        }

        /// <summary>
        /// The page step is 20% of the scrollable width, capped at 50: extent 1000 and viewport 400
        /// give min(50, 120) = 50.
        /// </summary>
        public void PageLeft()
        {
            double newOffset = Math.Min(50, (ExtentWidth - ViewportWidth) * 0.2);
            if (newOffset > 0)
                SetHorizontalOffset(HorizontalOffset - newOffset);
        }

        public void PageRight()
        {
            double newOffset = Math.Min(50, (ExtentWidth - ViewportWidth) * 0.2);
            if (newOffset > 0)
                SetHorizontalOffset(HorizontalOffset + newOffset);
        }

        /// <summary>
        /// Negative offsets, or content no wider than the viewport, go to 0; otherwise the offset
        /// is capped at extent minus viewport. If the published extent was stretched past the real
        /// one, moving left shrinks it by the scroll amount, and offset 0 restores it. Any change
        /// over 0.001 updates virtualized columns, refreshes ScrollOwner and re-arranges.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            if (offset < 0 || ViewportWidth >= ExtentWidth)
                offset = 0;
            else
            {
                if (offset + ViewportWidth > ExtentWidth)
                    offset = ExtentWidth - ViewportWidth;
                else if (offset + ViewportWidth > _ExtentWidthInternal)
                {
                    if (offset == 0)
                        ExtentWidth = _ExtentWidthInternal;
                    else
                    {
                        // Example: real extent 450, published extent 500, viewport 400, moving
                        // from 100 to 80: since 480 > 450, the published extent drops by 20 to
                        // 480.
                        var scrollDiff = offset - HorizontalOffset;
                        if (scrollDiff < 0)
                            ExtentWidth += scrollDiff;
                    }
                }
            }

            if (SignificantDifference(HorizontalOffset, offset))
            {
                // Values within 0.001 of zero snap to exactly 0.
                if (!SignificantDifference(offset, 0))
                    offset = 0;

                HorizontalOffset = offset;
                SetColumnVirtualizingData();
                if (ScrollOwner != null) ScrollOwner.InvalidateScrollInfo();
                InvalidateArrange();
            }
        }

        public void SetVerticalOffset(double offset)
        {
            // Passes the host's current scroll mode for rounding.
            SetVerticalOffset(offset, ScrollMode);
        }

        /// <summary>
        /// Negative offsets, or content no taller than the viewport, go to 0. Non-Normal modes
        /// round up; ByItem caps at the rounded-up range (extent 20.5 and viewport 10 allow 11),
        /// and other modes cap at extent minus viewport. A change over 0.001 refreshes ScrollOwner
        /// and invalidates measure.
        /// </summary>
        private void SetVerticalOffset(double offset, ScrollMode scrollMode)
        {
            if (offset < 0 || ViewportHeight >= ExtentHeight)
            {
                offset = 0;
            }
            else
            {
                if (scrollMode != ScrollMode.Normal)
                    offset = Math.Ceiling(offset);
                if (scrollMode == ScrollMode.ByItem)
                {
                    if (offset > Math.Ceiling(ExtentHeight - ViewportHeight))
                        offset = Math.Ceiling(ExtentHeight - ViewportHeight);
                }
                else if (offset + ViewportHeight > ExtentHeight)
                    offset = ExtentHeight - ViewportHeight;
            }
            if (SignificantDifference(VerticalOffset, offset))
            {
                VerticalOffset = offset;
                if (ScrollOwner != null) ScrollOwner.InvalidateScrollInfo();
                InvalidateMeasure();
            }
        }

        #endregion

        #region Private Methods

        private void EnsureValidHorizontalOffset()
        {
            // Re-applies the current offset so it is clamped against the updated extent and
            // viewport.
            SetHorizontalOffset(HorizontalOffset);
        }

        private void EnsureValidVerticalOffset()
        {
            SetVerticalOffset(VerticalOffset);
        }

        /// <summary>
        /// Shared tolerance test so changes under 0.001 cause no updates or invalidation.
        /// </summary>
        private bool SignificantDifference(double value1, double value2, double err = 0.001)
        {
            return Math.Abs(value1 - value2) > err;
        }

        /// <summary>
        /// Finds the scroll step to a column boundary from the positions of the non-collapsed
        /// presenters. Right: a presenter starting past 0 returns its X, and one straddling 0 with
        /// more than 3 showing returns its right edge. Left: one hidden by more than 3 returns the
        /// hidden amount. Example: a presenter at -30 with width 80 gives 50 right and 30 left; 0
        /// when nothing qualifies.
        /// </summary>
        private static double GetColumnItemScrollDistance(ColumnsPresenter columnsPresenter, bool scrollingLeft)
        {
            // val holds the previous presenter's X; MaxValue means none has been seen yet.
            var val = Double.MaxValue;
            foreach (ColumnPresenter columnPresenter in columnsPresenter.ColumnPresenters)
            {
                if (columnPresenter.Visibility == Visibility.Collapsed) continue;

                var pos = columnPresenter.TranslatePoint(new Point(), columnsPresenter);
                if (!scrollingLeft)
                {
                    if (pos.X > 0)
                        return pos.X;
                    if (pos.X < 0 && pos.X + columnPresenter.ActualWidth > 3)
                        return pos.X + columnPresenter.ActualWidth;
                }
                else
                {
                    if (pos.X < -3 && pos.X + columnPresenter.ActualWidth > 0)
                        return -pos.X;
                    if (pos.X >= 0 && val < Double.MaxValue)
                        return -val;
                }

                val = pos.X;
            }
            return 0;
        }

        #endregion
    }
}
