using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VisualState = System.Windows.VisualStateManager;

namespace DevComponents.WPF.Controls
{
  /// <summary>Represents a column header for a virtualizing panel.</summary>
  public class ColumnHeader : ContentControl
  {
    #region Events

    /// <summary>Event routed when the mouse is over and is about to open the default ContextMenu.</summary>
    public static readonly RoutedEvent OpeningBuiltInContextMenuEvent = EventManager.RegisterRoutedEvent("OpeningBuiltInContextMenu", RoutingStrategy.Bubble, typeof(OpeningBuiltInContextMenuEventHandler), typeof(ColumnHeader));
    /// <summary>Identifies the Click routed event.</summary>
    public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColumnHeader));

    #endregion

    private Point _MouseDownPosition;
    private ColumnPresenter _ColumnPresenter;

    #region Public Events

    /// <summary>Event routed when the mouse is over the header and is about to open the default ContextMenu.</summary>
    public event OpeningBuiltInContextMenuEventHandler OpeningBuiltInContextMenu
    {
      add { AddHandler(OpeningBuiltInContextMenuEvent, value); }
      remove { RemoveHandler(OpeningBuiltInContextMenuEvent, value); }
    }
    /// <summary>Occurs when a ColumnHeader object is clicked.</summary>
    public event RoutedEventHandler Click
    {
      add { AddHandler(ClickEvent, value); }
      remove { RemoveHandler(ClickEvent, value); }
    }

    #endregion

    static ColumnHeader()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ColumnHeader), new FrameworkPropertyMetadata(typeof(ColumnHeader)));
    }

    /// <summary>
    /// Default constructor
    /// </summary>
    public ColumnHeader()
    {
      // This lets the header hold mouse capture during a drag without breaking drag-and-drop.
      DragDrop.SetCapturesMouseOk(this, true);
    }

    #region Click Logic

    /// <summary>
    /// Represents the ClickMode as a dependency property.
    /// </summary>
    public static readonly DependencyProperty ClickModeProperty = ButtonBase.ClickModeProperty.AddOwner(typeof(ColumnHeader));
    /// <summary>
    /// Gets or sets the mouse action required to activate a control.
    /// </summary>
    public ClickMode ClickMode
    {
      get { return (ClickMode)GetValue(ClickModeProperty); }
      set { SetCurrentValue(ClickModeProperty, value); }
    }
    internal event SelectionExtendedEventHandler SelectionExtended;

    #endregion

    #region Commands

    /// <summary>
    /// Represents the Command as a dependency property.
    /// </summary>
    public static readonly DependencyProperty CommandProperty = ButtonBase.CommandProperty.AddOwner(typeof(ColumnHeader));
    /// <summary>
    /// Gets or sets the command to invoke when this button is pressed.
    /// </summary>
    public System.Windows.Input.ICommand Command
    {
      get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); }
      set { SetCurrentValue(CommandProperty, value); }
    }
    /// <summary>
    /// Represents the CommandParameter as a dependency property.
    /// </summary>
    public static readonly DependencyProperty CommandParameterProperty = ButtonBase.CommandParameterProperty.AddOwner(typeof(ColumnHeader));
    /// <summary>
    /// Gets or sets the parameter to pass to the Command property of a RepeatButton.
    /// </summary>
    public System.Windows.Input.ICommand CommandParameter
    {
      get { return GetValue(CommandParameterProperty) as System.Windows.Input.ICommand; }
      set { SetCurrentValue(CommandParameterProperty, value); }
    }

    #endregion

    /// <summary>Called when the template's tree has been generated.</summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // The presenter is looked up from the visual tree each time the template is applied. Every
      // state and foreground update depends on it.
      _ColumnPresenter = this.GetVisualParent<ColumnPresenter>();
      if (_ColumnPresenter != null)
        UpdateForeground(GetCommonState(), _ColumnPresenter.GetSelectionState());
    }

    /// <summary>
    /// When invoked, raises the Click event and executes the Command if it can execute.
    /// </summary>
    protected virtual void OnClick()
    {
      var newEvent = new RoutedEventArgs(ClickEvent, this);
      RaiseEvent(newEvent);

      var parameter = GetValue(CommandParameterProperty);
      if (Command != null && Command.CanExecute(parameter))
        Command.Execute(parameter);
    }

    #region Mouse logic

    /// <summary>Called before the <see cref="E:System.Windows.UIElement.ContextMenuOpening" /> event occurs.</summary>
    /// <param name="e">Information about the routed event.</param>
    protected override void OnContextMenuOpening(ContextMenuEventArgs e)
    {
      if (ContextMenu != null)
        return;

      // This assumes the template has already been applied, so that _ColumnPresenter was found. A
      // user-supplied ContextMenu always takes precedence over the built-in one.
      var columnDef = _ColumnPresenter.ColumnDefinition;

      if (!columnDef.ParentCollection.IsContextMenuEnabled)
        return;

      OpenDefaultContextMenu(columnDef);
    }

    /// <summary>Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseDown" /> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.</summary>
    /// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs" /> that contains the event data.</param>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      _MouseDownPosition = e.GetPosition(this);

      this.Focus();

      var isClickable = IsClickable();
      var clickMode = ClickMode;

      // The check is written as "!= false", so with Press mode the click fires exactly when the
      // header is clickable. In Release mode the press only captures the mouse, and the click is
      // raised on button up.
      if (clickMode == ClickMode.Press && isClickable != false)
      {
        e.Handled = true;
        OnClick();
      }
      else if (clickMode == ClickMode.Release)
      {
        if (isClickable)
        {
          CaptureMouse();
          e.Handled = true;
        }
      }

      GoToCommonState();

      // The base handler runs only when no click logic consumed the press.
      if (!e.Handled)
        base.OnMouseLeftButtonDown(e);
    }

    /// <summary>Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseUp" /> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.</summary>
    /// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs" /> that contains the event data. The event data reports that the left mouse button was released.</param>
    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      // Capture is released before the click fires, so a press that began in Release mode always
      // ends its capture here, whether or not a click follows.
      ReleaseMouseCapture();

      if (ClickMode == ClickMode.Release && IsClickable())
      {
        e.Handled = true;
        OnClick();
      }

      GoToCommonState();

      if (!e.Handled)
        base.OnMouseLeftButtonUp(e);
    }

    /// <summary>Invoked before an unhandled <see cref="E:System.Windows.Input.Mouse.MouseMove" /> routed event is raised on this element. Implement this method to add class handling for this event.</summary>
    /// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs" /> that contains the event data. This event data reports details about the mouse button that was pressed and the handled state.</param>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      // While a drag-extend is in progress the hover state is not updated and the base handler is
      // skipped.
      if (!DoExtendedSelection(e))
      {
        GoToCommonState();

        base.OnMouseMove(e);
      }
    }

    /// <summary>Raises the <see cref="E:System.Windows.UIElement.MouseLeave" /> event.</summary>
    /// <param name="e">Event data for the event.</param>
    protected override void OnMouseLeave(MouseEventArgs e)
    {
      GoToCommonState();

      base.OnMouseLeave(e);
    }

    #endregion

    #region States and Visuals

    internal void GoToSelectionState(ColumnPresenter.SelectionState selectionState)
    {
      // Visual state names must match the SelectionState enum member names exactly.
      VisualState.GoToState(this, Enum.GetName(typeof(ColumnPresenter.SelectionState), selectionState), true);
      UpdateForeground(GetCommonState(), selectionState);
    }

    private string GetCommonState()
    {
      var state = "Normal";

      if (!IsEnabled)
        state = "Disabled";
      else if (IsMouseOver && _ColumnPresenter.ParentColumns.HeaderClickBehavior != ColumnHeaderClickBehavior.Nothing && IsClickable())
      {
        if (Mouse.LeftButton == MouseButtonState.Pressed)
          state = "Pressed";
        else
          state = "Highlighted";
      }

      return state;
    }

    #endregion

    private bool IsClickable()
    {
      bool isClickable;
      // Select mode needs a selectable column, and Sort mode needs a sortable one. Any other
      // behavior except Nothing is clickable.
      if (_ColumnPresenter.ParentColumns.HeaderClickBehavior == ColumnHeaderClickBehavior.SelectColumn)
        isClickable = _ColumnPresenter.IsSelectable;
      else if (_ColumnPresenter.ParentColumns.HeaderClickBehavior == ColumnHeaderClickBehavior.SortByColumn)
        isClickable = _ColumnPresenter.ColumnDefinition.ColumnSort != ColumnSort.Unsortable;
      else
        isClickable = _ColumnPresenter.ParentColumns.HeaderClickBehavior != ColumnHeaderClickBehavior.Nothing;
      return isClickable;
    }

    private void GoToCommonState()
    {
      var state = GetCommonState();
      VisualState.GoToState(this, state, true);
      UpdateForeground(state, _ColumnPresenter.GetSelectionState());
    }

    private bool DoExtendedSelection(MouseEventArgs e)
    {
      if (_ColumnPresenter == null)
        return false;

      if (e.LeftButton != MouseButtonState.Pressed)
        return false;

      var columnDef = _ColumnPresenter.ColumnDefinition;

      var shouldExtend = columnDef.ParentCollection.SelectionMode != SelectionMode.None &&
                            columnDef.IsSelectable &&
                            columnDef.HeaderClickBehavior == ColumnHeaderClickBehavior.SelectColumn &&
                            ClickMode == ClickMode.Press;

      if (!shouldExtend)
        return false;

      var current = e.GetPosition(this);
      // The drag has to move more than 4 device-independent pixels on either axis from the press
      // point before it counts as extending the selection. A press at (10,10) followed by a move
      // to (13,12) does nothing, while a move to (15,10) starts the drag.
      shouldExtend = Math.Abs(current.X - _MouseDownPosition.X) > 4 || Math.Abs(current.Y - _MouseDownPosition.Y) > 4;
      if (!shouldExtend)
        return false;

      // Capturing the mouse keeps move events arriving here after the pointer leaves this header,
      // so the drag can reach other columns.
      if (!IsMouseCaptured)
        CaptureMouse();

      // The hit test runs in the parent columns' coordinates, so the column under the pointer is
      // found even when that is not this header.
      ColumnPresenter columnPresenter = _ColumnPresenter.ParentColumns.HitTestForOne<ColumnPresenter>(e.GetPosition(_ColumnPresenter.ParentColumns));
      if (columnPresenter != null && SelectionExtended != null)
        SelectionExtended(this, new SelectionExtendedEventArgs(this, _ColumnPresenter.ColumnDefinition, columnPresenter.ColumnDefinition));

      return true;
    }

    /// <summary>Make the column header appear correct for its selection.</summary>
    private void UpdateForeground(string commonState, ColumnPresenter.SelectionState selectionState)
    {
      if (_ColumnPresenter == null)
        return;

      var behavior = _ColumnPresenter.ParentColumns.HeaderClickBehavior;
      if (behavior == ColumnHeaderClickBehavior.Nothing)
        return;

      // The local value is cleared first, so a state with no matching resource falls back to the
      // style's foreground.
      ClearValue(Control.ForegroundProperty);

      if (commonState == "Pressed")
      {
        if (behavior == ColumnHeaderClickBehavior.SelectColumn)
          SetResourceReference(Control.ForegroundProperty, ColumnPresenter.HeaderSelectHighlightForegroundKey);
        else
          SetResourceReference(Control.ForegroundProperty, ColumnPresenter.HeaderPressedForegroundKey);
      }
      else if (commonState == "Highlighted")
      {
        if (behavior == ColumnHeaderClickBehavior.SelectColumn)
          SetResourceReference(Control.ForegroundProperty, ColumnPresenter.HeaderSelectHighlightForegroundKey);
        else
          SetResourceReference(Control.ForegroundProperty, ColumnPresenter.HeaderHighlightForegroundKey);
      }
      else if (commonState == "Normal")
      {
        // In Normal state the foreground shows the selection. Pressed and Highlighted ignore the
        // selection state.
        if (selectionState == ColumnPresenter.SelectionState.ColumnSelected)
          SetResourceReference(Control.ForegroundProperty, ColumnPresenter.ColumnSelectedHeaderForegroundKey);
        else if (selectionState == ColumnPresenter.SelectionState.CellSelectedWithin)
          SetResourceReference(Control.ForegroundProperty, ColumnPresenter.CellSelectedHeaderForegroundKey);
        else if (selectionState == ColumnPresenter.SelectionState.SelectedInactive)
          SetResourceReference(Control.ForegroundProperty, ColumnPresenter.SelectedInactiveHeaderForegroundKey);
      }
    }

    private void OpenDefaultContextMenu(ColumnDefinition columnDef)
    {
      var contextMenu = new ContextMenu();

      var options = columnDef.ContextMenuOptions;

      if ((options & ColumnHeaderContextMenuOptions.Sort) == ColumnHeaderContextMenuOptions.Sort && columnDef.ColumnSort != ColumnSort.Unsortable)
      {
        contextMenu.Items.Add(new MenuItem { CommandTarget = this, Command = AdvTabularControl.SortColumnAscendingCommand, CommandParameter = columnDef });

        contextMenu.Items.Add(new MenuItem { CommandTarget = this, Command = AdvTabularControl.SortColumnDescendingCommand, CommandParameter = columnDef });

        if (columnDef.ColumnSort == ColumnSort.Ascending || columnDef.ColumnSort == ColumnSort.Descending)
          contextMenu.Items.Add(new MenuItem { CommandTarget = this, Command = AdvTabularControl.ClearColumnSortCommand, CommandParameter = columnDef });
      }

      // Clear All Sort depends on the collection's options, not on this column's. It appears only
      // when some other column is sorted.
      if ((columnDef.ParentCollection.ContextMenuOptions & ColumnHeaderContextMenuOptions.Sort) == ColumnHeaderContextMenuOptions.Sort)
      {
        if (columnDef.ParentCollection.Where(c => c != columnDef && (c.ColumnSort == ColumnSort.Ascending || c.ColumnSort == ColumnSort.Descending)).HasItems())
        {
          if (contextMenu.Items.Count > 0)
            contextMenu.Items.Add(new Separator());
          contextMenu.Items.Add(new MenuItem { CommandTarget = this, Command = AdvTabularControl.ClearAllSortCommand });
        }
      }

      //Group
      if ((options & ColumnHeaderContextMenuOptions.Group) == ColumnHeaderContextMenuOptions.Group)
      {
        if (columnDef.CanGroupBy && _ColumnPresenter.ParentColumns.ColumnsOwner.CanGroup)
        {
          if (contextMenu.Items.Count > 0)
            contextMenu.Items.Add(new Separator());
          contextMenu.Items.Add(new MenuItem { CommandTarget = this, Command = AdvTabularControl.GroupByColumnCommand, CommandParameter = columnDef });
          contextMenu.Items.Add(new MenuItem { CommandTarget = this, Command = AdvTabularControl.ClearGroupByColumnCommand, CommandParameter = columnDef });
        }
      }

      if ((options & ColumnHeaderContextMenuOptions.Pin) == ColumnHeaderContextMenuOptions.Pin)
      {
        if (contextMenu.Items.Count > 0)
          contextMenu.Items.Add(new Separator());

        contextMenu.Items.Add(new MenuItem
                                {
                                  Header = "Pin Left",
                                  CommandParameter = ColumnPin.Left,
                                  Command = columnDef.PinCommand
                                });
        contextMenu.Items.Add(new MenuItem
                                {
                                  Header = "Pin Right",
                                  CommandParameter = ColumnPin.Right,
                                  Command = columnDef.PinCommand
                                });
        contextMenu.Items.Add(new MenuItem
                                {
                                  Header = "Unpin",
                                  CommandParameter = ColumnPin.NotPinned,
                                  Command = columnDef.PinCommand
                                });
      }

      Dictionary<ColumnDefinition, object> headersToPutBack = null;
      if ((columnDef.ParentCollection.ContextMenuOptions & ColumnHeaderContextMenuOptions.Hide) == ColumnHeaderContextMenuOptions.Hide)
      {
        var hiddenColumns = columnDef.ParentCollection.Where(c => c.Visibility != Visibility.Visible).ToArray();
        var contextAdded = contextMenu.Items.Count > 0;

        // The Hide item appears only while more than one column is visible, so the last visible
        // column can never be hidden.
        if ((options & ColumnHeaderContextMenuOptions.Hide) == ColumnHeaderContextMenuOptions.Hide && columnDef.ParentCollection.Count - hiddenColumns.Length > 1)
        {
          if (contextAdded)
          {
            contextMenu.Items.Add(new Separator());
            contextAdded = false;
          }
          contextMenu.Items.Add(new MenuItem { CommandTarget = this, Command = AdvTabularControl.HideColumnCommand, CommandParameter = columnDef });
        }

        if (hiddenColumns.HasItems())
        {
          if (contextAdded)
            contextMenu.Items.Add(new Separator());

          var showHeaderMenuItem = new MenuItem { Header = "Show Hidden Columns" };
          var showHeaderCommand = new RelayCommand(p =>
          {
            ((ColumnDefinition)p).Visibility = Visibility.Visible;
          });

          foreach (var column in hiddenColumns)
          {
            var header = column.Header;
            if (header is UIElement)
            {
              if (headersToPutBack == null)
                headersToPutBack = new Dictionary<ColumnDefinition, object>();
              headersToPutBack[column] = header;
              // A UIElement can have only one visual parent, so it cannot sit inside the menu item
              // while it is still the column's header. It is detached here and put back when the
              // menu closes.
              column.Header = null;
            }

            showHeaderMenuItem.Items.Add(new MenuItem
                                           {
                                             Header = header,
                                             HeaderTemplate = column.HeaderTemplate,
                                             Command = showHeaderCommand,
                                             CommandParameter = column
                                           });
          }
          contextMenu.Items.Add(showHeaderMenuItem);
        }
      }

      contextMenu.DataContext = DataContext;

      var openingBuiltInContextMenuArgs = new OpeningBuiltInContextMenuEventArgs(contextMenu, this);
      RaiseEvent(openingBuiltInContextMenuArgs);

      // A handler that marks the event handled suppresses the built-in menu, and headers detached
      // for the hidden-column items are then restored at once.
      if (!openingBuiltInContextMenuArgs.Handled)
      {
        // The handler removes itself once the menu closes. It also clears ContextMenu, so the next
        // right-click builds a fresh menu that reflects the current sort, group, pin and
        // visibility state.
        RoutedEventHandler h = null;
        h = new RoutedEventHandler((a, b) =>
          {
            contextMenu.Closed -= h;
            ContextMenu = null;
            if (headersToPutBack != null)
            {
              foreach (var c in headersToPutBack.Keys)
                c.Header = headersToPutBack[c];
            }
          });

        contextMenu.Closed += h;
        ContextMenu = contextMenu;
      }
      else if (headersToPutBack != null)
      {
        foreach (var c in headersToPutBack.Keys)
        {
          foreach (var item in contextMenu.Items.OfType<MenuItem>())
            foreach (var sub in item.Items.OfType<MenuItem>().Where(m => m.CommandParameter == c))
              sub.Header = null;
          c.Header = headersToPutBack[c];
        }
      }
    }

    /// <summary>Event arguments for OpeningBuiltInContextMenu.</summary>
    public class OpeningBuiltInContextMenuEventArgs : RoutedEventArgs
    {
      /// <summary>Construtor for OpeningBuiltInContextMenu.</summary>
      public OpeningBuiltInContextMenuEventArgs(ContextMenu contextMenu, object sender)
        : base(ColumnHeader.OpeningBuiltInContextMenuEvent, sender)
      {
        ContextMenu = contextMenu;
      }

      /// <summary>The opening context menu that user can change its style or ItemsSource.</summary>
      public ContextMenu ContextMenu { get; private set; }
    }

    /// <summary>Delegate for OpeningBuiltInContextMenu.</summary>
    public delegate void OpeningBuiltInContextMenuEventHandler(object sender, OpeningBuiltInContextMenuEventArgs e);

    internal delegate void SelectionExtendedEventHandler(object sender, SelectionExtendedEventArgs e);

    internal class SelectionExtendedEventArgs : EventArgs
    {
      public SelectionExtendedEventArgs(object sender, ColumnDefinition initiatedAt, ColumnDefinition extendedTo)
      {
        InitiatedAt = initiatedAt;
        ExtendedTo = extendedTo;
      }

      public ColumnDefinition InitiatedAt { get; private set; }

      public ColumnDefinition ExtendedTo { get; private set; }
    }

  }
}
