/*
 * A grid row's header control. It sizes itself to the grid's shared row header width, turns mouse
 * presses and drags into row selection, and resizes either the row height or the header width from
 * thumbs in its template. Row comes from the visual parent when the template is applied, and most
 * handlers read Row, ParentTable or ParentGrid without a null check, so they depend on that lookup
 * succeeding. Visual state is kept in three groups: common (mouse and enabled), selection (pushed
 * in through GoToSelectionState) and focus (driven by the row's keyboard focus). Common and
 * selection changes also recompute Foreground.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

namespace DevComponents.WPF.Controls
{
	/// <summary>
	/// Provides the default UI for an AdvGridRow's RowHeader
	/// </summary>
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates"), TemplateVisualState(Name = "Highlighted", GroupName = "CommonStates"), TemplateVisualState(Name = "Selected", GroupName = "SelectionStates"), TemplateVisualState(Name = "CellSelectedInactive", GroupName = "SelectionStates"), TemplateVisualState(Name = "Disabled", GroupName = "CommonStates"), TemplateVisualState(Name = "CellSelectedWithin", GroupName = "SelectionStates"), TemplateVisualState(Name = "SelectedInactive", GroupName = "SelectionStates"), TemplateVisualState(Name = "RowFocused", GroupName = "FocusStates"), TemplateVisualState(Name = "Unselected", GroupName = "SelectionStates"), TemplateVisualState(Name = "RowUnfocused", GroupName = "FocusStates")]
	[DesignTimeVisible(false)]
	public class AdvGridRowHeader : ContentControl
	{
		static AdvGridRowHeader()
		{
			// Makes the theme style keyed on this type supply the default template.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvGridRowHeader), new FrameworkPropertyMetadata(typeof(AdvGridRowHeader)));
		}


		/// <summary>
		/// Template part named "Presenter"; it stays null when the template has no such element.
		/// </summary>
		private FrameworkElement _Presenter;

		/// <summary>
		/// Either assigned from outside or found as the nearest AdvGridRow ancestor in
		/// OnApplyTemplate.
		/// </summary>
		internal AdvGridRow Row { get; set; }

		public AdvGridRowHeader()
			: base()
		{
			// Catches DragDelta bubbling up from any Thumb in the template, so the height thumb
			// and the width thumb share one handler.
			AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(HandleThumbDragDelta));
		}

		protected override Size MeasureOverride(Size constraint)
		{
			Size desiredSize = base.MeasureOverride(constraint);

			// Register grid's actual used width
			if (desiredSize.Width > this.Row.ParentGrid.RowHeaderWidth && this.Row.ParentGrid.AutoSetRowHeaderWidth == true)
				this.Row.ParentGrid.RegisterRowHeaderWidth(desiredSize.Width);
			else
				desiredSize.Width = this.Row.ParentGrid.RowHeaderWidth;

			return desiredSize;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_Presenter = GetTemplateChild("Presenter") as FrameworkElement;

			if (this.Row == null)
			{
				this.Row = this.GetVisualParent<AdvGridRow>();
				if (this.Row == null)
					return;
			}

			// MinWidth follows the header corner's MinWidth only when no value has been set here,
			// so an explicit MinWidth takes priority.
			if (DependencyExtensions.IsUnsetValue(FrameworkElement.MinWidthProperty, this, true) && this.Row.ParentGrid.HeaderCorner != null)
			{
				this.Bind(FrameworkElement.MinWidthProperty, this.Row.ParentGrid.HeaderCorner, "MinWidth");
			}
			this.Row.IsKeyboardFocusWithinChanged += (sender, e) =>
				{
					// RowFocused needs both keyboard focus inside the row and the row's item being
					// the table's active item; anything else is RowUnfocused.
					if (this.Row.IsKeyboardFocusWithin == true && this.Row.Item == this.Row.ParentTable.ActiveItem)
						VisualStateManager.GoToState(this, "RowFocused", true);
					else
						VisualStateManager.GoToState(this, "RowUnfocused", true);
				};
		}

		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseRightButtonDown(e);

			// With MouseSelectMode None, right clicks never select; left clicks are only blocked
			// by the Right mode.
			if (this.Row.ParentTable.MouseSelectMode==MouseSelectMode.None) 
			    return; 

			if (this.CanSelectRow)
			{
				this.Row.DoSelect();
				this.Row.Focus();
			}

			this.GoToCommonState();
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			if (this.Row.ParentTable.MouseSelectMode == MouseSelectMode.Right)
				return;

			if (this.CanSelectRow)
			{
				this.Row.DoSelect();
				this.Row.Focus();
				// The capture keeps mouse moves arriving here while the pointer drags over other
				// rows, which OnMouseMove uses for extended selection. There is no capture when
				// the table is flagged as a drag source.
				if (this.Row.ParentTable.SelectionMode != SelectionMode.None && DragDrop.GetIsDragSource(this.Row.ParentTable) == false)
					this.CaptureMouse();
			}

			this.GoToCommonState();
		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);

			this.GoToCommonState();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (this.Row.ParentTable.SelectionMode != SelectionMode.None && this.IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed)
			{
				Point ptCurrent = e.GetPosition(this.Row.ParentTable);
				// Fixes X near the left edge so that only the pointer's vertical position decides
				// which row is hit.
				ptCurrent.X = 2;
				AdvGridRow r = this.Row.ParentTable.HitTestForOne<AdvGridRow>(ptCurrent);

				if (r != null && r != this.Row)
				{
					// A drag extends the selection only when it started on a row that is already
					// selected.
					if (this.Row.IsSelected == true)
					{
						// Always use do extended select because it has different normal functionality then single click select
						this.Row.ParentTable.DoExtendedSelection(r);
						e.Handled = true;
						return;
					}
				}
			}
			else
			{
				// The base handler runs only when no captured left-button drag is in progress.
				base.OnMouseMove(e);
			}
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			// Ends the capture taken in OnMouseLeftButtonDown.
			this.ReleaseMouseCapture();
			this.GoToCommonState();

			base.OnMouseUp(e);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			this.GoToCommonState();

			base.OnMouseLeave(e);
		}

		internal void GoToSelectionState(AdvRowControl.RowSelectionState state)
		{
			if (this.Row == null) // we have sometimes get null pointer here
				return;

			// Cell-within states fall back to Unselected unless the grid asks for the row header
			// to be highlighted.
			if (state == AdvRowControl.RowSelectionState.CellSelectedWithin || state == AdvRowControl.RowSelectionState.CellSelectedWithinInactive)
			{
				if (!this.Row.ParentGrid.HighlightSelectedCellRowHeader)
					state = AdvRowControl.RowSelectionState.Unselected;
			}

			// Uses the enum member's name as the visual state name, so these names must match the
			// states in the template.
			VisualStateManager.GoToState(this, Enum.GetName(typeof(AdvRowControl.RowSelectionState), state), true);
			this.UpdateForeground(this.GetCommonState(), state);
		}

		private void HandleThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			Thumb thumb = (Thumb)e.OriginalSource;

			// The thumb's stretch direction tells the two thumbs apart. For example, a
			// horizontally stretched thumb dragged by -10 on a 22-high row with MinHeight 16 sets
			// the height to 16.
			if (e.VerticalChange != 0 && thumb.HorizontalAlignment == HorizontalAlignment.Stretch)
			{
				// Height of Row being changed
				this.Row.UserSetHeight(Math.Max(this.MinHeight, this.ActualHeight + e.VerticalChange));
			}
			else if (e.HorizontalChange != 0 && thumb.VerticalAlignment == VerticalAlignment.Stretch)
			{
				// Width of rowheader being changed. This is from thumb on the right
				AdvGrid grid = (AdvGrid)this.Row.ParentTable;
				// Switching auto sizing off stops MeasureOverride from widening the header back to
				// fit its content after a manual resize.
				grid.AutoSetRowHeaderWidth = false;
				grid.RowHeaderWidth = Math.Max(this.MinWidth, grid.RowHeaderWidth + e.HorizontalChange);
			}
		}

		/// <summary>
		/// Disabled takes priority over Highlighted, and hover highlights only when a header click
		/// can select the row.
		/// </summary>
		private string GetCommonState()
		{
			string stateName = "Normal";
			if (!this.IsEnabled)
				stateName = "Disabled";
			else if (this.IsMouseOver == true && this.CanSelectRow == true)
				stateName = "Highlighted";
			return stateName;
		}

		private void GoToCommonState()
		{
			string commonState = this.GetCommonState();
			VisualStateManager.GoToState(this, commonState, true);
			this.UpdateForeground(commonState, this.Row.GetSelectionState());
		}

		/// <summary>
		/// Unlisted combinations, such as Disabled or Unselected, keep the cleared value, so
		/// Foreground comes from the style or inheritance.
		/// </summary>
		private void UpdateForeground(string commonState, AdvRowControl.RowSelectionState selectionState)
		{
			// Clear any local values
			this.ClearValue(Control.ForegroundProperty);

			if (commonState == "Highlighted")
			{
				// Highlight/focus always alwayws wins!
				this.SetResourceReference(Control.ForegroundProperty, AdvGridRow.HighlightHeaderForegroundKey);
			}
			else if (commonState == "Normal")
			{
				if (selectionState == AdvRowControl.RowSelectionState.Selected || selectionState == AdvRowControl.RowSelectionState.AllColumnsSelected)
				{
					this.SetResourceReference(Control.ForegroundProperty, AdvGridRow.RowSelectedHeaderForegroundKey);
				}
				else if (selectionState == AdvRowControl.RowSelectionState.CellSelectedWithin)
				{
					this.SetResourceReference(Control.ForegroundProperty, AdvGridRow.CellSelectedHeaderForegroundKey);
				}
				else
				{
					if (selectionState == AdvRowControl.RowSelectionState.SelectedInactive || selectionState == AdvRowControl.RowSelectionState.AllColumnsSelectedInactive || selectionState == AdvRowControl.RowSelectionState.CellSelectedWithinInactive)
					{
						this.SetResourceReference(Control.ForegroundProperty, AdvGridRow.SelectedInactiveForegroundKey);
					}
				}
			}
		}

		private bool CanSelectRow
		{
			get
			{
				AdvGridSelectionUnit unit = ((AdvGrid)this.Row.ParentTable).SelectionUnit;
				// Header clicks select the row only when the selection unit is CellOrRowHeader or
				// Row.
				return unit == AdvGridSelectionUnit.CellOrRowHeader || unit == AdvGridSelectionUnit.Row;
			}
		}
	}
}
