using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// A draggable divider that resizes the pinned row next to it; the drag comes from a Thumb
    /// inside the template.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class PinnedRowsSeparator : Control
    {
        /// <summary>
        /// Gets the resource key for background.
        /// </summary>
        public static readonly ComponentResourceKey BackgroundKey = new ComponentResourceKey(typeof(PinnedRowsSeparator), "BackgroundKey");

        /// <summary>
        /// Gets the resource key for border brush.
        /// </summary>
        public static readonly ComponentResourceKey BorderBrushKey = new ComponentResourceKey(typeof(PinnedRowsSeparator), "BorderBrushKey");

        /// <summary>
        /// Gets the resource key for border thickness.
        /// </summary>
        public static readonly ComponentResourceKey BorderThicknessKey = new ComponentResourceKey(typeof(PinnedRowsSeparator), "BorderThicknessKey");

        private AdvRowControl _AdjacentPinnedRow;

        /// <summary>
        /// Identifies the Pin dependency property.
        /// </summary>
        public static readonly DependencyProperty PinProperty = DependencyProperty.Register("Pin", typeof(RowPin), typeof(PinnedRowsSeparator), new UIPropertyMetadata(RowPin.Top));

        /// <summary>
        /// Identifies the IsResizeEnabled dependency property.
        /// </summary>
        internal static readonly DependencyProperty IsResizeEnabledProperty = DependencyProperty.Register("IsResizeEnabled", typeof(bool), typeof(PinnedRowsSeparator), new UIPropertyMetadata(false));

        static PinnedRowsSeparator()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PinnedRowsSeparator), new FrameworkPropertyMetadata(typeof(PinnedRowsSeparator)));
        }

        /// <summary>
        /// Initializes a new instance of the PinnedRowsSeparator class.
        /// </summary>
        public PinnedRowsSeparator()
        {
            // Thumb drag events bubble up from the template, so one handler here catches any thumb
            // inside it.
            AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(HandleThumbDragDelta));
        }

        internal AdvRowControl AdjacentPinnedRow
        {
            get { return _AdjacentPinnedRow; }
            set
            {
                if (_AdjacentPinnedRow != value)
                {
                    _AdjacentPinnedRow = value;
                    if (_AdjacentPinnedRow != null)
                    {
                        // Clears a locally set false before binding, since a local value would
                        // otherwise take precedence over the binding. A locked height disables the
                        // resize.
                        ClearValue(PinnedRowsSeparator.IsResizeEnabledProperty);
                        this.Bind(PinnedRowsSeparator.IsResizeEnabledProperty, _AdjacentPinnedRow, AdvGridRow.LockHeightProperty, System.Windows.Data.BindingMode.OneWay,
                            InvertedBoolConverter.Default);
                    }
                    else
                    {
                        IsResizeEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the pinning for the row.
        /// </summary>
        public RowPin Pin
        {
            get { return (RowPin)GetValue(PinProperty); }
            set { this.SetCurrentValue(PinProperty, value); }
        }

        internal bool IsResizeEnabled
        {
            get { return (bool)GetValue(IsResizeEnabledProperty); }
            set { this.SetCurrentValue(IsResizeEnabledProperty, value); }
        }

        private void HandleThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (AdjacentPinnedRow == null) return;

            var heightChange = e.VerticalChange;
            // For a bottom pinned row, dragging up makes the row taller, so the sign of the drag
            // is reversed.
            if (Pin == RowPin.Bottom) heightChange = -heightChange;

            if (heightChange > 0 && AdjacentPinnedRow.ActualHeight > 0)
            {
                // Don't allow pinned row height to grow such that we gobble up the unpinned row
                var itemContainerManager = AdjacentPinnedRow.ParentTable.ItemContainerManager as TabularControlItemContainerManager;
                if (itemContainerManager != null)
                {
                    var availableHeight = itemContainerManager.GetAvailableHeight();
                    // Growth is capped at the height still free for unpinned rows; with 30 free
                    // and a drag of 50 the row grows by 30.
                    if (availableHeight - heightChange < 0)
                    {
                        heightChange = availableHeight;
                    }
                }
            }

            // The row never shrinks below its MinHeight however far the drag goes.
            var height = Math.Max(AdjacentPinnedRow.MinHeight, AdjacentPinnedRow.ActualHeight + heightChange);
            AdjacentPinnedRow.UserSetHeight(height);
        }

        private class InvertedBoolConverter : ValueConverterBase<PinnedRowsSeparator.InvertedBoolConverter>
        {
            public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return !(bool)value;
            }
        }
    }
}
