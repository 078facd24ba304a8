/*
 * Lays out a row of column presenters on a clipping canvas in three groups: columns pinned left,
 * columns pinned right, and unpinned columns that scroll between them, with an optional separator
 * element at the inner edge of each pinned group. Initialize must run before layout, because it
 * stores the owning presenter, subscribes to the horizontal scroll viewer and the column
 * definition collection, and creates or hides the separators. Measure adds up the column widths,
 * tracks the tallest header and assigns alternation indexes. Arrange places right-pinned columns
 * from the viewport's right edge and left-pinned columns from zero, then places unpinned columns
 * shifted by the scroll offset and clipped where the pinned groups cover them. The separators
 * belong to the presenter's grid, not to this panel, and are positioned through a
 * TranslateTransform.
 */
#pragma warning disable
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using DevComponents.WPF.Controls;
namespace DevComponents.WPF.Controls
{
	[DesignTimeVisible(false)]
	public class ColumnsPresenterPanel : Canvas
	{
		/// <summary>
		/// Set only by Initialize, and most members read it without a null check, so layout and
		/// event handling depend on Initialize having run first.
		/// </summary>
		private ColumnsPresenter _ColumnsPresenter;
		/// <summary>
		/// Created lazily the first time a visible column is pinned to that side, and never removed
		/// afterwards, only collapsed. Its parent is a Grid, so this panel only measures it and
		/// moves it by transform.
		/// </summary>
		private PinnedColumnsSeparator _LeftPinSeparator;
		private PinnedColumnsSeparator _RightPinSeparator;
		internal PinnedColumnsSeparator LeftPinSeparator
		{
			get
			{
				return this._LeftPinSeparator;
			}
		}
		internal PinnedColumnsSeparator RightPinSeparator
		{
			get
			{
				return this._RightPinSeparator;
			}
		}
		/// <summary>
		/// Width reserved for the left separator, or 0 before one exists. A stale measure is
		/// refreshed on demand with unlimited space, so callers get a current width even between
		/// layout passes.
		/// </summary>
		internal double LeftPinSeparatorWidth
		{
			get
			{
				if (this._LeftPinSeparator != null)
				{
					if (!this._LeftPinSeparator.IsMeasureValid)
					{
						this._LeftPinSeparator.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
					}
					return this._LeftPinSeparator.DesiredSize.Width;
				}
				return 0.0;
			}
		}
		internal double RightPinSeparatorWidth
		{
			get
			{
				if (this._RightPinSeparator != null)
				{
					if (!this._RightPinSeparator.IsMeasureValid)
					{
						this._RightPinSeparator.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
					}
					return this._RightPinSeparator.DesiredSize.Width;
				}
				return 0.0;
			}
		}
		public ColumnsPresenterPanel()
		{
			// Unpinned columns shifted by scrolling can extend past the panel, and clipping keeps
			// them from drawing outside it.
			base.ClipToBounds = true;
		}
		internal void Initialize(ColumnsPresenter columnsPresenter)
		{
			this._ColumnsPresenter = columnsPresenter;
			// Without a scroll viewer, scroll changes never trigger a re-arrange, and arrange
			// treats the offset as 0.
			if (this._ColumnsPresenter.ColumnScroll != null)
			{
				this._ColumnsPresenter.ColumnScroll.ScrollChanged += new ScrollChangedEventHandler(this.HandleScrollChanged);
			}
			if (this._ColumnsPresenter.ColumnDefinitions != null)
			{
				// Passing null as the old collection only subscribes to the current one.
				this.NotifyColumnDefinitionsChanged(null, this._ColumnsPresenter.ColumnDefinitions);
			}
			// Runs after subscribing, so the separators match the pins that are set now.
			this.EnsureColumnPinSeparators();
		}
		protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
		{
			// alternationIndex wraps back to 0 at AlternationCount. With a count of 0 or 1, any
			// index left from before is cleared.
			int alternationIndex = 0;
			int alternationCount = (this._ColumnsPresenter.ColumnDefinitions != null) ? this._ColumnsPresenter.ColumnDefinitions.AlternationCount : 0;
			double desiredWidth = 0.0;
			double desiredHeight = 0.0;
			double headerHeight = 0.0;
			// Only presenters that are not collapsed count. A column with a fixed PixelWidth
			// contributes that width, and an auto or NaN column contributes its desired width.
			// Example: widths 100 and NaN (desired 60), plus a 4-wide left separator, give a
			// desired width of 164. The desired height is the tallest column.
			foreach (ColumnPresenter column in from c in base.InternalChildren.OfType<ColumnPresenter>()
			where c.Visibility != Visibility.Collapsed
			select c)
			{
				this.MeasureColumn(column, availableSize.Height);
				desiredHeight = Math.Max(column.DesiredSize.Height, desiredHeight);
				headerHeight = Math.Max(column.HeaderHeight, headerHeight);
				if (!double.IsNaN(column.ColumnDefinition.PixelWidth))
				{
					desiredWidth += column.ColumnDefinition.PixelWidth;
				}
				else
				{
					desiredWidth += column.DesiredSize.Width;
				}
				if (alternationCount > 1)
				{
					column.AlternationIndex = alternationIndex++;
					if (alternationIndex >= alternationCount)
					{
						alternationIndex = 0;
					}
				}
				else
				{
					column.ClearValue(ColumnPresenter.AlternationIndexProperty);
				}
			}
			// The tallest header among the measured columns is pushed to the presenter on every
			// measure pass.
			this._ColumnsPresenter.HeaderHeight = headerHeight;
			if (this._LeftPinSeparator != null)
			{
				// Both separators are measured and their widths added whether they are visible or
				// not. In WPF a collapsed element measures to zero, so a hidden separator adds
				// nothing.
				this._LeftPinSeparator.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
				desiredWidth += this._LeftPinSeparator.DesiredSize.Width;
			}
			if (this._RightPinSeparator != null)
			{
				this._RightPinSeparator.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
				desiredWidth += this._RightPinSeparator.DesiredSize.Width;
			}
			return new System.Windows.Size(desiredWidth, desiredHeight);
		}
		protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
		{
			// Filters on the definition's visibility. A presenter that is itself collapsed can
			// still be arranged here, and GetArrangeWidth gives it zero width.
			List<ColumnPresenter> visibleColumns = (from c in base.InternalChildren.OfType<ColumnPresenter>()
			where c.ColumnDefinition.Visibility != Visibility.Collapsed
			select c).ToList<ColumnPresenter>();
			// One rect is reused for all three groups. Its height is always the full final height,
			// and only X and Width change.
			System.Windows.Rect bounds = new System.Windows.Rect(0.0, 0.0, 0.0, finalSize.Height);
			double leftPinnedEdge = 0.0;
			double rightPinnedEdge = finalSize.Width;
			// double.MinValue marks that no right-pinned column has been seen yet. The viewport
			// width is queried once, only when a right-pinned column exists, and the unpinned
			// clipping test also relies on this marker.
			double viewportWidth = double.MinValue;
			// Right-pinned columns are walked in reverse so each one is placed leftwards from the
			// viewport's right edge, keeping their declared order left to right. After this loop
			// rightPinnedEdge holds the left edge of the right-pinned group.
			foreach (ColumnPresenter column in (from c in visibleColumns
			where c.ColumnDefinition.Pin == ColumnPin.Right
			select c).Reverse<ColumnPresenter>()) {
				// Pinned columns are never clipped. Clearing removes a clip left over from a time
				// when the column was unpinned.
				column.ClearValue(UIElement.ClipProperty);
				if (viewportWidth == double.MinValue) {
					viewportWidth = this.GetViewportWidthPixels();
					// Starts at the visible viewport width rather than finalSize.Width. Example:
					// viewport 500 and right-pinned widths 80 then 60 put the second column at 440
					// and the first at 360, so rightPinnedEdge becomes 360.
					bounds.X = viewportWidth;
				}
				bounds.Width = GetArrangeWidth(column);
				bounds.X -= bounds.Width;
				column.Arrange(bounds);
				rightPinnedEdge = bounds.X;
			}
			// The right separator is positioned only when at least one right-pinned column exists,
			// just left of that group. Continuing the example, a separator width of 4 puts it at
			// 356 and moves rightPinnedEdge to 356.
			if (viewportWidth != double.MinValue && this._RightPinSeparator != null) {
				bounds.Width = this._RightPinSeparator.DesiredSize.Width;
				bounds.X -= bounds.Width;
				// The separator lives in the presenter's grid and is left-aligned, so the
				// transform's X acts as its offset from the left of that cell.
				System.Windows.Media.TranslateTransform rightSeparatorTransform = this._RightPinSeparator.RenderTransform as System.Windows.Media.TranslateTransform;
				if (rightSeparatorTransform == null) {
					this._RightPinSeparator.RenderTransform = (rightSeparatorTransform = new System.Windows.Media.TranslateTransform());
				}
				rightSeparatorTransform.X = bounds.X;
				rightPinnedEdge = bounds.X;
			}
			// Left-pinned columns start at the panel's left edge and are placed left to right; leftPinnedEdge
			// ends at the right edge of the left group and its separator.
			bounds.X = 0.0;
			foreach (ColumnPresenter column in from c in visibleColumns
			where c.ColumnDefinition.Pin == ColumnPin.Left
			select c) {
				column.ClearValue(UIElement.ClipProperty);
				bounds.Width = GetArrangeWidth(column);
				column.Arrange(bounds);
				bounds.X += bounds.Width;
				leftPinnedEdge = bounds.X;
			}
			// This also runs when no column is pinned left. The separator then sits at 0, and
			// leftPinnedEdge grows only by its desired width.
			if (this._LeftPinSeparator != null) {
				bounds.Width = this._LeftPinSeparator.DesiredSize.Width;
				System.Windows.Media.TranslateTransform leftSeparatorTransform = this._LeftPinSeparator.RenderTransform as System.Windows.Media.TranslateTransform;
				if (leftSeparatorTransform == null) {
					this._LeftPinSeparator.RenderTransform = (leftSeparatorTransform = new System.Windows.Media.TranslateTransform());
				}
				leftSeparatorTransform.X = bounds.X;
				bounds.X += this._LeftPinSeparator.DesiredSize.Width;
				leftPinnedEdge = bounds.X;
			}
			// Unpinned columns start right after the left group and move left by the scroll
			// offset. Example: leftPinnedEdge 124 and offset 50 place the first unpinned column at
			// 74.
			double horizontalOffset = (this._ColumnsPresenter != null && this._ColumnsPresenter.ColumnScroll != null) ? this._ColumnsPresenter.ColumnScroll.HorizontalOffset : 0.0;
			bounds.X -= horizontalOffset;
			IEnumerable<ColumnPresenter> unpinnedColumns = from c in visibleColumns
			where c.ColumnDefinition.Pin == ColumnPin.NotPinned
			select c;
			if (rightPinnedEdge < finalSize.Width) {
				unpinnedColumns.LastOrDefault<ColumnPresenter>();
			}
			foreach (ColumnPresenter column in unpinnedColumns) {
				bounds.Width = this.GetArrangeWidth(column);
				// The clip is in the column's own coordinates and starts as the whole column, so
				// no clip is needed unless one of the tests below narrows it.
				System.Windows.Rect rect = new System.Windows.Rect(0.0, 0.0, bounds.Width, bounds.Height);
				// An unpinned column that runs past the left edge of the right-pinned group is
				// clipped at that edge. Example: rightPinnedEdge = 400, column at X = 350 with
				// width 100 gives a clip width of 50. When no column is pinned right,
				// viewportWidth is still the sentinel and this clip is skipped.
				if (rightPinnedEdge < viewportWidth && bounds.X + bounds.Width > rightPinnedEdge) {
					rect.Width = Math.Max(0.0, rightPinnedEdge - bounds.X);
				}
				// An unpinned column scrolled under the left-pinned group has its hidden part
				// clipped off. Example: leftPinnedEdge = 120, column at X = 80 gives clip X = 40,
				// measured within the column.
				if (leftPinnedEdge > 0.0 && bounds.X < leftPinnedEdge) {
					rect.X = leftPinnedEdge - bounds.Left;
				}
				// A column is clipped only when part of it is hidden. Otherwise any earlier clip
				// is cleared, so one does not linger after scrolling.
				if (rect.X > 0.0 || rect.Width < bounds.Width) {
					column.Clip = new System.Windows.Media.RectangleGeometry(rect);
				}
				else {
					column.ClearValue(UIElement.ClipProperty);
				}
				column.Arrange(bounds);
				bounds.X += bounds.Width;
			}
			// The full size offered is always kept, whatever width the columns add up to.
			return finalSize;
		}
		/// <summary>
		/// Detaches from the old collection before attaching to the new one, so a replaced
		/// collection no longer triggers layout here. Either argument may be null.
		/// </summary>
		internal void NotifyColumnDefinitionsChanged(ColumnDefinitionCollection oldDefinitions, ColumnDefinitionCollection newDefinitions)
		{
			if (oldDefinitions != null)
			{
				oldDefinitions.RenderDataInvalidated -= new ColumnRenderDataInvidatedEventHandler(this.HandleColumnDefinitionsRenderDataInvalidated);
				oldDefinitions.PropertyChanged -= new System.Windows.DependencyPropertyChangedEventHandler(this.HandleColumnDefinitionsPropertyChanged);
			}
			if (newDefinitions != null)
			{
				newDefinitions.RenderDataInvalidated += new ColumnRenderDataInvidatedEventHandler(this.HandleColumnDefinitionsRenderDataInvalidated);
				newDefinitions.PropertyChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.HandleColumnDefinitionsPropertyChanged);
			}
		}
		/// <summary>
		/// Uses the same width rule as measure, so arranged widths match what measure added up. A
		/// collapsed presenter takes no space.
		/// </summary>
		protected virtual double GetArrangeWidth(ColumnPresenter column)
		{
			if (column.Visibility == Visibility.Collapsed)
			{
				return 0.0;
			}
			if (!double.IsNaN(column.ColumnDefinition.PixelWidth))
			{
				return column.ColumnDefinition.PixelWidth;
			}
			return column.DesiredSize.Width;
		}
		/// <summary>
		/// A fixed-width column is measured at its PixelWidth. Auto-sizing or NaN-width columns get
		/// unlimited width so they report their natural size, and auto-sizing columns then pass
		/// that width to their definition.
		/// </summary>
		private void MeasureColumn(ColumnPresenter column, double measureHeight)
		{
			double width = column.ColumnDefinition.PixelWidth;
			bool isAutoSizing = column.ColumnDefinition.IsAutoSizing;
			double measureWidth = (!isAutoSizing && !double.IsNaN(width)) ? width : double.PositiveInfinity;
			column.Measure(new System.Windows.Size(measureWidth, measureHeight));
			if (!isAutoSizing)
			{
				return;
			}
			column.ColumnDefinition.RegisterWidthForAutoSize(column.DesiredSize.Width, false);
		}
		/// <summary>
		/// Prefers the AvailableHeight of the owning control's items panel. It falls back to the
		/// scroll viewer's usable height when that is missing or 0.
		/// </summary>
		private double GetViewportHeightPixels()
		{
			double height = 0.0;
			AdvTabularControl visualParent = this.GetVisualParent<AdvTabularControl>(null, true);
			if (visualParent != null)
			{
				AdvTabularControlPanel advTabularControlPanel = visualParent.ItemsHost as AdvTabularControlPanel;
				if (advTabularControlPanel != null)
				{
					height = advTabularControlPanel.AvailableHeight;
				}
			}
			if (height == 0.0)
			{
				height = this._ColumnsPresenter.ColumnScroll.UsableActualHeight();
			}
			return height;
		}
		/// <summary>
		/// When the owner's items host is an AdvTabularControlPanel, the host's available width is
		/// mapped into this panel's coordinates, and the panel's offset is taken off. Example: if
		/// the mapped rect starts at X 30 with AvailableWidth 600 and no scaling, the result is
		/// 570.
		/// </summary>
		private double GetViewportWidthPixels()
		{
			double width = 0.0;
			AdvTabularControl advTabularControl = this._ColumnsPresenter.ColumnsOwner as AdvTabularControl;
			if (advTabularControl != null)
			{
				AdvTabularControlPanel advTabularControlPanel = advTabularControl.ItemsHost as AdvTabularControlPanel;
				if (advTabularControlPanel != null)
				{
					System.Windows.Rect rect = base.TransformToVisual(advTabularControlPanel).TransformBounds(new System.Windows.Rect(0.0, 0.0, advTabularControlPanel.AvailableWidth, 20.0));
					return rect.Width - rect.X;
				}
			}
			// Fallback path: the scroll viewer's usable width, reduced by the row header width
			// when the owner is an AdvGrid.
			if (width == 0.0 || double.IsNaN(width))
			{
				width = this._ColumnsPresenter.ColumnScroll.UsableActualWidth();
			}
			AdvGrid advGrid = advTabularControl as AdvGrid;
			if (advGrid != null)
			{
				width -= advGrid.RowHeaderWidth;
			}
			return width;
		}
		/// <summary>
		/// Ignored until the panel is loaded. A visibility or pin change can add or remove a pinned
		/// group, so the separators are updated before the remeasure; any other reason only
		/// remeasures.
		/// </summary>
		private void HandleColumnDefinitionsRenderDataInvalidated(object sender, ColumnRenderDataInvidatedEventArgs e)
		{
			if (!base.IsLoaded)
			{
				return;
			}
			if (e.Reason == ColumnRenderDataInvlidatedReason.ColumnVisibility || e.Reason == ColumnRenderDataInvlidatedReason.ColumnPinChanged)
			{
				this.EnsureColumnPinSeparators();
			}
			base.InvalidateMeasure();
		}
		/// <summary>
		/// Only AlternationCount matters here, because measure is where the alternation indexes are
		/// assigned.
		/// </summary>
		private void HandleColumnDefinitionsPropertyChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (e.Property == ColumnDefinitionCollection.AlternationCountProperty)
			{
				base.InvalidateMeasure();
			}
		}
		/// <summary>
		/// ScrollChanged bubbles up from nested scroll viewers, so only events raised by the column
		/// scroll viewer itself are handled. Only horizontal changes move columns, so arrange is
		/// rerun without a new measure.
		/// </summary>
		private void HandleScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
		{
			if (e.OriginalSource == this._ColumnsPresenter.ColumnScroll && (e.HorizontalChange != 0.0 || e.ViewportWidthChange != 0.0 || e.ExtentWidthChange != 0.0))
			{
				base.InvalidateArrange();
			}
		}
		/// <summary>
		/// Does nothing before Initialize or without definitions. When the owner shows separators,
		/// every definition's grid line visibility follows ShowGridLines, and each side's separator
		/// is shown only while a visible column is pinned there. Otherwise both separators are
		/// hidden.
		/// </summary>
		private void EnsureColumnPinSeparators()
		{
			if (this._ColumnsPresenter == null || this._ColumnsPresenter.ColumnDefinitions == null)
			{
				return;
			}
			if (this._ColumnsPresenter.ColumnsOwner != null && this._ColumnsPresenter.ColumnsOwner.ShowPinnedColumnOrRowSeparator)
			{
				Visibility visibility = this._ColumnsPresenter.ColumnDefinitions.ShowGridLines ? Visibility.Visible : Visibility.Collapsed;
				foreach (ColumnDefinition current in this._ColumnsPresenter.ColumnDefinitions)
				{
					current.GridLineVisibility = visibility;
				}
				IEnumerable<ColumnDefinition> leftPinnedColumns = from c in this._ColumnsPresenter.ColumnDefinitions
				where c.Pin == ColumnPin.Left && c.Visibility != Visibility.Collapsed
				select c;
				IEnumerable<ColumnDefinition> rightPinnedColumns = from c in this._ColumnsPresenter.ColumnDefinitions
				where c.Pin == ColumnPin.Right && c.Visibility != Visibility.Collapsed
				select c;
				bool hasLeftPinned = leftPinnedColumns.HasItems();
				bool hasRightPinned = rightPinnedColumns.HasItems();
				if (hasLeftPinned)
				{
					if (this._LeftPinSeparator == null)
					{
						this._LeftPinSeparator = this.GetPinnedColumnsSeparator(ColumnPin.Left);
					}
					this._LeftPinSeparator.Visibility = Visibility.Visible;
					// The adjacent column is the one next to the separator: the last left-pinned
					// column, or the first right-pinned one at the next step.
					this._LeftPinSeparator.AdjacentPinnedColumn = leftPinnedColumns.LastOrDefault<ColumnDefinition>();
				}
				else if (this._LeftPinSeparator != null)
				{
					this._LeftPinSeparator.Visibility = Visibility.Collapsed;
				}
				if (hasRightPinned)
				{
					if (this._RightPinSeparator == null)
					{
						this._RightPinSeparator = this.GetPinnedColumnsSeparator(ColumnPin.Right);
					}
					this._RightPinSeparator.Visibility = Visibility.Visible;
					this._RightPinSeparator.AdjacentPinnedColumn = rightPinnedColumns.FirstOrDefault<ColumnDefinition>();
					return;
				}
				if (this._RightPinSeparator != null)
				{
					this._RightPinSeparator.Visibility = Visibility.Collapsed;
					return;
				}
			}
			else
			{
				if (this._RightPinSeparator != null)
				{
					this._RightPinSeparator.Visibility = Visibility.Collapsed;
				}
				if (this._LeftPinSeparator != null)
				{
					this._LeftPinSeparator.Visibility = Visibility.Collapsed;
				}
			}
		}
		/// <summary>
		/// Copies the presenter's row, column and spans so the separator covers the same grid cell.
		/// Left alignment lets the arrange transform set its X, and it is added to the presenter's
		/// parent Grid or, failing that, to the first Grid inside the presenter.
		/// </summary>
		private PinnedColumnsSeparator GetPinnedColumnsSeparator(ColumnPin pin)
		{
			PinnedColumnsSeparator pinnedColumnsSeparator = new PinnedColumnsSeparator
			{
				Pin = pin,
				HorizontalAlignment = System.Windows.HorizontalAlignment.Left
			};
			System.Windows.Controls.Grid.SetColumn(pinnedColumnsSeparator, System.Windows.Controls.Grid.GetColumn(this._ColumnsPresenter));
			System.Windows.Controls.Grid.SetRow(pinnedColumnsSeparator, System.Windows.Controls.Grid.GetRow(this._ColumnsPresenter));
			System.Windows.Controls.Grid.SetColumnSpan(pinnedColumnsSeparator, System.Windows.Controls.Grid.GetColumnSpan(this._ColumnsPresenter));
			System.Windows.Controls.Grid.SetRowSpan(pinnedColumnsSeparator, System.Windows.Controls.Grid.GetRowSpan(this._ColumnsPresenter));
			// Without a ScrollViewer no margin binding is made, and the separator keeps its
			// default margin.
			if (this._ColumnsPresenter.ColumnsOwner.ScrollViewer != null)
			{
				// The binding hands this panel to the converter as its parameter, so the converter
				// can find the owner's horizontal scroll bar.
				pinnedColumnsSeparator.Bind(FrameworkElement.MarginProperty, this._ColumnsPresenter.ColumnsOwner.ScrollViewer, ScrollViewer.ComputedHorizontalScrollBarVisibilityProperty, System.Windows.Data.BindingMode.OneWay, ValueConverterBase<ColumnsPresenterPanel.ColumnsPresenterHeightConverter>.Default, this, System.Windows.Data.UpdateSourceTrigger.Default, false, false, false, null);
			}
			System.Windows.Controls.Grid grid = System.Windows.Media.VisualTreeHelper.GetParent(this._ColumnsPresenter) as System.Windows.Controls.Grid;
			if (grid == null)
			{
				grid = this._ColumnsPresenter.GetFirstDescendent<System.Windows.Controls.Grid>(null);
			}
			grid.Children.Add(pinnedColumnsSeparator);
			return pinnedColumnsSeparator;
		}
		/// <summary>
		/// Turns the horizontal scroll bar's computed visibility into a bottom margin equal to the
		/// bar's rendered height, so the separator ends above the bar. A collapsed bar gives a zero
		/// margin.
		/// </summary>
		private class ColumnsPresenterHeightConverter : ValueConverterBase<ColumnsPresenterPanel.ColumnsPresenterHeightConverter>
		{
			public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				System.Windows.Visibility visibility = (System.Windows.Visibility)value;
				if (visibility == Visibility.Collapsed)
				{
					return default(Thickness);
				}
				ColumnsPresenterPanel panel = (ColumnsPresenterPanel)parameter;
				ScrollBar horizontalScrollBar = panel._ColumnsPresenter.ColumnsOwner.ScrollViewer.GetFirstDescendent<ScrollBar>((ScrollBar sb) => sb.Orientation == Orientation.Horizontal);
				if (horizontalScrollBar != null && horizontalScrollBar.IsLoaded)
				{
					return new Thickness(0.0, 0.0, 0.0, horizontalScrollBar.RenderSize.Height);
				}
				// The bar may not be found or loaded yet. A zero margin is returned for now, and a
				// retry is queued at ContextIdle priority, after pending layout work.
				panel.Dispatcher.BeginInvoke(new Action<ColumnsPresenterPanel>(EnsurePinnedColumnsSeparatorMargin), System.Windows.Threading.DispatcherPriority.ContextIdle, new object[]
				{
					panel
				});
				return default(Thickness);
			}
			/// <summary>
			/// The retry sets the margin only if the bar is loaded by then; otherwise it leaves the
			/// zero margin.
			/// </summary>
			private static void EnsurePinnedColumnsSeparatorMargin(ColumnsPresenterPanel panel)
			{
				ScrollBar horizontalScrollBar = panel._ColumnsPresenter.ColumnsOwner.ScrollViewer.GetFirstDescendent<ScrollBar>((ScrollBar sb) => sb.Orientation == Orientation.Horizontal);
				if (horizontalScrollBar != null && horizontalScrollBar.IsLoaded)
				{
					if (panel.LeftPinSeparator != null)
					{
						// SetCurrentValue keeps the Margin binding in place, so later visibility
						// changes still go through the converter.
						panel.LeftPinSeparator.SetCurrentValue(FrameworkElement.MarginProperty, new Thickness(0.0, 0.0, 0.0, horizontalScrollBar.RenderSize.Height));
					}
					if (panel.RightPinSeparator != null)
					{
						panel.RightPinSeparator.SetCurrentValue(FrameworkElement.MarginProperty, new Thickness(0.0, 0.0, 0.0, horizontalScrollBar.RenderSize.Height));
					}
				}
			}
		}
	}
}
