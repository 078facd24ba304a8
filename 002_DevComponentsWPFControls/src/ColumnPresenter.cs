/*
 * Draws one column of a tabular control from the ColumnDefinition in its DataContext, and turns
 * header clicks, resize-thumb drags and changes to pinning or selection into changes on that
 * definition and its sibling columns. Once the template is applied, SetPropertiesFromDefinition
 * binds selection, pin, visibility and appearance properties to the definition. Change callbacks
 * on those shared properties then drive the visual states of both the presenter and its
 * ColumnHeader. The containing ColumnsPresenter is expected to set ParentColumns before the
 * template is applied. If ParentColumns is null at that point, header clicks and owner activation
 * are not hooked up, because both reach the owner and sibling presenters through it. The selection
 * look also depends on whether the owning AdvTabularControl is active, which is followed through
 * its IsActiveChanged event.
 */
namespace DevComponents.WPF.Controls
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;

    #region Documentation Tags

    /// <summary>
    /// Represents the visual display of a DefinitionColumn
    /// </summary>

    #endregion
    [TemplatePart(Name = "Header", Type = typeof(Button))]
    [TemplatePart(Name = "ResizeThumb", Type = typeof(Thumb))]
    [DesignTimeVisible(false)]
    public class ColumnPresenter : Control
    {
        #region Private Variables

        /// <summary>
        /// Template part named Header, kept only when it is a ColumnHeader and null otherwise, so
        /// every use checks it first; it gets the same selection and pin states as this presenter.
        /// </summary>
        private ColumnHeader _Header;
        /// <summary>
        /// Control whose IsActiveChanged is followed: the owning AdvTabularControl, or the
        /// ParentTable of an owning AdvTreeNode. It is null when neither is found, which makes
        /// ListenToOwnerIsActive do nothing.
        /// </summary>
        private AdvTabularControl _ActiveStateOwner;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the <see cref="ColumnPresenter">ColumnPresenter</see> class.
        /// </summary>
        static ColumnPresenter()
        {
            // Makes the theme style keyed on this type the default, so the Header part and the
            // resize thumbs come from that template unless another style replaces it.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ColumnPresenter),
                new FrameworkPropertyMetadata(typeof(ColumnPresenter)));
        }

        /// <summary>
        /// The owner's activation is followed only while the presenter is in the tree, so the owner
        /// does not keep discarded presenters.
        /// </summary>
        public ColumnPresenter()
        {
            // ListenToOwnerIsActive detaches before it attaches, so a Loaded that arrives after
            // OnApplyTemplate has already subscribed does not add a second handler.
            Loaded += (s, e) => ListenToOwnerIsActive(true);
            Unloaded += (s, e) => ListenToOwnerIsActive(false);
        }

        #endregion

        #region Enumerations

        /// <summary>
        /// Selection look of the column. GoToSelectionState uses each member's name as a visual
        /// state name, so renaming a member needs the same change in the templates.
        /// </summary>
        internal enum SelectionState
        {
            Unselected = 0,
            ColumnSelected = 1,
            /// <summary>
            /// Used for a selected column, or one holding selected cells, while the owner is
            /// inactive and selection-focus aware.
            /// </summary>
            SelectedInactive = 2,
            CellSelectedWithin = 3
        }

        #endregion

        #region ComponentResourceKeys

        /// <summary>
        /// Identifies the HeaderHighlightBorderThickness ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey HeaderHighlightBorderThicknessKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "HeaderHighlightBorderThicknessKey");

        /// <summary>
        /// Identifies the HeaderForeground ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey HeaderForegroundKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "HeaderForegroundKey");

        /// <summary>
        /// Identifies the ColumnSortGlyphStyle ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey ColumnSortGlyphStyleKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "ColumnSortGlyphStyleKey");

        /// <summary>
        /// Identifies the HeaderSelectHighlightForeground ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey HeaderSelectHighlightForegroundKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "HeaderSelectHighlightForegroundKey");

        /// <summary>
        /// Identifies the HeaderSelectHighlightBackground ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey HeaderSelectHighlightBackgroundKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "HeaderSelectHighlightBackgroundKey");

        /// <summary>
        /// Identifies the HeaderSelectHighlightBorderBrush ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey HeaderSelectHighlightBorderBrushKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "HeaderSelectHighlightBorderBrushKey");

        /// <summary>
        /// Identifies the HeaderHighlightForeground ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey HeaderHighlightForegroundKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "HeaderHighlightForegroundKey");

        /// <summary>
        /// Identifies the HeaderHighlightBackground ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey HeaderHighlightBackgroundKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "HeaderHighlightBackgroundKey");

        /// <summary>
        /// Identifies the HeaderHighlightBorderBrush ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey HeaderHighlightBorderBrushKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "HeaderHighlightBorderBrushKey");

        /// <summary>
        /// Identifies the HeaderPressedForeground ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey HeaderPressedForegroundKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "HeaderPressedForegroundKey");

        /// <summary>
        /// Identifies the HeaderPressedBackground ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey HeaderPressedBackgroundKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "HeaderPressedBackgroundKey");

        /// <summary>
        /// Identifies the HeaderPressedBorderBrush ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey HeaderPressedBorderBrushKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "HeaderPressedBorderBrushKey");

        /// <summary>
        /// Identifies the ColumnSelectedHeaderForeground ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey ColumnSelectedHeaderForegroundKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "ColumnSelectedHeaderForegroundKey");

        /// <summary>
        /// Identifies the ColumnSelectedHeaderBackground ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey ColumnSelectedHeaderBackgroundKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "ColumnSelectedHeaderBackgroundKey");

        /// <summary>
        /// Identifies the ColumnSelectedHeaderBorderBrush ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey ColumnSelectedHeaderBorderBrushKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "ColumnSelectedHeaderBorderBrushKey");

        /// <summary>
        /// Identifies the CellSelectedHeaderForeground ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey CellSelectedHeaderForegroundKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "CellSelectedHeaderForegroundKey");

        /// <summary>
        /// Identifies the CellSelectedHeaderBackground ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey CellSelectedHeaderBackgroundKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "CellSelectedHeaderBackgroundKey");

        /// <summary>
        /// Identifies the CellSelectedHeaderBorderBrush ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey CellSelectedHeaderBorderBrushKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "CellSelectedHeaderBorderBrushKey");

        /// <summary>
        /// Identifies the SelectedInactiveHeaderForeground ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey SelectedInactiveHeaderForegroundKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "SelectedInactiveHeaderForegroundKey");

        /// <summary>
        /// Identifies the SelectedInactiveHeaderBorderBrush ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey SelectedInactiveHeaderBorderBrushKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "SelectedInactiveHeaderBorderBrushKey");

        /// <summary>
        /// Identifies the SelectedInactiveHeaderBackground ComponentResourceKey.
        /// </summary>
        public static readonly ComponentResourceKey SelectedInactiveHeaderBackgroundKey =
            new ComponentResourceKey(typeof(ColumnPresenter), "SelectedInactiveHeaderBackgroundKey");

        #endregion

        #region Events

        #region HeaderClicked routed event

        /// <summary>
        /// Bubbles up from the presenter before the click behavior runs; a handler that sets
        /// Handled stops the default sort or selection in HandleHeaderClick.
        /// </summary>
        public static readonly RoutedEvent HeaderClickedEvent =
            EventManager.RegisterRoutedEvent("HeaderClicked", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(ColumnPresenter));

        public event RoutedEventHandler HeaderClicked
        {
            add { AddHandler(HeaderClickedEvent, value); }
            remove { RemoveHandler(HeaderClickedEvent, value); }
        }

        /// <summary>
        /// Raises the args it is given unchanged. HandleHeaderClick reads Handled on that same
        /// instance afterwards, so an override must raise the passed-in args and not a new object.
        /// </summary>
        protected virtual void OnHeaderClicked(RoutedEventArgs args) { RaiseEvent(args); }

        #endregion

        #region Selected routed event

        /// <summary>
        /// Raised from HandleIsSelectedChanged each time IsSelected becomes true while a definition
        /// is present.
        /// </summary>
        public static readonly RoutedEvent SelectedEvent =
            EventManager.RegisterRoutedEvent("Selected", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(ColumnPresenter));

        public event RoutedEventHandler Selected
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }

        protected virtual void OnSelected()
        {
            RoutedEventArgs e = new RoutedEventArgs(SelectedEvent, this);
            RaiseEvent(e);
        }

        #endregion

        #region Unselected routed event

        /// <summary>
        /// Raised from HandleIsSelectedChanged whenever IsSelected becomes false.
        /// </summary>
        public static readonly RoutedEvent UnselectedEvent =
            EventManager.RegisterRoutedEvent("Unselected", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(ColumnPresenter));

        public event RoutedEventHandler Unselected
        {
            add { AddHandler(UnselectedEvent, value); }
            remove { RemoveHandler(UnselectedEvent, value); }
        }

        protected virtual void OnUnselected()
        {
            RoutedEventArgs e = new RoutedEventArgs(UnselectedEvent, this);
            RaiseEvent(e);
        }

        #endregion

        #region PinChanged routed event

        /// <summary>
        /// Raised at the end of HandlePinChanged, after the pin states of all sibling presenters
        /// have been refreshed; it never fires before the template is applied.
        /// </summary>
        public static readonly RoutedEvent PinChangedEvent =
            EventManager.RegisterRoutedEvent("PinChanged", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(ColumnPresenter));

        public event RoutedEventHandler PinChanged
        {
            add { AddHandler(PinChangedEvent, value); }
            remove { RemoveHandler(PinChangedEvent, value); }
        }

        protected virtual void OnPinChanged()
        {
            RoutedEventArgs e = new RoutedEventArgs(PinChangedEvent, this);
            RaiseEvent(e);
        }
        #endregion
        #endregion

        #region Properties and INotifyPropertyChanged

        #region Internal properties

        /// <summary>
        /// Gets the ColumnDefinition this ColumnPresenter is associated with
        /// </summary>
        public ColumnDefinition ColumnDefinition { get { return this.DataContext as ColumnDefinition; } }

        /// <summary>
        /// Gets the ColumnsPresenter being used to display the columns
        /// </summary>
        /// <remarks>
        /// This needs to be internal so user style cannot set it because we require a
        /// two way binding between it and the ColumnPresenter.ParentColumns property
        /// </remarks>
        internal ColumnsPresenter ParentColumns { get; set; }

        /// <summary>
        /// Height from the header's last measure pass, and 0 when there is no ColumnHeader part;
        /// DesiredSize is also 0 until that part has been measured.
        /// </summary>
        internal double HeaderHeight
        {
            get
            {
                if (_Header != null)
                    return _Header.DesiredSize.Height;

                return 0;
            }
        }

        #endregion
        #region AlternationIndex dependency property

        /// <summary>
        /// Defaults to 0. The setter uses SetCurrentValue, so a value assigned in code replaces a
        /// styled or bound value without removing the binding.
        /// </summary>
        public static readonly DependencyProperty AlternationIndexProperty =
            DependencyProperty.Register("AlternationIndex",
                                        typeof (int),
                                        typeof (ColumnPresenter),
                                        new UIPropertyMetadata(0));

        /// <summary>
        /// Gets or sets the alternation index of this element
        /// </summary>
        public int AlternationIndex
        {
            get { return (int) GetValue(AlternationIndexProperty); }
            set { SetCurrentValue(AlternationIndexProperty, value); }
        }
        #endregion
        #region HeaderBackground dependency property

        /// <summary>
        /// Shares the definition's property identity, so SetPropertiesFromDefinition can bind it
        /// straight to the same property on the ColumnDefinition.
        /// </summary>
        public static readonly DependencyProperty HeaderBackgroundProperty = ColumnDefinition.HeaderBackgroundProperty.AddOwner(typeof (ColumnPresenter));

        /// <summary>
        /// Gets or sets the header background brush
        /// </summary>
        public Brush HeaderBackground
        {
            get { return (Brush) GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }
        #endregion
        #region HeaderBorderThickness dependency property

        /// <summary>
        /// Shared with ColumnDefinition like HeaderBackground; SetCurrentValue in the setter keeps
        /// the binding made by SetPropertiesFromDefinition.
        /// </summary>
        public static readonly DependencyProperty HeaderBorderThicknessProperty = ColumnDefinition.HeaderBorderThicknessProperty.AddOwner(typeof(ColumnPresenter));

        /// <summary>
        /// Gets or sets the header border thickness
        /// </summary>
        public Thickness HeaderBorderThickness
        {
            get { return (Thickness) GetValue(HeaderBorderThicknessProperty); }
            set { SetCurrentValue(HeaderBorderThicknessProperty, value); }
        }
        #endregion
        #region HeaderBorderBrush dependency property

        /// <summary>
        /// Registered on this type only, not shared with ColumnDefinition, so it is never bound
        /// from the definition; the default is null.
        /// </summary>
        public static readonly DependencyProperty HeaderBorderBrushProperty =
            DependencyProperty.Register("HeaderBorderBrush",
                                        typeof (Brush),
                                        typeof (ColumnPresenter),
                                        new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the header border brush
        /// </summary>
        public Brush HeaderBorderBrush
        {
            get { return (Brush) GetValue(HeaderBorderBrushProperty); }
            set { SetValue(HeaderBorderBrushProperty, value); }
        }
        #endregion
        #region HeaderGridLineBrush dependency property

        /// <summary>
        /// Registered with no metadata, so the default is null.
        /// </summary>
        public static readonly DependencyProperty HeaderGridLineBrushProperty =
            DependencyProperty.Register("HeaderGridLineBrush",
                                        typeof(Brush),
                                        typeof(ColumnPresenter));

        /// <summary>
        /// Gets or sets the HeaderGridLineBrush dependency property
        /// </summary>
        public Brush HeaderGridLineBrush
        {
            get { return (Brush)GetValue(HeaderGridLineBrushProperty); }
            set { SetCurrentValue(HeaderGridLineBrushProperty, value); }
        }
        #endregion
        #region HeaderGridLineWidth dependency property

        /// <summary>
        /// The default is written as 0.0 because the metadata default must match the registered
        /// double type.
        /// </summary>
        public static readonly DependencyProperty HeaderGridLineWidthProperty =
            DependencyProperty.Register("HeaderGridLineWidth", typeof(double), typeof(ColumnPresenter), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Gets or sets the HeaderGridLineWidth dependency property
        /// </summary>
        public double HeaderGridLineWidth
        {
            get { return (double)GetValue(HeaderGridLineWidthProperty); }
            set { SetCurrentValue(HeaderGridLineWidthProperty, value); }
        }
        #endregion
        #region IsCellSelectedWithin dependency property

        /// <summary>
        /// The callback reruns GoToSelectionState whenever the bound value changes.
        /// GetSelectionState reads the definition's own IsCellSelectedWithin, so here the property
        /// only serves as the trigger.
        /// </summary>
        public static readonly DependencyProperty IsCellSelectedWithinProperty = ColumnDefinition.IsCellSelectedWithinProperty.AddOwner(
            typeof(ColumnPresenter),
            new PropertyMetadata((s, e) => ((ColumnPresenter)s).GoToSelectionState()));
        /// <summary>
        /// Read-only in code; its value only arrives through the DataContext binding set in
        /// SetPropertiesFromDefinition.
        /// </summary>
        public bool IsCellSelectedWithin { get { return (bool)GetValue(IsCellSelectedWithinProperty); } }
        #endregion
        #region IsSelectable dependency property

        /// <summary>
        /// Checked by the coercion of IsSelected and by DoSelection before any click selects the
        /// column.
        /// </summary>
        public static readonly DependencyProperty IsSelectableProperty = ColumnDefinition.IsSelectableProperty.AddOwner(typeof(ColumnPresenter));
        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { SetCurrentValue(IsSelectableProperty, value); }
        }
        #endregion
        #region IsSelected dependency property

        /// <summary>
        /// Coercion lets false through but turns true into the current IsSelectable value. For
        /// example, with IsSelectable false, setting IsSelected to true leaves it false, so neither
        /// the change callback nor Selected runs.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = ColumnDefinition.IsSelectedProperty.AddOwner(
            typeof(ColumnPresenter),
            new FrameworkPropertyMetadata(
                (s, e) => ((ColumnPresenter)s).HandleIsSelectedChanged((bool)e.NewValue),
                (s, v) => { return ((bool)v == true ? ((ColumnPresenter)s).IsSelectable : v); }));
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetCurrentValue(IsSelectedProperty, value); }
        }
        #endregion
        #region Pin dependency property

        /// <summary>
        /// Passes the old and new pins to HandlePinChanged, which does nothing until the template
        /// is applied.
        /// </summary>
        public static readonly DependencyProperty PinProperty = ColumnDefinition.PinProperty.AddOwner(
            typeof(ColumnPresenter),
            new UIPropertyMetadata(
                (s, e) => ((ColumnPresenter)s).HandlePinChanged((ColumnPin)e.OldValue, (ColumnPin)e.NewValue)));
        public ColumnPin Pin
        {
            get { return (ColumnPin)GetValue(PinProperty); }
            set { SetCurrentValue(PinProperty, value); }
        }
        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Will build the visual tree of the ColumnDefinition presenter.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Set first so that HandlePinChanged and SetPropertiesFromDefinition, both called
            // below, do their work.
            _IsTemplateApplied = true;

            // Removing before adding keeps a single drag handler when the template is applied
            // again. Because DragDelta bubbles, this one handler catches drags from any Thumb in
            // the template.
            RemoveHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(HandleResizeThumbDragDelta));
            AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(HandleResizeThumbDragDelta));

            // The part is declared as a Button but is used only when it is a ColumnHeader.
            _Header = GetTemplateChild("Header") as ColumnHeader;
            if (_Header != null)
            {
                // The click and range-selection handlers act through ParentColumns, so they are
                // attached only when it is already set.
                if (ParentColumns != null)
                {
                    _Header.AddHandler(ColumnHeader.ClickEvent, new RoutedEventHandler(HandleHeaderClick));
                    _Header.SelectionExtended += new ColumnHeader.SelectionExtendedEventHandler(HandleSelectionExtended);
                }
            }

            // Work around for binding issue
            if (Pin != ColumnPin.NotPinned)
                HandlePinChanged(ColumnPin.NotPinned, Pin);

            // listen to whether owner is active or not to change selection/highlight state; a
            // template applied again replaces the earlier subscription
            ListenToOwnerIsActive(false);
            _ActiveStateOwner = null;
            if (ParentColumns != null)
            {
                // The owner is either the tabular control itself or a tree node whose ParentTable
                // is used; any other owner type leaves _ActiveStateOwner null.
                AdvTabularControl parentControl = ParentColumns.ColumnsOwner as AdvTabularControl;

                if (parentControl == null)
                {
                    var nodeControl = ParentColumns.ColumnsOwner as AdvTreeNode;
                    if (nodeControl != null)
                    {
                        parentControl = nodeControl.ParentTable;
                    }
                }

                _ActiveStateOwner = parentControl;
                ListenToOwnerIsActive(true);
            }


            // Runs last because the bindings made there can fire the IsSelected and Pin callbacks
            // at once, and those use _Header, ParentColumns and the active owner set up above.
            SetPropertiesFromDefinition(ColumnDefinition);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // X is measured from this presenter's left edge. Within 3 pixels, z-index -1 puts it
            // below siblings at the default 0 in the same Panel; anywhere else, 1 puts it above
            // them. For example, X = 2 gives -1 and X = 3.5 gives 1.
            if (e.GetPosition(this).X <= 3)
                Panel.SetZIndex(this, -1);
            else
                Panel.SetZIndex(this, 1);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Returns to the default 0 so that no presenter stays raised or lowered after the
            // pointer leaves.
            Panel.SetZIndex(this, 0);
        }

        #region Selection/Highlight Code

        internal SelectionState GetSelectionState()
        {
            // Without an owner nothing can decide focus awareness or highlighting, so the column
            // shows as Unselected.
            if (ParentColumns == null || ParentColumns.ColumnsOwner == null)
                return SelectionState.Unselected;

            SelectionState state = SelectionState.Unselected;
            // Column selection takes precedence; the cell-selected highlight is only considered
            // for an unselected column.
            if (IsSelected)
            {
                // Inactivity only matters when the owner is selection-focus aware. For example, a
                // selected column with an inactive owner gives SelectedInactive when
                // IsSelectionFocusAware is true, and ColumnSelected when it is false.
                if (IsOwnerActive() || !ParentColumns.ColumnsOwner.IsSelectionFocusAware)
                    state = SelectionState.ColumnSelected;
                else
                    state = SelectionState.SelectedInactive;
            }
            else if (ParentColumns.ColumnsOwner.HighlightSelectedCellColumnHeader && ColumnDefinition != null && ColumnDefinition.IsCellSelectedWithin)
            {
                // Same rule as above for columns holding selected cells. This branch is reached
                // only when the owner's HighlightSelectedCellColumnHeader is on; otherwise such a
                // column stays Unselected.
                if (IsOwnerActive() || !ParentColumns.ColumnsOwner.IsSelectionFocusAware)
                    state = SelectionState.CellSelectedWithin;
                else
                    state = SelectionState.SelectedInactive;
            }

            return state;
        }

        /// <summary>
        /// An AdvTabularControl owner reports its own IsActive, and an AdvTreeNode owner defers to
        /// its ParentTable. Any other owner type counts as active. Callers must have checked
        /// ParentColumns for null, as GetSelectionState does.
        /// </summary>
        private bool IsOwnerActive()
        {
            AdvTabularControl c1 = ParentColumns.ColumnsOwner as AdvTabularControl;
            if (c1 != null)
                return c1.IsActive;

            AdvTreeNode c2 = ParentColumns.ColumnsOwner as AdvTreeNode;

            return c2 == null || c2.ParentTable.IsActive;
        }

        #endregion

        #region HandleHeaderClick, DoExtendedSelection, and ClearSelectedColumns

        /// <summary>
        /// Passes the header's range, from the column where it was initiated to the one it was
        /// extended to, on to DoExtendedSelection.
        /// </summary>
        private void HandleSelectionExtended(object sender, ColumnHeader.SelectionExtendedEventArgs e)
        {
            DoExtendedSelection(e.InitiatedAt, e.ExtendedTo);
        }

        /// <summary>
        /// Selects every column whose IndexInParent lies between the two indexes, inclusive and in
        /// either order, and deselects all other columns in col1's collection. For example, start 5
        /// and end 2 select columns 2 to 5; equal indexes select only that column.
        /// </summary>
        private void DoExtendedSelection(ColumnDefinition col1, ColumnDefinition col2)
        {
            int startIndex = col1.IndexInParent;
            int endIndex = col2.IndexInParent;
            foreach (ColumnDefinition c in col1.ParentCollection)
            {
                bool toBeSelected = false;
                if (startIndex < endIndex)
                    toBeSelected = (c.IndexInParent >= startIndex && c.IndexInParent <= endIndex);
                else
                    toBeSelected = (c.IndexInParent <= startIndex && c.IndexInParent >= endIndex);

                // Each assignment goes through the definition's IsSelected, which bound presenters
                // follow, raising their Selected or Unselected events.
                c.IsSelected = toBeSelected;
            }
        }

        private void HandleHeaderClick(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs re = new RoutedEventArgs(ColumnPresenter.HeaderClickedEvent, this);
            OnHeaderClicked(re);
            // A HeaderClicked handler that marks the args handled replaces the column's configured
            // click behavior.
            if (re.Handled)
                return;

            // ColumnDefinition is not null-checked here; any behavior other than the three cases
            // below does nothing.
            switch (ColumnDefinition.HeaderClickBehavior)
            {
                case ColumnHeaderClickBehavior.SortByColumn:
                    ToggleColumnSort(false);
                    break;
                case ColumnHeaderClickBehavior.SortByColumnWithClear:
                    ToggleColumnSort(true);
                    break;
                case ColumnHeaderClickBehavior.SelectColumn:
                    DoSelection();
                    break;
            }
        }

        /// <summary>
        /// Two-state cycle: None or Descending becomes Ascending, and Ascending becomes Descending.
        /// With threeState, Descending becomes None instead, which gives None → Ascending →
        /// Descending → None.
        /// </summary>
        private void ToggleColumnSort(bool threeState)
        {
            // ParentColumns itself is dereferenced; this method is reached only through the header
            // handler, which is attached only when ParentColumns was set.
            if (ParentColumns.ColumnsOwner == null)
                return;

            ColumnSort sort = ColumnDefinition.ColumnSort;
            if (sort == ColumnSort.Unsortable) // it can't be sorted at all
                return;

            if (threeState && sort == ColumnSort.Descending)
            {
                // doing this sets the value to none
                ColumnDefinition.ColumnSort = ColumnSort.None;
            }
            else
            {
                // Any value other than None or Descending that reaches this point is treated like
                // Ascending and becomes Descending.
                if (sort == ColumnSort.None || sort == ColumnSort.Descending)
                    ColumnDefinition.ColumnSort = ColumnSort.Ascending;
                else
                    ColumnDefinition.ColumnSort = ColumnSort.Descending;

                // Priority 1 is set only when sorting is switched on; moving to None leaves
                // SortPriorityLevel as it was.
                ColumnDefinition.SortPriorityLevel = 1;
            }
        }

        private void DoSelection()
        {
            // A column that cannot be selected ignores clicks in every selection mode.
            if (!IsSelectable)
                return;

            // Single mode always clears, then selects this column, so a second click on it keeps
            // it selected. Multiple mode toggles it without looking at the keys.
            if (ColumnDefinition.ParentCollection.SelectionMode == SelectionMode.Single)
            {
                ClearSelectedColumns();
                ColumnDefinition.IsSelected = true;
            }
            else if (ColumnDefinition.ParentCollection.SelectionMode == SelectionMode.Multiple)
            {
                // just toggle
                ColumnDefinition.IsSelected = !ColumnDefinition.IsSelected;
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                // just toggle
                ColumnDefinition.IsSelected = !ColumnDefinition.IsSelected;
            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // Modifiers are compared for equality, so Ctrl+Shift and other combinations fall
                // through to the plain-click branch. Shift selects from this column to the focused
                // one; with no focused column the range is just this column and all others are
                // cleared.
                DoExtendedSelection(ColumnDefinition, ColumnDefinition.ParentCollection.FocusedColumn ?? ColumnDefinition);
            }
            else
            {
                // A plain click in a key-driven mode leaves only this column selected.
                ClearSelectedColumns();
                ColumnDefinition.IsSelected = true;
            }
        }

        private void ClearSelectedColumns()
        {
            // The Where filter is evaluated as the loop advances, so only columns that are
            // selected at that moment are set to false.
            foreach (ColumnDefinition c in ColumnDefinition.ParentCollection.Where(c => c.IsSelected))
            {
                c.IsSelected = false;
            }
        }
        #endregion

        #region Event Handling
        #region Column Handling

        /// <summary>
        /// Note, this calls OnSelected and OnUnselected, but does not subscribe to those.
        /// </summary>
        private void HandleIsSelectedChanged(bool newIsSelected)
        {
            if (newIsSelected)
            {
                // When this is now the only selected column and it is not already focused, it
                // becomes FocusedColumn. For example, the first click in an empty selection makes
                // that column the anchor for later Shift-click ranges.
                ColumnDefinition cDef = ColumnDefinition;
                // With no definition in the DataContext, this returns before raising Selected or
                // updating the visual state.
                if (cDef == null)
                    return;

                // if the focused column is not set and we have 1 item in our selection now, 
                if (cDef.ParentCollection.FocusedColumn != cDef && cDef.ParentCollection.SelectedColumns.Count() == 1)
                    cDef.ParentCollection.FocusedColumn = cDef;

                OnSelected();
            }
            else
                OnUnselected();

            // Runs for both directions so that the presenter and header visuals follow the new
            // value.
            GoToSelectionState();
        }

        /// <summary>
        /// Always detaches first and attaches only when listen is true, so repeated calls with true
        /// leave a single subscription, and a call with false leaves none.
        /// </summary>
        private void ListenToOwnerIsActive(bool listen)
        {
            if (_ActiveStateOwner == null)
                return;
            _ActiveStateOwner.IsActiveChanged -= HandleOwnerIsActiveChanged;
            if (listen)
                _ActiveStateOwner.IsActiveChanged += HandleOwnerIsActiveChanged;
        }

        /// <summary>
        /// Owner activation can switch a column between SelectedInactive and ColumnSelected or
        /// CellSelectedWithin, so the state is recomputed.
        /// </summary>
        private void HandleOwnerIsActiveChanged(object sender, EventArgs e)
        {
            GoToSelectionState();
        }

        private void GoToSelectionState()
        {
            SelectionState state = GetSelectionState();
            // Enum.GetName turns the member into the state name; for example, CellSelectedWithin
            // moves to the visual state "CellSelectedWithin", with transitions.
            VisualStateManager.GoToState(this, Enum.GetName(typeof(SelectionState), state), true);
            if (_Header != null)
                _Header.GoToSelectionState(state);
        }

        private void HandlePinChanged(ColumnPin oldPin, ColumnPin newPin)
        {
            // Before the template exists there are no visual states to set; OnApplyTemplate
            // replays a non-default Pin once the template has been applied.
            if (!_IsTemplateApplied)
                return;

            // Only this presenter is moved to NotPinned; the loop below sets states only on pinned
            // presenters.
            if (newPin == ColumnPin.NotPinned)
                VisualStateManager.GoToState(this, "NotPinned", true);

            // Example with separators shown and pins L, L, none, R, R: the states become
            // PinnedLeft, PinnedLeftLast, unchanged, PinnedRightFirst, PinnedRight. Without
            // separators they become PinnedLeft, PinnedLeft, unchanged, PinnedRight, PinnedRight.
            ColumnPresenter lastPinnedLeftColumn = null;
            bool needSeparatorOnRightFirst = false;
            // ParentColumns and its ColumnsOwner are both dereferenced here without a check.
            bool showSeparators = ParentColumns.ColumnsOwner.ShowPinnedColumnOrRowSeparator;
            // Walks every presenter in ParentColumns order and remembers the last left-pinned one,
            // so it can take the PinnedLeftLast state afterwards.
            foreach (ColumnPresenter cp in ParentColumns.ColumnPresenters)
            {
                if (cp.Pin == ColumnPin.Left)
                {
                    cp.GoToPinState("PinnedLeft");
                    lastPinnedLeftColumn = cp;
                }
                else if (cp.Pin == ColumnPin.Right)
                {
                    if (!needSeparatorOnRightFirst && showSeparators)
                    {
                        cp.GoToPinState("PinnedRightFirst");
                    }
                    else
                        cp.GoToPinState("PinnedRight");

                    // Set after the first right-pinned presenter whether or not separators are
                    // shown, so at most one presenter gets PinnedRightFirst.
                    needSeparatorOnRightFirst = true;
                }
            }

            // this is awkward, but gets the job done.
            if (showSeparators && lastPinnedLeftColumn != null)
                lastPinnedLeftColumn.GoToPinState("PinnedLeftLast");

            // Raised once all presenters have their pin states, so handlers see the final layout.
            OnPinChanged();
        }

        /// <summary>
        /// The same state name goes to both the presenter and its header, so both templates need to
        /// define it for the look to change.
        /// </summary>
        private void GoToPinState(string state)
        {
            VisualStateManager.GoToState(this, state, true);
            if (_Header != null)
                VisualStateManager.GoToState(_Header, state, true);
        }
        #endregion
        #region Header resizing
        private void HandleResizeThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // determine if we should do some fancy resizing.

            Thumb thumb = (Thumb)e.OriginalSource;

            // When the column scroll host's horizontal scroll bar is disabled, a drag trades width
            // with the neighboring column; otherwise only this column's width changes.
            if (ParentColumns.ColumnScroll != null && ParentColumns.ColumnScroll.HorizontalScrollBarVisibility == ScrollBarVisibility.Disabled)
            {
                ResizeToFixedRightEdge(thumb, e.HorizontalChange);
            }
            else
            {
                // A right-aligned thumb widens the column when dragged right. A left-aligned thumb
                // inverts the change: for example, width 100 with a +10 drag on the left thumb
                // becomes 90.
                double adjustment = e.HorizontalChange;
                if (thumb.HorizontalAlignment == HorizontalAlignment.Left)
                    adjustment = -adjustment;

                // The new width never goes below this presenter's MinWidth.
                ColumnDefinition.UserSetPixelWidth(Math.Max(MinWidth, ColumnDefinition.PixelWidth + adjustment));
            }
        }

        private void ResizeToFixedRightEdge(Thumb thumb, double change)
        {
            ColumnDefinition leftCol = null;
            ColumnDefinition rightCol = null;

            // source is the column whose thumb is being dragged to resize.
            if (thumb.HorizontalAlignment == HorizontalAlignment.Right)
            {
                // A right-aligned thumb pairs this column with the next one; if this is the last
                // column there is no partner and nothing changes.
                leftCol = ColumnDefinition;
                int nextIndex = leftCol.IndexInParent + 1;
                if (nextIndex < ColumnDefinition.ParentCollection.Count)
                {
                    rightCol = ColumnDefinition.ParentCollection[nextIndex];
                }
            }
            else if (thumb.HorizontalAlignment == HorizontalAlignment.Left)
            {
                // A left-aligned thumb pairs the previous column with this one; the first column
                // has no partner.
                rightCol = ColumnDefinition;
                int previousIndex = rightCol.IndexInParent - 1;
                if (previousIndex >= 0)
                {
                    leftCol = ColumnDefinition.ParentCollection[previousIndex];
                }
            }
            else
            {
                // the thumb is neither left nor right aligned
                return;
            }
            /* Change is going to be -10 when dragging the left column's right thumb to the left. 10 when dragging the right column's
             * left thumb to the right.
             * 
             * The trick is to detect when a column was not adjustable, and subtract or add that difference to the adjacent column.
             */
            if (leftCol == null || rightCol == null)
                return;

            // Dragging left shrinks the left column, but never below 30, and gives the width that
            // was actually removed to the right column.
            if (change < 0) // dragging left ->
            {
                // determine if the left column will even let us drag.
                double adjustment = leftCol.PixelWidth + change;
                // Example: left width 40 and change -25 give 15, which is under 30. Change becomes
                // -10 and the left column is set to 30, so the right column grows by 10.
                if (adjustment < 30)
                {
                    // this one won't let us drag.
                    change += (30 - adjustment);
                    adjustment = 30;
                }
                leftCol.UserSetPixelWidth(adjustment);

                // we may not have moved the full change. If this isn't set to 0, go ahead and increase the next column by that
                if (change < 0)
                {
                    rightCol.UserSetPixelWidth(rightCol.PixelWidth - change); // change is negative here.
                }
            }
            else if (change > 0)
            {
                // Dragging right shrinks the right column with the same floor of 30. Example:
                // right width 50 and change 35 give 15. Change becomes 20, the right column is set
                // to 30 and the left column grows by 20.
                double adjustment = rightCol.PixelWidth - change;
                if (adjustment < 30)
                {
                    change -= (30 - adjustment);
                    adjustment = 30;
                }
                rightCol.UserSetPixelWidth(adjustment);

                // The two requested widths add up to the same total as before, which is how the
                // right edge of the pair stays fixed.
                if (change > 0)
                {
                    leftCol.UserSetPixelWidth(leftCol.PixelWidth + change);
                }
            }
        }

        #endregion
        #endregion

        #region Definition/Presenter Stuff
        internal void SetPropertiesFromDefinition(ColumnDefinition definition)
        {
            // Does nothing before the template is applied; OnApplyTemplate calls this again once
            // it is.
            if (!_IsTemplateApplied)
                return;

            // Cleared and rebound every time, whatever value it held. The path is resolved against
            // the DataContext, not the definition argument.
            ClearValue(IsCellSelectedWithinProperty);
            SetBinding(IsCellSelectedWithinProperty, new Binding("IsCellSelectedWithin"));

            // Visibility, IsSelected and Pin are TwoWay, so values set on the presenter, such as a
            // click selection, reach the definition; the other properties only flow from the
            // definition.
            SetPropertyFromDefinition(definition, ColumnDefinition.VisibilityProperty, UIElement.VisibilityProperty, BindingMode.TwoWay);
            SetPropertyFromDefinition(definition, ColumnDefinition.IsSelectableProperty, IsSelectableProperty);
            SetPropertyFromDefinition(definition, ColumnDefinition.IsSelectedProperty, IsSelectedProperty, BindingMode.TwoWay);
            SetPropertyFromDefinition(definition, ColumnDefinition.PinProperty, PinProperty, BindingMode.TwoWay);
            SetPropertyFromDefinition(definition, ColumnDefinition.PaddingProperty, Control.PaddingProperty);

            SetPropertyFromDefinition(definition, ColumnDefinition.HeaderBackgroundProperty, HeaderBackgroundProperty);
            SetPropertyFromDefinition(definition, ColumnDefinition.BackgroundProperty, Control.BackgroundProperty);

            SetPropertyFromDefinition(definition, ColumnDefinition.HorizontalContentAlignmentProperty, Control.HorizontalContentAlignmentProperty);
            SetPropertyFromDefinition(definition, ColumnDefinition.VerticalContentAlignmentProperty, Control.VerticalContentAlignmentProperty);

            SetPropertyFromDefinition(definition, ColumnDefinition.HeaderBorderThicknessProperty, HeaderBorderThicknessProperty);
        }

        /// <summary>
        /// The binding has no Source, so it resolves against the DataContext; the definition
        /// argument is used only in the check below.
        /// </summary>
        private void SetPropertyFromDefinition(ColumnDefinition definition, DependencyProperty definitionProperty, DependencyProperty propertyToSet, BindingMode mode = BindingMode.OneWay)
        {

            // The binding is made when, by IsUnsetValue, this presenter's property counts as unset
            // or the definition's property does not. Otherwise the presenter's own value is left
            // in place.
            if (propertyToSet.IsUnsetValue(this, true) || !definitionProperty.IsUnsetValue(definition, true))
            {
                // if it's not set, we will set it, even if it's not unset, because the
                // parent should be aware of property changes.
                SetBinding(propertyToSet, new Binding()
                    {
                        Path = new PropertyPath(definitionProperty),
                        Mode = mode,
                    });
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// False until the first OnApplyTemplate and never reset. It gates HandlePinChanged and
        /// SetPropertiesFromDefinition, which both need the template parts.
        /// </summary>
        private bool _IsTemplateApplied = false;
    }
}
