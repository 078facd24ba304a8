using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Implements cell in the AdvGrid control.
    /// </summary>
    public class AdvGridCell : AdvCellControl
    {

        #region Resource Keys

        /// <summary>
        /// Gets the ResourceKey for Padding
        /// </summary>
        public static readonly ComponentResourceKey PaddingKey = new ComponentResourceKey(typeof (AdvGridCell), "PaddingKey");

        /// <summary>
        /// Gets the ResourceKey for Foreground
        /// </summary>
        public static readonly ComponentResourceKey ForegroundKey = new ComponentResourceKey(typeof (AdvGridCell), "ForegroundKey");

        /// <summary>
        /// Gets the ResourceKey for IsSelectedBorderBrush
        /// </summary>
        public static readonly ComponentResourceKey IsSelectedBorderBrushKey = new ComponentResourceKey(typeof (AdvGridCell), "IsSelectedBorderBrushKey");

        /// <summary>
        /// Gets the ResourceKey for IsSelectedBackground
        /// </summary>
        public static readonly ComponentResourceKey IsSelectedBackgroundKey = new ComponentResourceKey(typeof (AdvGridCell), "IsSelectedBackgroundKey");

        /// <summary>
        /// Gets the ResourceKey for IsHighlightedBorderBrush
        /// </summary>
        public static readonly ComponentResourceKey IsHighlightedBorderBrushKey = new ComponentResourceKey(typeof (AdvGridCell), "IsHighlightedBorderBrushKey");

        /// <summary>
        /// Gets the ResourceKey for IsHighlightedBackground
        /// </summary>
        public static readonly ComponentResourceKey IsHighlightedBackgroundKey = new ComponentResourceKey(typeof (AdvGridCell), "IsHighlightedBackgroundKey");

        /// <summary>
        /// Gets the ResourceKey for SelectedInactiveBackground
        /// </summary>
        public static readonly ComponentResourceKey SelectedInactiveBackgroundKey = new ComponentResourceKey(typeof (AdvGridCell), "SelectedInactiveBackgroundKey");

        /// <summary>
        /// Gets the ResourceKey for SelectedInactiveBorderBrush
        /// </summary>
        public static readonly ComponentResourceKey SelectedInactiveBorderBrushKey = new ComponentResourceKey(typeof (AdvGridCell), "InactiveSelectionBoxBorderBrushKey");

        /// <summary>
        /// Gets the ResourceKey for ErrorTemplate
        /// </summary>
        public static readonly ComponentResourceKey ErrorTemplateKey = new ComponentResourceKey(typeof (AdvGridCell), "ErrorTemplateKey");

        #endregion

        #region Internal Properties

        /// <summary>
        /// Offset in pixels that the grouping indent takes from the first cell of a grouped row.
        /// AdvGridCellPanel sets it while measuring and clears it for every other cell, so it only
        /// ever holds a value on that one cell.
        /// </summary>
        internal static readonly DependencyProperty InnerOffsetWidthProperty = DependencyProperty.Register("InnerOffsetWidth", typeof (double), typeof (AdvGridCell), new UIPropertyMetadata(0.0));

        internal double InnerOffsetWidth
        {
            get { return (double) GetValue(InnerOffsetWidthProperty); }
            // SetCurrentValue keeps any binding or style setter on the property, which a plain
            // SetValue would overwrite.
            set { this.SetCurrentValue(InnerOffsetWidthProperty, value); }
        }
        #endregion

        static AdvGridCell()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvGridCell), new FrameworkPropertyMetadata(typeof(AdvGridCell)));
            // Grid cells start editing on a double click or on a key press unless a style or the
            // caller sets another mode.
            AdvCellControl.BeginEditTriggerModeProperty.OverrideMetadata(typeof(AdvGridCell), new FrameworkPropertyMetadata(BeginEditTriggerMode.DoubleClickOrKeyDown));
        }

        /// <summary>
        /// Returns true if cell is semantically selectable.
        /// </summary>
        protected override bool IsSelectableInternal
        {
            get
            {
                if (ParentRow != null)
                {
                    // The cast assumes the parent table is always an AdvGrid. Any other table type
                    // throws InvalidCastException here.
                    var selectUnit = ((AdvGrid)this.ParentRow.ParentTable).SelectionUnit;
                    // When the grid selects whole rows, or nothing at all, a single cell can never
                    // be selected on its own.
                    if (selectUnit == AdvGridSelectionUnit.Row || selectUnit == AdvGridSelectionUnit.None)
                        return false;
                }
                // A cell with no parent row yet, and a grid using cell selection, both fall back
                // to the base rule.
                return base.IsSelectableInternal;
            }
        }
    }
}
