/*
 * Implements one cell of a WPF table control. It binds its content to the current row item through
 * a column definition and mirrors column-level settings onto itself through two-way bindings. It
 * also manages selection and in-place editing. The row calls Connect to attach the cell to a row
 * and a column definition, and Disconnect to release it; selection, input and editing paths
 * dereference ParentRow and its ParentTable, so they rely on Connect having run. Editing is
 * delegated to an EditingContentControl named "Editor" in the template, whose IsEditing, IsDirty
 * and commit notifications are mirrored onto the cell, and committing pushes the content binding
 * back to its source. Mouse, keyboard and text input go through CanBeginEdit and the table's
 * selection mode to decide whether to select, toggle, extend the selection or begin editing, while
 * property callbacks drive the common, selection, editing and focus visual states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents the cell control that is aggregated by the RowControl.
    /// </summary>
    [TemplateVisualState(GroupName = "CommonStates", Name = "Highlighted")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Disabled")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "Selected")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "SelectedByColumn")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "Unselected")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "InactiveSelected")]
    [DesignTimeVisible(false)]
    public class AdvCellControl : ContentControl
    {
        static AdvCellControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvCellControl), new FrameworkPropertyMetadata(typeof(AdvCellControl)));
            // The class handler is registered with handledEventsToo set to true, so HandleMouseUp
            // runs even after a child has marked the mouse up handled; HandleMouseUp itself then
            // decides, through SelectOnHandledMouseEventInternal, whether a handled event may
            // still select.
            EventManager.RegisterClassHandler(typeof(AdvCellControl), UIElement.MouseUpEvent, new MouseButtonEventHandler(HandleMouseUp), true);
#pragma warning disable 618
            ValidationErrorAdorner.RegisterClassErrorAdorner(typeof(AdvCellControl));
#pragma warning restore 618
            // IsEditing is the read-only property owned by EditingContentControl and shared here
            // through AddOwner, so its metadata can only be overridden with the owner's key. Every
            // change is routed to HandleIsEditingChanged, which updates the editing visual state
            // and raises IsEditingChanged.
            IsEditingProperty.OverrideMetadata(typeof(AdvCellControl), new UIPropertyMetadata(false, (s, e) => ((AdvCellControl)s).HandleIsEditingChanged((bool)e.NewValue)), EditingContentControl.IsEditingPropertyKey);
        }

        #region Events

        /// <summary>
        /// Identifies the Selected routed event.
        /// </summary>
        public static readonly RoutedEvent SelectedEvent =
            EventManager.RegisterRoutedEvent("Selected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>
        /// Identifies the Unselected routed event.
        /// </summary>
        public static readonly RoutedEvent UnselectedEvent =
            EventManager.RegisterRoutedEvent("Unselected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>
        /// Identifies the BeforeSelected routed event.
        /// </summary>
        public static readonly RoutedEvent BeforeSelectedEvent =
            EventManager.RegisterRoutedEvent("BeforeSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>
        /// Identifies the EditBeginning routed event.
        /// </summary>
        public static readonly RoutedEvent EditBeginningEvent =
            EventManager.RegisterRoutedEvent("EditBeginning", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>
        /// Identifies the EditCommitted routed event.
        /// </summary>
        public static readonly RoutedEvent EditCommittedEvent =
            EventManager.RegisterRoutedEvent("EditCommitted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>
        /// Identifies the IsDirtyChanged routed event.
        /// </summary>
        public static readonly RoutedEvent IsDirtyChangedEvent =
            EventManager.RegisterRoutedEvent("IsDirtyChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>
        /// Identifies the IsEditingChanged routed event.
        /// </summary>
        public static readonly RoutedEvent IsEditingChangedEvent =
            EventManager.RegisterRoutedEvent("IsEditingChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>
        /// Occurs when the Cell becomes the selected item.
        /// </summary>
        public event RoutedEventHandler Selected
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }

        /// <summary>
        /// Occurs when the Cell is no longer the selected item.
        /// </summary>
        public event RoutedEventHandler Unselected
        {
            add { AddHandler(UnselectedEvent, value); }
            remove { RemoveHandler(UnselectedEvent, value); }
        }

        /// <summary>
        /// Occurs just before the Cell is selected.
        /// </summary>
        public event RoutedEventHandler BeforeSelected
        {
            // Handlers can veto a selection by marking the event handled: the IsSelected coerce
            // callback raises this event through FireBeforeSelected and turns the requested true
            // into false when Handled comes back set.
            add { AddHandler(BeforeSelectedEvent, value); }
            remove { RemoveHandler(BeforeSelectedEvent, value); }
        }

        /// <summary>
        /// Occurs when the cell begins editing of a value.
        /// </summary>
        public event RoutedEventHandler EditBeginning
        {
            // BeginEdit raises this event before touching the editor, and any handler that sets
            // Handled makes BeginEdit return false without entering edit mode.
            add { AddHandler(EditBeginningEvent, value); }
            remove { RemoveHandler(EditBeginningEvent, value); }
        }

        /// <summary>
        /// Occurs when the a cell value is commited using the EditingContentControl.
        /// </summary>
        public event RoutedEventHandler EditCommitted
        {
            add { AddHandler(EditCommittedEvent, value); }
            remove { RemoveHandler(EditCommittedEvent, value); }
        }

        /// <summary>
        /// Occurs when the cell IsDirty value changes.
        /// </summary>
        public event RoutedEventHandler IsDirtyChanged
        {
            add { AddHandler(IsDirtyChangedEvent, value); }
            remove { RemoveHandler(IsDirtyChangedEvent, value); }
        }

        /// <summary>
        /// Occurs when the IsEditing property changes
        /// </summary>
        public event RoutedEventHandler IsEditingChanged
        {
            add { AddHandler(IsEditingChangedEvent, value); }
            remove { RemoveHandler(IsEditingChangedEvent, value); }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Identifies the BeginEditTriggerMode Dependency Property.
        /// </summary>
        public static readonly DependencyProperty BeginEditTriggerModeProperty =
            DependencyProperty.Register("BeginEditTriggerMode", typeof(BeginEditTriggerMode),
                typeof(AdvCellControl), new UIPropertyMetadata(BeginEditTriggerMode.ClickOrKeyDownSelected));

        /// <summary>
        /// The registration has no change callback, so assigning a definition by itself does not
        /// rebind anything; Connect performs the rebinding and the hook-up of property-change
        /// notifications whenever it assigns a new definition.
        /// </summary>
        private static readonly DependencyProperty CellDefinitionProperty =
            DependencyProperty.Register("CellDefinition", typeof(ColumnDefinition),
                typeof(AdvCellControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the EditTemplate Dependency Property.
        /// </summary>
        public static readonly DependencyProperty EditTemplateProperty =
            DependencyProperty.Register("EditTemplate", typeof(ControlTemplate),
                typeof(AdvCellControl), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the EditorStyle Dependency Property.
        /// </summary>
        public static readonly DependencyProperty EditorStyleProperty =
            DependencyProperty.Register("EditorStyle", typeof(Style),
                typeof(AdvCellControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Only this class can write IsDirty, through the key; each change goes through
        /// HandleIsDirtyChanged, which raises the IsDirtyChanged routed event.
        /// </summary>
        private static readonly DependencyPropertyKey IsDirtyPropertyKey =
            DependencyProperty.RegisterReadOnly("IsDirty", typeof(bool),
                typeof(AdvCellControl), new UIPropertyMetadata(false,
                    (s, e) => ((AdvCellControl)s).HandleIsDirtyChanged((bool)e.NewValue)));

        /// <summary>
        /// Identifies the IsDirty Dependency Property.
        /// </summary>
        public static readonly DependencyProperty IsDirtyProperty = IsDirtyPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the IsEditable Dependency Property.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool),
                typeof(AdvCellControl), new PropertyMetadata(false,
                    (s, e) => ((AdvCellControl)s).SetupEditorEventHandlers()));

        /// <summary>
        /// Identifies the IsEditing Dependency Property.
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty = EditingContentControl.IsEditingProperty.AddOwner(typeof(AdvCellControl));

        /// <summary>
        /// Identifies the IsHighlighted Dependency Property.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool),
                typeof(AdvCellControl), new UIPropertyMetadata(false, (s, e) => ((AdvCellControl)s).GoToCommonState()));

        /// <summary>
        /// Identifies the IsSelectable Dependency Property.
        /// </summary>
        public static readonly DependencyProperty IsSelectableProperty =
            DependencyProperty.Register("IsSelectable", typeof(bool),
                typeof(AdvCellControl), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the IsSelected Dependency Property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(AdvCellControl),
                new UIPropertyMetadata(false,
                    (s, e) => ((AdvCellControl)s).HandleIsSelectedChanged((bool)e.NewValue),
                    (s, v) =>
                    {
                        // Coercion filters only requests to select: a false value always passes
                        // through unchanged, so deselection can never be refused.
                        if ((bool)v)
                        {
                            var ths = (AdvCellControl)s;

                            // A cell is refused selection when either it or its parent row is not
                            // selectable, as combined by IsSelectableInternal.
                            if (!ths.IsSelectableInternal)
                                return false;

                            // BeforeSelected is raised at this point, and a handler that marks it
                            // handled keeps the cell unselected.
                            if (ths.FireBeforeSelected())
                                return false;
                        }

                        // Reached for deselection and for accepted selections; the requested value
                        // is kept as is.
                        return v;
                    }));

        /// <summary>
        /// Identifies the SelectOnHandledMouseEvent dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectOnHandledMouseEventProperty =
            DependencyProperty.Register("SelectOnHandledMouseEvent", typeof(bool), typeof(AdvCellControl),
                new UIPropertyMetadata(true));

        #endregion

        #region Public API
        /// <summary>
        /// Gets the editing content control that was deined in the template of the cell.
        /// </summary>
        public EditingContentControl Editor { get; private set; }

        /// <summary>
        /// Gets the row that this cell is child of.
        /// </summary>
        public AdvRowControl ParentRow { get; private set; }

        /// <summary>
        /// Gets the IndexInRow for the cell.
        /// </summary>
        public int IndexInRow
        {
            get
            {
                // Before Connect, or after connecting with a null definition, no column is
                // attached and the index is reported as -1.
                if (this.CellDefinition == null)
                    return -1;
                return this.CellDefinition.IndexInParent;
            }
        }

        /// <summary>
        /// Gets if the cell is connected to its' parent row.
        /// </summary>
        public bool IsConnected { get; protected set; }

        /// <summary>
        /// Gets or sets the trigger mode for beginning of edit.
        /// </summary>
        public BeginEditTriggerMode BeginEditTriggerMode
        {
            get { return (BeginEditTriggerMode)GetValue(BeginEditTriggerModeProperty); }
            set { SetValue(BeginEditTriggerModeProperty, value); }
        }

        /// <summary>
        /// Gets the CellDefinition associated with this cell.
        /// </summary>
        public ColumnDefinition CellDefinition
        {
            get { return (ColumnDefinition)GetValue(CellDefinitionProperty); }
            // Only Connect assigns the definition, so the cell never changes columns except by
            // being reconnected.
            private set { this.SetValue(CellDefinitionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ControlTemplate for the EditingContentControl when the cell begins edit mode.
        /// </summary>
        public ControlTemplate EditTemplate
        {
            get { return (ControlTemplate)GetValue(EditTemplateProperty); }
            // SetCurrentValue keeps any binding created by SetPropertyBinding in place, so a value
            // assigned here does not detach the cell from the column definition.
            set { SetCurrentValue(EditTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Style associated with the EditorStyle
        /// </summary>
        public Style EditorStyle
        {
            get { return (Style)GetValue(EditorStyleProperty); }
            // As with EditTemplate, SetCurrentValue keeps whatever value source EnsureEditorStyle
            // or a style established.
            set { SetCurrentValue(EditorStyleProperty, value); }
        }

        /// <summary>
        /// Gets if the cell has a pending change that needs to be commited.
        /// </summary>
        public bool IsDirty
        {
            get { return (bool)GetValue(IsDirtyProperty); }
            private set { this.SetValue(IsDirtyPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets if the cell is editable.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { this.SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Gets if the cell is in edit mode.
        /// </summary>
        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            // The write goes through the editor's key because that type owns the read-only
            // property; HandleEditorIsEditingChanged is the only caller.
            private set { SetValue(EditingContentControl.IsEditingPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets if the cell is highlited.
        /// </summary>
        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            // SetCurrentValue keeps any style or template binding on the property while the mouse
            // handlers toggle highlighting.
            set { SetCurrentValue(IsHighlightedProperty, value); }
        }

        /// <summary>
        /// Gets or sets if the cell is selectable.
        /// </summary>
        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { this.SetValue(IsSelectableProperty, value); }
        }

        /// <summary>
        /// Gets or sets if the cell is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            // Setting true runs the coerce callback, so after the assignment IsSelected can still
            // read false when the cell is not selectable or a BeforeSelected handler vetoed it.
            set { this.SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the cell should be selected in the case where the mouse down event is marked as Handled at the time it is recieved.
        /// By default this is enabled which means that the cell will be selected. Setting this to false would disable the default selection and you would need to set
        /// IsSelected property to true explicityl.
        /// </summary>
        [Category("Behavior"), Browsable(true), Description("Determines whether the cell should be selected in the case where the mouse down event is marked as Handled at the time it is recieved.")]
        public bool SelectOnHandledMouseEvent
        {
            get { return (bool)GetValue(SelectOnHandledMouseEventProperty); }
            set { this.SetValue(SelectOnHandledMouseEventProperty, value); }
        }

        /// <summary>
        /// Begins edit of the cell.
        /// </summary>
        /// <param name="initialValue">Optional initial value to set in pending value.</param>
        /// <returns>Boolean value indicating if the begin edit was accepted.</returns>
        public bool BeginEdit(string initialValue = null)
        {
            // With no templated editor, or when the cell is not editable, editing is refused.
            // Being already in edit mode counts as success, so callers may request editing
            // repeatedly.
            if (this.Editor == null || !this.IsEditable) return false;
            if (this.IsEditing) return true;

            // EditBeginning is raised before the editor is touched, so a vetoing handler leaves
            // the editor's template and state unchanged.
            var args = new RoutedEventArgs(AdvCellControl.EditBeginningEvent, this);
            this.OnEditBeginning(args);
            if (args.Handled) return false;

            // The editor's template is reset on every edit so that a cell-level EditTemplate used
            // earlier does not linger once EditTemplate becomes null; it is replaced again only
            // when a template is currently set.
            this.Editor.ClearValue(EditingContentControl.EditingTemplateProperty);
            if (this.EditTemplate != null)
                this.Editor.EditingTemplate = this.EditTemplate;
            // initialValue seeds the editor's pending value; for example, OnPreviewTextInput
            // passes the typed character so that typing "a" on a cell opens the editor already
            // holding "a".
            this.Editor.BeginEdit(initialValue);
            return true;
        }
        /// <summary>
        /// Cancels the edit of the cell. When this method is called and the cell is currentlty when edit mode, the current edit is cancelled and the pending changes are rolled back.
        /// The initial value on the source is preserved.
        /// </summary>
        public void CancelEdit()
        {
            // Without an editor there is nothing to cancel, and pending changes are not cleared
            // either.
            if (this.Editor == null) return;
            // The editor's edit is ended with Cancel first, and ClearPendingChanges then restores
            // the cell's content from the source or from the placeholder default.
            if (this.Editor.IsEditing)
                this.Editor.EndEdit(EditEndingAction.Cancel);

            ClearPendingChanges();
            // In GotFocus trigger mode a cell that still holds keyboard focus re-enters edit mode
            // at once, so cancelling discards the value without leaving the editor.
            if(this.IsKeyboardFocusWithin && this.BeginEditTriggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.GotFocus)
                this.BeginEdit();
        }
        
        /// <summary>
        /// Commits the current pending change and exits edit mode.
        /// </summary>
        /// <param name="exitEditingMode">Exits the current edit mode.</param>
        public void CommitEdit(bool exitEditingMode)
        {
            // Without an editor nothing is committed, including the cell-level commit at the end.
            if (this.Editor == null) return;

            // The comparison with false is equivalent to testing exitEditingMode itself. Leaving
            // edit mode ends the editor with Commit; otherwise only the editor's pending value is
            // committed and editing continues.
            if (Editor.IsEditing && exitEditingMode != false)
            {
                this.Editor.EndEdit(EditEndingAction.Commit);
                // The re-entry check is posted at ContextIdle so it runs after focus and layout
                // have settled from ending the edit; in GotFocus mode a cell that still has focus
                // then begins editing again.
                this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (this.IsKeyboardFocusWithin && this.BeginEditTriggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.GotFocus)
                            this.BeginEdit();
                    }), DispatcherPriority.ContextIdle);
            }
            else
                this.Editor.CommitPendingChanges();


            // When the row is not in a row-level edit and the cell still holds an uncommitted
            // value, the content binding is pushed to the source now; inside a row edit the value
            // waits for the row's commit. ParentRow must be set for this line.
            if (!this.ParentRow.IsEditing && this.IsDirty)
                CommitPendingChanges();
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Called when the <see cref="T:System.Windows.Controls.ContentControl"/> template is applied to the control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // This flag gates SetupEditorEventHandlers and SetPropertiesFromDefinition, which both
            // return early until a template exists; it is never reset.
            _IsTemplateApplied = true;
            // When the template has no part named "Editor" of this type, Editor stays null and
            // every editing path returns early.
            this.Editor = this.GetTemplateChild("Editor") as EditingContentControl;
            // Editor handlers can only be attached once the editor exists, so an IsEditable value
            // set before the template was applied is acted on here.
            if (this.IsEditable)
                SetupEditorEventHandlers();

            // The enabled state is mapped straight to the "Normal" or "Disabled" visual state each
            // time IsEnabled changes.
            this.IsEnabledChanged += (a, b) => VisualStateManager.GoToState(this, this.IsEnabled ? "Normal" : "Disabled", true);

            // When no value has been set on the cell, SelectOnHandledMouseEvent follows the row's
            // setting through a one-way binding; a value set directly on the cell takes
            // precedence.
            if (this.ParentRow != null &&
                DependencyExtensions.IsUnsetValue(SelectOnHandledMouseEventProperty, this))
                this.Bind(SelectOnHandledMouseEventProperty, this.ParentRow, "SelectOnHandledMouseEvent", BindingMode.OneWay);

            // The selection state is re-applied because a freshly applied template starts without
            // any visual state.
            GoToSelectionState();
        }

        /// <summary>
        /// Called when an unhandled key down event occurred.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Continue lets directional navigation move focus out of the cell to neighbouring
            // elements instead of cycling or stopping inside it.
            KeyboardNavigation.SetDirectionalNavigation(this, KeyboardNavigationMode.Continue);

            // While editing, Right, Left, Tab and Shift+Tab are marked handled only when focus
            // really moved somewhere new, so keys that move nothing stay unhandled and continue
            // bubbling to the row and table.
            if (this.IsEditing)
            {
                if (e.Key == Key.Right)
                {
                    // Right moves focus away from the cell; the key counts as handled only if the
                    // focused element differs afterwards.
                    var currentFocus = Keyboard.FocusedElement;
                    if (this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right)))
                        e.Handled = !ReferenceEquals(currentFocus, Keyboard.FocusedElement);
                }
                else if (e.Key == Key.Left)
                {
                    // Left moves to the previous element starting from the element that currently
                    // holds focus, such as a control inside the editor, rather than from the cell.
                    var c = Keyboard.FocusedElement as UIElement;
                    // The key stays unhandled when focus ended where it started, on the editor or
                    // on the cell itself, so a move that merely returns to the cell's own hosts is
                    // left to outer navigation.
                    if (c.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                        e.Handled = !ReferenceEquals(c, Keyboard.FocusedElement) && !ReferenceEquals(Keyboard.FocusedElement, this.Editor) &&
                            !ReferenceEquals(Keyboard.FocusedElement, this);
                }
                else if (e.Key == Key.Tab)
                {
                    // Plain Tab behaves like Right and Shift+Tab like Left; any other modifier
                    // combination is not handled here.
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        var currentFocus = Keyboard.FocusedElement;
                        if (this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right)))
                            e.Handled = !ReferenceEquals(currentFocus, Keyboard.FocusedElement);
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        var c = Keyboard.FocusedElement as UIElement;
                        if (c.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                            e.Handled = !ReferenceEquals(c, Keyboard.FocusedElement) && !ReferenceEquals(Keyboard.FocusedElement, this.Editor) &&
                                !ReferenceEquals(Keyboard.FocusedElement, this);
                    }
                }
                // Returning here keeps the Enter handling below from running while the cell is in
                // edit mode.
                return;
            }
            else if (e.Key == Key.Return)
            {
                // Enter toggles selection only when the table is in Multiple selection mode; in
                // the other modes the key is left unhandled.
                if(this.ParentRow.ParentTable.SelectionMode == SelectionMode.Multiple && this.IsSelectableInternal)
                {
                    IsSelected = !IsSelected;
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Occurs when the user attempts to enter text
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            // During editing the typed text is left for the editor.
            if (IsEditing) return;

            // Text input may start editing when the cell is editable and CanBeginEdit accepts
            // PreviewTextInputEvent for the trigger mode; the selected test counts either the cell
            // or its row. For example, ClickOrKeyDownSelected on an unselected cell in an
            // unselected row leaves the text unhandled.
            e.Handled = this.IsEditable && CanBeginEdit(e.RoutedEvent, this.BeginEditTriggerMode, this.IsSelected || ParentRow.IsSelected);
            if (e.Handled)
            {

                string s = e.Text;
                // Text that is empty or only whitespace starts editing with no initial value
                // instead of a blank one.
                if (string.IsNullOrWhiteSpace(s))
                    s = null;

                // Any character that is neither a letter, a digit nor punctuation blocks editing.
                // For example "a" begins an edit holding "a", while "+" is a math symbol rather
                // than punctuation, so no edit starts even though the input has already been
                // marked handled.
                bool doBeginEdit = true;
                if (s != null)
                    foreach (var c in s)
                        if (!char.IsLetterOrDigit(c) && !char.IsPunctuation(c))
                            doBeginEdit = false;

                if (doBeginEdit)
                    this.BeginEdit(s);
            }
        }

        private bool SelectOnHandledMouseEventInternal
        {
            // A handled mouse event still selects when either the cell allows it or the row uses
            // row-level editing; mouse down, mouse up and PreviewMouseDown all consult this.
            get { return this.SelectOnHandledMouseEvent || this.ParentRow.IsByRowEditingEnabled; }
        }

        /// <summary>
        /// Called when the left mouse button is released to capture mouse.
        /// </summary>
        /// <param name="mouseButtonEventArgs">Event information.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs mouseButtonEventArgs)
        {
            // Releases the capture taken in HandleClick for drag selection, which ends the
            // extended selection tracked in OnMouseMove.
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            base.OnMouseLeftButtonUp(mouseButtonEventArgs);
        }
        /// <summary>
        /// Called when this element or any descendants receive an mouse button down event.
        /// </summary>
        /// <param name="e">Event information.</param>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // Cells that cannot be selected, or that are editing, skip click handling entirely so
            // the editor receives mouse input undisturbed.
            if (!this.IsSelectableInternal || this.IsEditing) return;
            // MouseSelectMode limits which button selects: Left requires the left button to be
            // down and Right the right button; any other mode passes both checks.
            if (this.ParentRow.ParentTable.MouseSelectMode == MouseSelectMode.Left && e.LeftButton != MouseButtonState.Pressed) return;
            if (this.ParentRow.ParentTable.MouseSelectMode == MouseSelectMode.Right && e.RightButton != MouseButtonState.Pressed) return;

            var currentActiveRow = this.ParentRow.ParentTable.GetActiveRow();
            // Clicking into a different row first commits that active row when it is dirty.
            if (currentActiveRow != ParentRow && currentActiveRow != null)
            {
                if (currentActiveRow.IsDirty)
                    currentActiveRow.CommitEdit(DataGridEditingUnit.Row, true);

                // When that row keeps keyboard focus while it has errors and still has an error
                // after the commit attempt, the mouse down is marked handled, which stops this
                // cell from being selected or focused.
                if (currentActiveRow.KeepKeyboardFocusWhenHasErrorInternal && currentActiveRow.HasError)
                    e.Handled = true;
            }
            if (!e.Handled)
            {
                // While a click whose handled events may not select is processed, the table's
                // active item stops following focus; HandleClick resets this to false.
                ParentRow.ParentTable.ActiveItemHelper.ActiveItemShouldNotFollowFocus = !SelectOnHandledMouseEventInternal;
                // Without drag and drop on the table, selection happens on mouse down through a
                // one-shot handler that also sees handled events. With the table as a drag source,
                // selection is deferred to HandleMouseUp, leaving the press free to start a drag.
                if (!DragDrop.GetIsDragSource(ParentRow.ParentTable))
                {
                    this.AddHandler(MouseDownEvent, new MouseButtonEventHandler(HandleMouseDown), true);
                }
            }
        }

        private static void HandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The class handler is registered only for this type, so the sender is always a cell.
            var cell = (AdvCellControl)sender;
            // Handled mouse ups are ignored unless SelectOnHandledMouseEventInternal allows them.
            if (e.Handled && !cell.SelectOnHandledMouseEventInternal) return;
            // Mouse up selects only when the table is a drag source; otherwise the mouse-down path
            // has already done the work.
            if (DragDrop.GetIsDragSource(cell.ParentRow.ParentTable))
                cell.HandleClick(e);
        }

        private void HandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The handler removes itself first so it runs once per PreviewMouseDown; removal
            // matches because delegates to the same instance method compare equal.
            this.RemoveHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(HandleMouseDown));
            if (e.Handled && !this.SelectOnHandledMouseEventInternal) return;
            this.HandleClick(e);
        }

        private void HandleClick(MouseButtonEventArgs e)
        {
            // Clears the flag set in OnPreviewMouseDown, so the active item follows focus again.
            ParentRow.ParentTable.ActiveItemHelper.ActiveItemShouldNotFollowFocus = false;
            // The state is captured before DoSelect, so trigger modes that require a selected cell
            // look at the state before this click. For example, with ClickSelected the first click
            // on an unselected cell only selects it, and the second click begins editing.
            var wasSelected = IsSelected;

            if (this.IsSelectableInternal)
                this.DoSelect();

            // Only unhandled clicks move focus, start editing or capture the mouse.
            if (!e.Handled)
            {
                // When immediate focus fails, another attempt is queued on the dispatcher.
                if (!this.Focus())
                    this.Dispatcher.BeginInvoke(new Func<bool>(this.Focus));
                // Starting an edit returns at once, which skips the mouse capture used for drag
                // selection.
                if (this.IsEditable)
                    if (CanBeginEdit(e.RoutedEvent, this.BeginEditTriggerMode, wasSelected || this.ParentRow.IsSelected))
                    {
                        this.BeginEdit();
                        return;
                    }
                // Capture lets OnMouseMove extend the selection by dragging in Multiple and
                // Extended modes when the table is not a drag source; OnMouseLeftButtonUp releases
                // it.
                if (this.IsSelected && this.ParentRow.ParentTable.SelectionMode != SelectionMode.Single
                    &&!DragDrop.GetIsDragSource(ParentRow.ParentTable))
                    this.CaptureMouse();
            }
            else if (!this.IsKeyboardFocusWithin)
            {
                // For a handled click that did not put focus inside the cell, the row is focused
                // without a focus visual and this column is recorded as the focused column, so
                // keyboard navigation continues from here.
                this.ParentRow.FocusNoVisual();
                this.CellDefinition.ParentCollection.FocusedColumn = CellDefinition;
            }
        }
        /// <summary>
        /// Called when the left mouse button is double clicked.
        /// </summary>
        /// <param name="e">Event Data.</param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            // While editing, double clicks are consumed so they do not bubble further up.
            if(this.IsEditing)
            {
                e.Handled = true;
                return;
            }

            // CanBeginEdit with MouseDoubleClickEvent accepts DoubleClick and DoubleClickOrKeyDown
            // unconditionally, and their Selected variants only when the cell or its row is
            // selected.
            e.Handled = this.IsEditable && CanBeginEdit(e.RoutedEvent, this.BeginEditTriggerMode, this.IsSelected || ParentRow.IsSelected);
            if (e.Handled)
                this.BeginEdit();
        }
        /// <summary>
        /// Called when the mouse is moved over the cell.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // A captured mouse with the left button held means a drag selection is in progress.
            if (IsMouseCaptured && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // The table is hit-tested at the pointer, and the cell under it becomes the far
                // end of the extended selection when it is selectable and the mode is not Single.
                var cell = this.ParentRow.ParentTable.HitTestForOne<AdvCellControl>(e.GetPosition(this.ParentRow.ParentTable));
                if (cell != null && cell.IsSelectableInternal && this.ParentRow.ParentTable.SelectionMode != SelectionMode.Single)
                    this.ParentRow.ParentTable.DoExtendedSelection(cell);
            }
            else
            {
                // Without a drag, highlighting tracks hover as allowed by CanHighlight, and the
                // base handler runs only in this branch.
                this.IsHighlighted = this.CanHighlight;
                base.OnMouseMove(e);
            }
        }

        /// <summary>
        /// Occurs when a MouseLeave attached event reaches an element
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Leaving the cell always clears the highlight regardless of HotTrack.
            this.IsHighlighted = false;
            base.OnMouseLeave(e);
        }
        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the FrameworkElement-derived class.
        /// </summary>
        /// <param name="constraint">The available size that parent elements can give to child elements.</param>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            var size = base.MeasureOverride(constraint);

            // A finite width constraint is reported as the desired width so the cell fills its
            // column. For example, a constraint of 120 with content measuring 40 gives 120, while
            // an infinite, NaN or MaxValue width keeps the content's own width; height always
            // comes from the content.
            if (constraint.Width != Double.MaxValue && !Double.IsNaN(constraint.Width) && !Double.IsInfinity(constraint.Width))
                size.Width = constraint.Width;
            return size;
        }

        /// <summary>
        /// Called when the value of IsKeyboardFocusWithin propert yon the cell changes.
        /// </summary>
        /// <param name="e">Event argument.</param>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);

            // Without an editor nothing below runs, so such cells never enter the Focused or
            // Unfocused visual states.
            if (this.Editor == null) return;

            if (this.IsKeyboardFocusWithin)
            {
                if (this.IsEditable)
                {
                    // GotFocus mode begins editing as soon as focus enters the cell; the other
                    // modes only hand focus on to the editor, at ContextIdle, when it is not
                    // already inside it.
                    if (this.BeginEditTriggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.GotFocus)
                        this.BeginEdit();
                    else if (!Editor.IsKeyboardFocusWithin)
                        this.Dispatcher.BeginInvoke(new Func<bool>(Editor.SetFocusInternal), DispatcherPriority.ContextIdle);
                }
            }
            else
            {
                // Losing focus to a dialog opened by the editor, or to a context menu within the
                // cell, does not commit.
                if(Editor.IsDialogWindowOpen == false && UIElementExtensions.IsContextMenuOpenWithin(this) == false)
                {
                    Window w = Window.GetWindow(this);
                    // Edit mode is left only when the cell has no window or its window is still
                    // active. When focus left because the window was deactivated, the pending
                    // value is committed but editing continues.
                    CommitEdit(w == null || w.IsActive);
                }
            }
            GoToFocusedState(this.IsKeyboardFocusWithin);
        }
        #endregion

        #region Internal and Virtual Implementation
        /// <summary>
        /// Marks the cell to be connected to the parent row and assumes its' provided CellDefinition settings.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="cellDefinition"></param>
        protected internal virtual void Connect(AdvRowControl row, ColumnDefinition cellDefinition)
        {
            // Reconnecting disconnects first, which unhooks the old definition's notifications and
            // clears local selection values before the new row is applied.
            if (this.IsConnected)
                this.Disconnect();

            this.ParentRow = row;
            // The row's DataContext is copied with SetCurrentValue only when it differs, so the
            // content binding resolves against the row's item.
            if (this.DataContext != this.ParentRow.DataContext)
                this.SetCurrentValue(DataContextProperty, this.ParentRow.DataContext);

            // Content and property bindings are rebuilt only when the column changes; reconnecting
            // to another row with the same definition relies on the DataContext change to refresh
            // the bound values.
            if (cellDefinition != this.CellDefinition)
            {
                if (this.CellDefinition != null)
                    this.CellDefinition.PropertyChanged -= this.HandleCellDefinitionPropertyChanged;
                this.CellDefinition = cellDefinition;
                // SetContentBinding reads ParentRow, so it must run after the row has been
                // assigned.
                SetContentBinding(this.CellDefinition);

                if (this.CellDefinition != null)
                {
                    // The column's CellStyle replaces the cell's Style only when one is set;
                    // otherwise the current style stays.
                    if (this.CellDefinition.CellStyle != null)
                        this.Style = this.CellDefinition.CellStyle;

                    EnsureEditorStyle(this.CellDefinition);

                    // The template is forced here because SetPropertiesFromDefinition returns
                    // early until a template has been applied.
                    if (!this._IsTemplateApplied)
                        this.ApplyTemplate();
                    SetPropertiesFromDefinition(this.CellDefinition);
                }
            }
            // The subscription is matched by the removal in Disconnect, which runs first on every
            // reconnect, and by the removal above when the definition changes.
            if (cellDefinition != null)
                cellDefinition.PropertyChanged += this.HandleCellDefinitionPropertyChanged;

            // We need to re-evaluate if the value has not been previously set.
            // The items collection orders the cells through the connect method.
            if (this.GetBindingExpression(IsSelectedProperty) == null)
                this.IsSelected = this.ParentRow.ParentTable.ShouldCellBeSelected(this);

            // The row is told it holds a selected cell; this line never sets the flag back to
            // false.
            if (this.IsSelected)
                this.ParentRow.IsCellSelectedWithin = true;

            GoToSelectionState();

            if (this.Editor != null)
                this.Editor.Connect();

            // Being set last means selection changes made during Connect raise neither Selected
            // nor Unselected, because HandleIsSelectedChanged raises those events only for
            // connected cells.
            IsConnected = true;
        }
        /// <summary>
        /// Unmarks the cell as connected to a row.
        /// </summary>
        protected internal virtual void Disconnect()
        {
            // Clearing the flag first keeps the IsSelected reset below from raising Unselected.
            IsConnected = false;
            if (this.CellDefinition != null)
                this.CellDefinition.PropertyChanged -= this.HandleCellDefinitionPropertyChanged;
            // Clearing these local values removes any binding or selection kept from the previous
            // row; the IsSelected reset still runs HandleIsSelectedChanged, which uses ParentRow,
            // and ParentRow is left assigned here.
            ClearValue(IsSelectableProperty);
            ClearValue(IsSelectedProperty);

            if (this.Editor != null)
                this.Editor.Disconnect();
        }
        /// <summary>
        /// Gets if the cell can be selected and this value takes in account the setting on parent row.
        /// </summary>
        protected virtual bool IsSelectableInternal
        {
            get
            {
                // Both the cell and its row must be selectable; a cell without a row falls back to
                // its own setting.
                var selectable = this.IsSelectable;
                if (selectable && this.ParentRow != null)
                    selectable = this.ParentRow.IsSelectable;
                return selectable;
            }
        }
        /// <summary>
        /// Raises the Selected event on this cell and any of its' overrides.
        /// </summary>
        protected virtual void OnSelected()
        {
            var args = new RoutedEventArgs(AdvCellControl.SelectedEvent, this);
            this.RaiseEvent(args);
        }
        /// <summary>
        /// Raises the Unselected event on this cell and any of its' overrides.
        /// </summary>
        protected virtual void OnUnselected()
        {
            var args = new RoutedEventArgs(AdvCellControl.UnselectedEvent, this);
            this.RaiseEvent(args);
        }
        /// <summary>
        /// Raises the BeforeSelected event on this cell and any of its' overrides.
        /// </summary>
        /// <param name="e">Event argument.</param>
        protected void OnBeforeSelected(RoutedEventArgs e)
        {
            // The caller reads Handled after this returns, which is how FireBeforeSelected learns
            // about a veto.
            this.RaiseEvent(e);
        }

        /// <summary>
        /// Raises the EditBeginning event.
        /// </summary>
        /// <param name="args">Event argument.</param>
        protected virtual void OnEditBeginning(RoutedEventArgs args)
        {
            this.RaiseEvent(args);
        }
        /// <summary>
        /// Raises the EditCommitted event.
        /// </summary>
        protected virtual void OnEditCommitted()
        {
            var args = new RoutedEventArgs(AdvCellControl.EditCommittedEvent, this);
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Raises the IsDirtyChanged event.
        /// </summary>
        protected virtual void OnIsDirtyChanged()
        {
            var args = new RoutedEventArgs(AdvCellControl.IsDirtyChangedEvent, this);
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Raises the IsEditingChanged event.
        /// </summary>
        protected virtual void OnIsEditingChanged()
        {
            var args = new RoutedEventArgs(AdvCellControl.IsEditingChangedEvent, this);
            this.RaiseEvent(args);
        }

        internal void CommitPendingChanges()
        {
            // Only a dirty cell with an editor has anything to commit.
            if (!IsDirty || this.Editor == null) return;
            if (Editor.IsDirty)
            {
                // Committing the editor can make the cell clean through
                // HandleEditorIsDirtyChanged, in which case there is nothing left to write.
                Editor.CommitPendingChanges();
                if (!this.IsDirty) return;
            }
            var binding = this.GetBindingExpression(ContentControl.ContentProperty);
            if (binding == null) return;
            // Content is written to the source through its binding; without a content binding the
            // cell stays dirty.
            binding.UpdateSource();
            // Only a write without validation error raises EditCommitted and clears IsDirty, so a
            // rejected value remains pending and a later commit retries it.
            if (!binding.HasError)
            {
                OnEditCommitted();
                IsDirty = false;
            }
        }
        internal void ClearPendingChanges()
        {
            if (!IsDirty || this.Editor == null) return;
            // Placeholder rows for new items have no source value, so their content is reset to
            // the default instead.
            if (!this.ParentRow.IsNewItemPlaceholderRow)
            {
                if (Editor.IsDirty)
                {
                    // Rolling back the editor can make the cell clean through
                    // HandleEditorIsDirtyChanged, which ends the work early.
                    Editor.ClearPendingChanges();
                    if (!IsDirty) return;
                }
                var binding = this.GetBindingExpression(ContentControl.ContentProperty);
                // UpdateTarget re-reads the source into Content, discarding what the user typed.
                if (binding != null && binding.ParentBinding != null)
                    binding.UpdateTarget();

                // Without row-level editing, an open edit transaction on the item collection is
                // cancelled as well, so the item returns to its state before the edit.
                if (!this.ParentRow.IsByRowEditingEnabled && this.ParentRow.ItemOwner != null)
                {
                    var col = this.ParentRow.ItemOwner.Items;
                    if (col != null && col.IsEditingItem)
                        col.CancelEdit();
                }
            }
            else
                SetContentFromDefaultValue(CellDefinition);
            // Reached on both branches, so any pending state is cleared whether content came from
            // the source or from defaults.
            IsDirty = false;
        }

        /// <summary>
        /// Maps the initiating event and trigger mode to a decision. Double click accepts
        /// DoubleClick and DoubleClickOrKeyDown, or their Selected variants when selected. KeyDown
        /// and PreviewTextInput accept ClickOrKeyDown and DoubleClickOrKeyDown, or their Selected
        /// variants when selected. Any other event, such as a mouse click, accepts Click and
        /// ClickOrKeyDown, or ClickSelected and ClickOrKeyDownSelected when selected. GotFocus
        /// never passes here; the focus path handles it.
        /// </summary>
        internal static bool CanBeginEdit(RoutedEvent initiatingEvent, BeginEditTriggerMode triggerMode, bool isSelected)
        {
            bool b = false;
            if (initiatingEvent == Control.MouseDoubleClickEvent)
            {
                if (triggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.DoubleClick || triggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.DoubleClickOrKeyDown)
                    b = true;
                else if (isSelected && (triggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.DoubleClickSelected || triggerMode == BeginEditTriggerMode.DoubleClickOrKeyDownSelected))
                    b = true;
            }
            else if (initiatingEvent == UIElement.KeyDownEvent)
            {
                if (triggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.ClickOrKeyDown || triggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.DoubleClickOrKeyDown)
                    b = true;
                else if (isSelected && (triggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.ClickOrKeyDownSelected || triggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.DoubleClickOrKeyDownSelected))
                    b = true;
            }
            else if(initiatingEvent == UIElement.PreviewTextInputEvent)
            {
                if (triggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.ClickOrKeyDown || triggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.DoubleClickOrKeyDown)
                    b = true;
                else if (isSelected && (triggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.ClickOrKeyDownSelected || triggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.DoubleClickOrKeyDownSelected))
                    b = true;
            }
            else
            {
                // For example, a single click with DoubleClickOrKeyDownSelected returns false
                // however the cell is selected, while ClickOrKeyDownSelected returns true only
                // when isSelected is true.
                if (triggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.Click || triggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.ClickOrKeyDown)
                    b = true;
                else if (isSelected)
                {
                    if (triggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.ClickSelected || triggerMode == DevComponents.WPF.Controls.BeginEditTriggerMode.ClickOrKeyDownSelected)
                        b = true;
                }
            }
            return b;
        }

        private void HandleEditorEditCommitted(object sender, EventArgs e)
        {
            // Without row-level editing each editor commit is written to the source at once.
            if (!this.ParentRow.IsByRowEditingEnabled)
                this.CommitPendingChanges();
            else if (this.ParentRow.ItemOwner != null)
            {
                // In row-level editing the value is written now only when the items view reports
                // CanCancelEdit, so the whole row edit can still be rolled back; otherwise the
                // value is merely validated and stays pending until the row commits.
                if (this.ParentRow.ItemOwner.Items.CanCancelEdit)
                    this.CommitPendingChanges();
                else
                {
                    var b = this.GetBindingExpression(ContentControl.ContentProperty);
                    if (b != null) b.ValidateWithoutUpdate();
                }
            }
        }

        private void HandleEditorIsDirtyChanged(object sender, EventArgs e)
        {
            // An editor change always makes the cell dirty.
            if (Editor.IsDirty)
                IsDirty = true;
            else
            {
                var b = this.GetBindingExpression(ContentControl.ContentProperty);
                // The cell becomes clean only when the source property, read at the binding path,
                // equals the cell's Content. For example, source "A" with Content "A" clears
                // IsDirty, while Content "B" keeps it, and two null values also count as equal. A
                // binding error, a missing data item or a missing path keeps the cell dirty.
                if (b != null && !b.HasError && b.DataItem != null && b.ParentBinding.Path != null)
                {
                    var v = b.DataItem.GetPropertyValue(b.ParentBinding.Path.Path);
                    var vc = this.Content;
                    if ((vc != null && vc.Equals(v)) || (vc == null && v == null))
                        IsDirty = false;
                }
            }
        }

        private void HandleEditorIsEditingChanged(object sender, EventArgs e)
        {
            // The cell reports editing only when it is editable and its editor is editing.
            this.IsEditing = this.IsEditable && Editor.IsEditing;
        }

        private void HandleEditorUserChangedValue(object sender, EventArgs e)
        {
            // A value change made while the cell carries a validation error is committed in the
            // editor at once instead of being held pending.
            bool isInvalid = Validation.GetHasError(this);
            if (isInvalid) Editor.CommitPendingChanges();
        }

        private void HandleIsDirtyChanged(bool newIsDirty)
        {
            OnIsDirtyChanged();
        }

        private void HandleIsEditingChanged(bool p)
        {
            // The visual state is updated before IsEditingChanged is raised, so handlers observe
            // the new state.
            this.GoToEditingState();
            this.OnIsEditingChanged();
        }

        private void HandleIsSelectedChanged(bool newIsSelected)
        {
            // The table learns whether the change came from a user click, a flag set by DoSelect;
            // resetting it makes later programmatic changes count as non-user changes.
            this.ParentRow.ParentTable.NotifyCellIsSelectedChanged(this, this._UserChangedIsSelected);
            this._UserChangedIsSelected = false;
            if (newIsSelected)
            {
                // While selected, the cell tracks the table's activation so GoToSelectionState can
                // switch between active and inactive selected looks.
                ParentRow.ParentTable.IsActiveChanged += HandleParentTableIsActiveChanged;
                // The row's item is recorded in the column's selected-row list at most once; the
                // Contains checks avoid duplicates and failed removals.
                if (!this.CellDefinition.SelectedCellRowItems.Contains(this.ParentRow.Item))
                    this.CellDefinition.SelectedCellRowItems.Add(this.ParentRow.Item);
                if (this.IsConnected)
                    this.OnSelected();
            }
            else
            {
                ParentRow.ParentTable.IsActiveChanged -= HandleParentTableIsActiveChanged;
                if (this.CellDefinition.SelectedCellRowItems.Contains(this.ParentRow.Item))
                    this.CellDefinition.SelectedCellRowItems.Remove(this.ParentRow.Item);
                if (this.IsConnected)
                    this.OnUnselected();
            }

            this.GoToSelectionState();
        }

        private void HandleParentTableIsActiveChanged(object sender, EventArgs e)
        {
            GoToSelectionState();
        }

        /// <summary>
        /// Runs from OnApplyTemplate and whenever IsEditable changes; it does nothing until the
        /// template and editor exist, and otherwise attaches or detaches every editor handler
        /// according to IsEditable.
        /// </summary>
        private void SetupEditorEventHandlers()
        {
            if (this.Editor == null || !this._IsTemplateApplied) return;

            if (this.IsEditable)
            {
                Editor.IsEditingChanged += HandleEditorIsEditingChanged;
                Editor.IsDirtyChanged += HandleEditorIsDirtyChanged;
                Editor.EditCommitted += HandleEditorEditCommitted;
                Editor.UserChangedValue += HandleEditorUserChangedValue;
                // Validation errors raised by the editor are relayed to the cell's content binding
                // by HandleValidationErrorEvent.
                Editor.AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(HandleValidationErrorEvent));
            }
            else
            {
                Editor.IsEditingChanged -= HandleEditorIsEditingChanged;
                Editor.IsDirtyChanged -= HandleEditorIsDirtyChanged;
                Editor.EditCommitted -= HandleEditorEditCommitted;
                Editor.UserChangedValue -= HandleEditorUserChangedValue;
                Editor.RemoveHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(HandleValidationErrorEvent));
            }
        }

        private void HandleValidationErrorEvent(object sender, ValidationErrorEventArgs e)
        {
            // Only errors raised on the editor itself are relayed, not those bubbling up from
            // controls inside it.
            if (e.OriginalSource != Editor) return;
            var b = this.GetBindingExpression(ContentControl.ContentProperty);
            // Added errors mark the content binding invalid, so the cell shows the error. A
            // removed error re-runs the content binding's validation rules without writing to the
            // source, which clears the mark unless those rules fail as well.
            if (e.Action == ValidationErrorEventAction.Added)
                Validation.MarkInvalid(b, e.Error);
            else
                b.ValidateWithoutUpdate();
        }

        private bool DoSelect() // returns true if the current IsSelected value has changed.
        {
            var table = this.ParentRow.ParentTable;
            // Single mode only ever selects; clicking an already selected cell falls through to
            // the final false.
            if (table.SelectionMode == SelectionMode.Single && !IsSelected)
                return IsSelected = _UserChangedIsSelected = true;

            else if (table.SelectionMode == SelectionMode.Multiple)
            {
                _UserChangedIsSelected = true;
                // Multiple mode toggles on every click, for example selected becomes unselected.
                IsSelected = !IsSelected;
                return true;
            }
            else if (table.SelectionMode == SelectionMode.Extended)
            {
                // In Extended mode exactly Ctrl toggles and exactly Shift extends from the table's
                // anchor; any other modifiers act like a plain click.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    _UserChangedIsSelected = true;
                    IsSelected = !IsSelected;
                    return true;
                }
                else if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    table.DoExtendedSelection(this);
                    return true;
                }
                else
                {
                    // A plain click on the only selected cell changes nothing and returns false.
                    // When several cells are selected, the table clears them all and this cell is
                    // then selected again alone.
                    if (this.IsSelected)
                    {
                        if (table.SelectedCells.Count > 1)
                            table.ClearSelection();
                        else return false;
                    }
                    return IsSelected = _UserChangedIsSelected = true;
                }
            }
            return false;
        }
        private bool CanHighlight
        {
            // Highlighting requires a row, a selectable cell and HotTrack enabled on the table.
            get { return this.ParentRow != null && (this.IsSelectableInternal && this.ParentRow.ParentTable.HotTrack); }
        }
        private bool FireBeforeSelected()
        {
            var e = new RoutedEventArgs(AdvCellControl.BeforeSelectedEvent, this);
            OnBeforeSelected(e);
            // True means a handler vetoed the selection.
            return e.Handled;
        }
        private void GoToCommonState()
        {
            string state;

            // Disabled takes precedence over highlighting.
            if (this.IsEnabled)
            {
                if (this.IsHighlighted)
                    state = "Highlighted";
                else
                    state = "Normal";
            }
            else
                state = "Disabled";
            VisualStateManager.GoToState(this, state, true);
        }
        private void GoToSelectionState()
        {
            string state;
            // Precedence is cell selection, then column selection, then Unselected. When the table
            // is selection-focus-aware and inactive, both selected kinds use "SelectedInactive";
            // otherwise a cell selected only through its column shows "SelectedByColumn".
            if (this.IsSelected)
            {
                if (this.ParentRow.ParentTable.IsSelectionFocusAware && !this.ParentRow.ParentTable.IsActive)
                    state = "SelectedInactive";
                else
                    state = "Selected";
            }
            else if (this.CellDefinition != null && this.CellDefinition.IsSelected)
            {

                if (this.ParentRow.ParentTable.IsSelectionFocusAware && !this.ParentRow.ParentTable.IsActive)
                    state = "SelectedInactive";
                else
                    state = "SelectedByColumn";
            }
            else
                state = "Unselected";

            VisualStateManager.GoToState(this, state, true);
        }
        private void GoToEditingState()
        {
            VisualStateManager.GoToState(this, (this.IsEditing ? "Editing" : "NotEditing"), true);
        }
        private void GoToFocusedState(bool focused)
        {
            VisualStateManager.GoToState(this, (focused ? "Focused" : "Unfocused"), true);
        }
        private void SetContentBinding(ColumnDefinition cellDefinition)
        {
            // Placeholder rows for new items get default content and no binding.
            if (this.ParentRow.IsNewItemPlaceholderRow)
                SetContentFromDefaultValue(cellDefinition);
            else
            {
                // The local Content is cleared first; if a value still remains from another
                // source, such as a style, that value is kept and no binding is set.
                this.ClearValue(ContentProperty);
                if (this.Content != null) return;

                if (cellDefinition == null) return;
                var binding = cellDefinition.Binding;
                // A column with neither a binding nor a Style gets an empty Binding, which binds
                // Content to the DataContext itself, that is, the whole row item. A column with a
                // Style but no binding leaves Content unbound.
                if (binding == null && cellDefinition.Style == null)
                    binding = new Binding();

                if (binding != null)
                {
                    var b = this.SetBinding(ContentProperty, binding);
                    // Validating right away lets an invalid source value show its error as soon as
                    // the cell is displayed.
                    if (b != null)
                        b.ValidateWithoutUpdate();
                }
            }
        }
        private void SetContentFromDefaultValue(ColumnDefinition cellDefinition)
        {
            // The editor's settings are preferred over the column's, and the column's are used
            // only when the editor has none.
            var es = this.Editor != null ? this.Editor.EditorSettings : null;
            if (es == null && cellDefinition != null)
                es = cellDefinition.EditorSettings;
            if (es != null)
            {
                // An explicit placeholder value wins; otherwise the default of the property type
                // is used. With neither set, Content stays as it was.
                if (es.NewItemPlaceholderValue != null)
                    this.Content = es.NewItemPlaceholderValue;
                else if (es.PropertyType != null)
                    this.Content = TypeExtensions.DefaultValue(es.PropertyType);
            }
        }
        private void HandleCellDefinitionPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var cd = this.CellDefinition;
            // CellStyle is assigned directly, so a column style set to null also resets the cell's
            // Style; properties not listed here are ignored.
            if (e.Property == ColumnDefinition.CellStyleProperty)
                this.Style = CellDefinition.CellStyle;
            else if (e.Property == ColumnDefinition.CellEditorStyleProperty)
                EnsureEditorStyle(cd);
            else if (e.Property == ColumnDefinition.IsSelectedProperty)
                HandleColumnDefinitionIsSelectedChanged((bool)e.NewValue);
            else if (e.Property == ColumnDefinition.VisibilityProperty)
                SetPropertyBinding(cd, e.Property, VisibilityProperty);
            else if (e.Property == ColumnDefinition.CellForegroundProperty)
                SetPropertyBinding(cd, ColumnDefinition.CellForegroundProperty, ForegroundProperty);
            else if (e.Property == ColumnDefinition.StringFormatProperty)
                SetPropertyBinding(cd, ColumnDefinition.StringFormatProperty, ContentControl.ContentStringFormatProperty);
            else if (e.Property == ColumnDefinition.CellContentTemplateProperty)
                SetPropertyBinding(cd, ColumnDefinition.CellContentTemplateProperty, ContentTemplateProperty);
            else if (e.Property == ColumnDefinition.CellEditTemplateProperty)
                SetPropertyBinding(cd, ColumnDefinition.CellEditTemplateProperty, EditTemplateProperty);
            else if (e.Property == ColumnDefinition.BeginEditTriggerModeProperty)
                SetPropertyBinding(cd, ColumnDefinition.BeginEditTriggerModeProperty, BeginEditTriggerModeProperty);
            else if (e.Property == ColumnDefinition.CellIsEditableProperty)
                SetPropertyBinding(cd, ColumnDefinition.CellIsEditableProperty, IsEditableProperty);
            else if (e.Property == ColumnDefinition.CellIsSelectableProperty)
                SetPropertyBinding(cd, ColumnDefinition.CellIsSelectableProperty, IsSelectableProperty);
            else if (e.Property == ColumnDefinition.CellHorizontalContentAlignmentProperty)
                SetPropertyBinding(cd, ColumnDefinition.CellHorizontalContentAlignmentProperty, ContentControl.HorizontalContentAlignmentProperty);
            else if (e.Property == ColumnDefinition.CellVerticalContentAlignmentProperty)
                SetPropertyBinding(cd, ColumnDefinition.CellVerticalContentAlignmentProperty, ContentControl.VerticalContentAlignmentProperty);
            else if (e.Property == ColumnDefinition.CellPaddingProperty)
                SetPropertyBinding(cd, ColumnDefinition.CellPaddingProperty, ContentControl.PaddingProperty);
        }
        private void SetPropertiesFromDefinition(ColumnDefinition cellDefinition)
        {
            // Bindings are created only after the template has been applied; Connect forces the
            // template before calling this.
            if (!_IsTemplateApplied || cellDefinition == null) return;

            SetPropertyBinding(cellDefinition, ColumnDefinition.CellForegroundProperty, ForegroundProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.StringFormatProperty, ContentControl.ContentStringFormatProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.VisibilityProperty, VisibilityProperty);
            // Unlike the other column settings, ContentTemplate is copied once rather than bound,
            // and later changes arrive through HandleCellDefinitionPropertyChanged.
            this.ContentTemplate = cellDefinition.CellContentTemplate;
            SetPropertyBinding(cellDefinition, ColumnDefinition.CellEditTemplateProperty, EditTemplateProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.BeginEditTriggerModeProperty, BeginEditTriggerModeProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.CellIsEditableProperty, IsEditableProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.CellIsSelectableProperty, IsSelectableProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.CellHorizontalContentAlignmentProperty, ContentControl.HorizontalContentAlignmentProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.CellVerticalContentAlignmentProperty, ContentControl.VerticalContentAlignmentProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.CellPaddingProperty, ContentControl.PaddingProperty);
            // The binding path comes from the property's Name, so this binds the column's ToolTip
            // to the cell's ToolTip.
            SetPropertyBinding(cellDefinition, FrameworkContentElement.ToolTipProperty, ToolTipProperty);
            // The error template is copied only when the column has one and the cell has none
            // beyond default-style values, so a template set on the cell or its own style wins.
            if (!DependencyExtensions.IsUnsetValue(Validation.ErrorTemplateProperty, CellDefinition))
            {
                if (DependencyExtensions.IsUnsetValue(Validation.ErrorTemplateProperty, this, BaseValueSource.Default, BaseValueSource.DefaultStyle,
                    BaseValueSource.DefaultStyleTrigger))
                    Validation.SetErrorTemplate(this, Validation.GetErrorTemplate(CellDefinition));
            }
        }
        private void SetPropertyBinding(ColumnDefinition cellDefinition, DependencyProperty definitionProperty,
            DependencyProperty propertyToSet)
        {
            // The binding source is always the current CellDefinition property, which Connect
            // assigns before the first call.
            var cd = this.CellDefinition;
            // The local value is cleared first so that a value supplied by the cell's style can be
            // detected.
            this.ClearValue(propertyToSet);
            // A binding is created when the column's value counts as set, or when the cell has no
            // value from any other source. For example, a style setting Padding while the column
            // leaves Padding unset keeps the style value, whereas a column Padding replaces it.
            // Because the binding is two-way, assigning one of these cell properties also writes
            // back to the column.
            if (!DependencyExtensions.IsUnsetValue(definitionProperty, cd) || DependencyExtensions.IsUnsetValue(propertyToSet, this))
                this.SetBinding(propertyToSet, new Binding(definitionProperty.Name) { Source = cd, Mode = BindingMode.TwoWay });
        }
        private void HandleColumnDefinitionIsSelectedChanged(bool isSelected)
        {
            // When the whole column becomes selected, the cell's own selection is dropped so the
            // two do not coexist; the column-selected look comes from GoToSelectionState.
            if (isSelected && this.IsSelected)
                this.IsSelected = false;
            this.GoToSelectionState();
        }
        private void EnsureEditorStyle(ColumnDefinition cellDefinition)
        {
            Style style;
            // An explicit CellEditorStyle wins; otherwise the editor settings supply a style for
            // this table, and the result may be null.
            if (cellDefinition.CellEditorStyle != null)
                style = cellDefinition.CellEditorStyle;
            else
                style = cellDefinition.EditorSettings != null ? cellDefinition.EditorSettings.GetEditorStyle(this.ParentRow.ParentTable) : null;

            if (this.EditorStyle != style)
            {
                // The new style is applied as a local value only when, after clearing, no other
                // source such as a style setter provides EditorStyle.
                this.ClearValue(EditorStyleProperty);
                if (DependencyExtensions.IsUnsetValue(EditorStyleProperty, this))
                    this.SetValue(EditorStyleProperty, style);
            }
        }

        /// <summary>
        /// Set once in OnApplyTemplate and never reset; it tells Connect whether the template must
        /// be forced.
        /// </summary>
        private bool _IsTemplateApplied;
        /// <summary>
        /// Set by DoSelect just before changing IsSelected, then read and reset by
        /// HandleIsSelectedChanged to tell user clicks from programmatic changes.
        /// </summary>
        private bool _UserChangedIsSelected;
        #endregion
    }
}
