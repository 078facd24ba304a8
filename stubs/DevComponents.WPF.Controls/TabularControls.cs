// Stand-in for the DotNetBar for WPF host types (not served by any registry here) that the files of
// 002_DevComponentsWPFControls build on; compiled into that assembly. Plain: rows, tables, trees and
// grids keep their state and make their containers, with the members 002's files call or override.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    #region Interfaces and enums

    public interface IItemsHost
    {
        bool IsItemItsOwnContainer(object item);
        FrameworkElement GetContainerForItem(object item);
        void PrepareContainer(FrameworkElement container, object item);
        void ClearContainer(FrameworkElement container);
        ItemsCollection Items { get; }
        ItemContainerManager ItemContainerManager { get; }
        ScrollViewer ScrollViewer { get; }
        bool IsSelectionFocusAware { get; }
        bool HighlightSelectedCellColumnHeader { get; }
        bool ShowPinnedColumnOrRowSeparator { get; }
        bool CanGroup { get; }
    }

    public interface IItemsControl
    {
        Style ItemContainerStyle { get; }
        StyleSelector ItemContainerStyleSelector { get; }
        DataTemplate ItemTemplate { get; }
        DataTemplateSelector ItemTemplateSelector { get; }
    }

    public interface IColumnsOwner { }

    public interface IRootLineAdorner
    {
        void Refresh();
        void Detatch();
    }

    /// <summary>Marks an item that supplies its children itself.</summary>
    public interface IEnumerableProvider { }

    public enum BeginEditTriggerMode { None, GotFocus, Click, ClickSelected, ClickOrKeyDown, ClickOrKeyDownSelected, DoubleClick, DoubleClickSelected, DoubleClickOrKeyDown, DoubleClickOrKeyDownSelected }
    public enum ScrollMode { Normal, ByItem }
    public enum LayoutUnit { Item, Pixel }
    public enum AdvTreeNodeInheritsColumnsMode { Never, Always, IfColumnDataPresent }
    public enum AdvTreeSelectionBoxType { None, Contained, Full }
    public enum AdvTreeNodeCheckBoxType { None, TwoState, ThreeState }
    public enum AdvTreeNodeExpanderButtonType { Triangle, PlusMinus }
    public enum NavigationDirection { Left, Right, Up, Down }
    public enum SelectionMode { None, Single, Multiple, Extended }
    public enum MouseSelectMode { None, Left, LeftUp, Right }
    public enum AdvGridSelectionUnit { None, Row, CellOrRowHeader, Cell }
    public enum AdvGridRowDetailsShowMode { ShowWhenRowSelected, ShowWithToggleButton, Always, Never }
    public enum AdvGridCellVirtualizingMode { None, Standard, Recycling }
    public enum VirtualizingMode { Recycling, Standard }
    public enum ValidationErrorNotificationType { ErrorTemplate, ToolTip, None }
    public enum RowPin { Top, Bottom }

    #endregion

    #region Event args

    public class ItemsChangedRoutedEventArgs : RoutedEventArgs
    {
        public ItemsChangedRoutedEventArgs(RoutedEvent routedEvent, NotifyCollectionChangedEventArgs args, object source) : base(routedEvent, source)
        {
            CollectionChangedArgs = args;
        }
        public NotifyCollectionChangedEventArgs CollectionChangedArgs { get; private set; }
    }

    public delegate void ItemsChangedRoutedEventHandler(object sender, ItemsChangedRoutedEventArgs e);

    public class SortByColumnRequestedEventArgs : RoutedEventArgs
    {
        public SortByColumnRequestedEventArgs(RoutedEvent routedEvent, ColumnDefinition column, string propertyName, ListSortDirection direction, bool isUnsortedDirection, object source) : base(routedEvent, source)
        {
            Column = column;
            PropertyName = propertyName;
            Direction = direction;
            IsUnsortedDirection = isUnsortedDirection;
        }
        public ColumnDefinition Column { get; private set; }
        public string PropertyName { get; private set; }
        public ListSortDirection Direction { get; private set; }
        public bool IsUnsortedDirection { get; private set; }
    }

    public delegate void SortByColumnRequestedEventHandler(object sender, SortByColumnRequestedEventArgs e);

    public class ColumnSortChangingEventArgs : CancelEventArgs
    {
        public ColumnSortChangingEventArgs(ColumnDefinition column) { Column = column; }
        public ColumnDefinition Column { get; private set; }
    }

    #endregion

    #region Items and containers

    /// <summary>The items of a tabular control: a view over an internal list or over ItemsSource.</summary>
    public class ItemsCollection : CollectionView
    {
        readonly ObservableCollection<object> internalList;
        IEnumerable source;
        object editItem;

        // The base view gets an empty array; this view reads the source itself and raises one
        // reset for every change of it.
        public ItemsCollection(object owner) : base(new object[0])
        {
            Owner = owner;
            internalList = new ObservableCollection<object>();
            source = internalList;
            internalList.CollectionChanged += Source_CollectionChanged;
        }

        public object Owner { get; private set; }
        public bool UsingInternalCollection { get { return source == internalList; } }
        public bool HasItems { get { return Count > 0; } }
        public bool IsGrouping { get { return Groups != null && Groups.Count > 0; } }
        public override IEnumerable SourceCollection { get { return source; } }

        public Type ItemType
        {
            get
            {
                var t = source.GetType();
                var g = t.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
                if (g != null && g.GetGenericArguments()[0] != typeof(object)) return g.GetGenericArguments()[0];
                var first = source.Cast<object>().FirstOrDefault();
                return first == null ? null : first.GetType();
            }
        }

        List<object> View { get { return source.Cast<object>().Where(i => Filter == null || Filter(i)).ToList(); } }

        public override int Count { get { return View.Count; } }
        public override bool IsEmpty { get { return Count == 0; } }
        public override object GetItemAt(int index) { return View[index]; }
        public override int IndexOf(object item) { return View.IndexOf(item); }
        public override bool Contains(object item) { return View.Contains(item); }
        protected override IEnumerator GetEnumerator() { return View.GetEnumerator(); }

        public void SetSourceCollection(IEnumerable collection)
        {
            var old = source as INotifyCollectionChanged;
            if (old != null) old.CollectionChanged -= Source_CollectionChanged;
            source = collection ?? internalList;
            var now = source as INotifyCollectionChanged;
            if (now != null) now.CollectionChanged += Source_CollectionChanged;
            Refresh();
        }

        public void ClearSourceCollection() { SetSourceCollection(null); }

        public void SetEnumerationProvider(IEnumerableProvider provider) { SetSourceCollection(provider as IEnumerable); }

        void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        IList List { get { return source as IList; } }
        public bool CanRemove { get { return List != null && !List.IsFixedSize && !List.IsReadOnly; } }

        public void Insert(int index, object item) { List.Insert(index, item); }
        public void Remove(object item) { List.Remove(item); }

        public void Move(object item, int newIndex)
        {
            var list = List;
            int old = list.IndexOf(item);
            if (old < 0 || old == newIndex) return;
            list.RemoveAt(old);
            list.Insert(Math.Min(newIndex, list.Count), item);
        }

        #region Editing

        /// <summary>No new item is added through this view, so there is none to commit.</summary>
        public object CurrentAddItem { get { return null; } }
        public bool CanCancelEdit { get { return editItem is IEditableObject; } }
        public bool IsEditingItem { get { return editItem != null; } }

        public void CommitNew() { }

        public void EditItem(object item)
        {
            editItem = item;
            var e = item as IEditableObject;
            if (e != null) e.BeginEdit();
        }

        public void CommitEdit()
        {
            var e = editItem as IEditableObject;
            if (e != null) e.EndEdit();
            editItem = null;
        }

        public void CancelEdit()
        {
            var e = editItem as IEditableObject;
            if (e != null) e.CancelEdit();
            editItem = null;
        }

        #endregion
    }

    /// <summary>Makes, maps and keeps the containers of a host's items.</summary>
    public class ItemContainerManager
    {
        readonly Dictionary<object, FrameworkElement> containers = new Dictionary<object, FrameworkElement>();

        public ItemContainerManager(IItemsHost host) { Host = host; }

        public IItemsHost Host { get; private set; }
        public bool IsVirtualizing { get; set; }
        public int ItemCount { get { return Host.Items == null ? 0 : Host.Items.Count; } }
        public IEnumerable<FrameworkElement> AllContainers { get { return containers.Values.ToList(); } }
        public IEnumerable<FrameworkElement> VisibleContainers { get { return AllContainers.Where(c => c.Visibility == Visibility.Visible).ToList(); } }
        public IEnumerable<FrameworkElement> HiddenContainers { get { return AllContainers.Where(c => c.Visibility != Visibility.Visible).ToList(); } }
        public event EventHandler VisibleContainersChanged;

        protected void OnVisibleContainersChanged() { VisibleContainersChanged?.Invoke(this, EventArgs.Empty); }

        public void Clear(bool clearContainers, bool raiseChanged)
        {
            if (clearContainers) foreach (var c in containers.Values) Host.ClearContainer(c);
            containers.Clear();
            if (raiseChanged) OnVisibleContainersChanged();
        }

        public FrameworkElement ContainerFromIndex(int index, bool generate)
        {
            if (Host.Items == null || index < 0 || index >= Host.Items.Count) return null;
            return ContainerFromItem(Host.Items.GetItemAt(index), generate);
        }

        public FrameworkElement ContainerFromItem(object item, bool generate)
        {
            FrameworkElement c;
            if (item == null) return null;
            if (containers.TryGetValue(item, out c) || !generate) return c;
            c = Host.IsItemItsOwnContainer(item) ? (FrameworkElement)item : Host.GetContainerForItem(item);
            containers[item] = c;
            Host.PrepareContainer(c, item);
            OnVisibleContainersChanged();
            return c;
        }

        public int IndexFromContainer(FrameworkElement container)
        {
            var item = containers.FirstOrDefault(p => p.Value == container).Key;
            return item == null ? -1 : IndexFromItem(item);
        }

        public int IndexFromItem(object item) { return Host.Items == null ? -1 : Host.Items.IndexOf(item); }
    }

    public class TabularControlItemContainerManager : ItemContainerManager
    {
        public TabularControlItemContainerManager(IItemsHost host) : base(host) { }

        IEnumerable<AdvRowControl> Rows { get { return AllContainers.OfType<AdvRowControl>(); } }
        public IEnumerable<AdvRowControl> TopPinnedContainers { get { return Rows.Where(r => AdvRowControl.GetPin(r) == RowPin.Top).ToList(); } }
        public IEnumerable<AdvRowControl> BottomPinnedContainers { get { return Rows.Where(r => AdvRowControl.GetPin(r) == RowPin.Bottom).ToList(); } }
        public IEnumerable<FrameworkElement> UnpinnedContainers { get { return AllContainers.Where(c => !(c is AdvRowControl) || AdvRowControl.GetPin(c) == null).ToList(); } }
        public PinnedRowsSeparator TopPinnedRowsSeparator { get; set; }
        public PinnedRowsSeparator BottomPinnedRowsSeparator { get; set; }

        public double GetAvailableHeight()
        {
            var sv = Host.ScrollViewer;
            return sv == null ? double.PositiveInfinity : sv.ViewportHeight;
        }
    }

    public class AdvTreeItemContainerManager : TabularControlItemContainerManager
    {
        public AdvTreeItemContainerManager(IItemsHost host) : base(host) { }

        public IEnumerable<AdvTreeNode> GetExpandedNodes(AdvTreeNode root, bool deep)
        {
            var nodes = root == null ? AllContainers.OfType<AdvTreeNode>() : root.ItemContainerManager.AllContainers.OfType<AdvTreeNode>();
            foreach (var n in nodes.Where(n => n.IsExpanded).ToList())
            {
                yield return n;
                if (deep) foreach (var c in GetExpandedNodes(n, true)) yield return c;
            }
        }
    }

    public class AdvTreeNodeItemContainerManager : ItemContainerManager
    {
        public AdvTreeNodeItemContainerManager(AdvTreeNode node) : base(node) { }
        public IEnumerable<AdvTreeNode> AllContainersTemporary { get { return AllContainers.OfType<AdvTreeNode>(); } }
    }

    public class ActiveItemHelper
    {
        public bool ActiveItemShouldNotFollowFocus { get; set; }
    }

    #endregion

    #region Rows

    /// <summary>A row bound to one data item, with one cell per column definition.</summary>
    public abstract class AdvRowControl : Control
    {
        public enum RowSelectionState { Unselected, Selected, SelectedInactive, CellSelectedWithin, CellSelectedWithinInactive, AllColumnsSelected, AllColumnsSelectedInactive }

        public static readonly DependencyProperty ShowHorizontalGridLineProperty = DependencyProperty.Register("ShowHorizontalGridLine", typeof(bool), typeof(AdvRowControl), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty HorizontalGridLineHeightProperty = DependencyProperty.Register("HorizontalGridLineHeight", typeof(double), typeof(AdvRowControl), new FrameworkPropertyMetadata(1.0));
        public static readonly DependencyProperty HorizontalGridLineBrushProperty = DependencyProperty.Register("HorizontalGridLineBrush", typeof(Brush), typeof(AdvRowControl), new FrameworkPropertyMetadata(Brushes.LightGray));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(AdvRowControl), new FrameworkPropertyMetadata(false, (d, e) => ((AdvRowControl)d).IsSelectedChanged((bool)e.NewValue)));
        public static readonly DependencyProperty PinProperty = DependencyProperty.RegisterAttached("Pin", typeof(RowPin?), typeof(AdvRowControl), new FrameworkPropertyMetadata(null));

        public static RowPin? GetPin(DependencyObject d) { return (RowPin?)d.GetValue(PinProperty); }
        public static void SetPin(DependencyObject d, RowPin? value) { d.SetValue(PinProperty, value); }

        protected bool _IsTemplateApplied;
        readonly Dictionary<ColumnDefinition, AdvCellControl> cells = new Dictionary<ColumnDefinition, AdvCellControl>();

        public bool ShowHorizontalGridLine { get { return (bool)GetValue(ShowHorizontalGridLineProperty); } set { SetValue(ShowHorizontalGridLineProperty, value); } }
        public double HorizontalGridLineHeight { get { return (double)GetValue(HorizontalGridLineHeightProperty); } set { SetValue(HorizontalGridLineHeightProperty, value); } }
        public Brush HorizontalGridLineBrush { get { return (Brush)GetValue(HorizontalGridLineBrushProperty); } set { SetValue(HorizontalGridLineBrushProperty, value); } }
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }

        public AdvTabularControl ParentTable { get; protected set; }
        public object Item { get; private set; }
        public ColumnDefinitionCollection CellDefinitions { get { return GetEffectiveCellDefinitions(); } }
        protected AdvCellPanel CellPanel { get; set; }
        public bool HasCells { get { return cells.Count > 0; } }
        public bool IsByRowEditingEnabled { get; set; }
        public bool IsCellEditingWithin { get { return cells.Values.Any(c => c.IsEditing); } }
        public bool IsNewItemPlaceholderRow { get { return Item == CollectionView.NewItemPlaceholder; } }
        public bool IsSelectable { get { return IsSelectableInternal; } }
        public bool IsCellSelectedWithin { get; set; }
        public bool IsEditing { get; set; }
        public bool IsDirty { get; set; }
        public bool HasError { get; protected set; }
        public bool IsConnected { get; protected set; }
        public bool IsConnectedTemporarily { get; protected set; }
        public bool SelectOnHandledMouseEvent { get; set; }
        internal bool KeepKeyboardFocusWhenHasErrorInternal { get; set; }
        public ValidationErrorNotificationType ErrorNotification { get; set; }
        public Collection<ValidationRule> ValidationRules { get; } = new Collection<ValidationRule>();
        readonly ObservableCollection<ValidationError> validationErrors = new ObservableCollection<ValidationError>();
        public ReadOnlyObservableCollection<ValidationError> ValidationErrors { get { return new ReadOnlyObservableCollection<ValidationError>(validationErrors); } }

        public virtual ColumnsPresenter CellsColumnsPresenter { get { return ParentTable == null ? null : ParentTable.ColumnsPresenter; } }
        protected internal virtual double StackingHeight { get { return ActualHeight; } }
        internal virtual IItemsHost ItemOwner { get { return ParentTable; } }
        protected internal virtual bool IsSelectableInternal { get { return ParentTable == null || ParentTable.SelectionMode != SelectionMode.None; } }
        protected internal virtual bool AreCellsSelectable { get { return false; } }

        public void FocusNoVisual() { Focus(); }
        public void UserSetHeight(double height) { Height = height; }
        public void DoSelect()
        {
            if (ParentTable != null && ParentTable.SelectionMode == SelectionMode.Single) ParentTable.ClearSelection();
            IsSelected = true;
        }

        void IsSelectedChanged(bool selected)
        {
            if (selected) OnSelected(); else OnUnselected();
            GoToSelectionState(GetSelectionState());
        }

        protected virtual void OnSelected() { }
        protected virtual void OnUnselected() { }

        internal RowSelectionState GetSelectionState()
        {
            bool active = ParentTable == null || ParentTable.IsActive;
            if (IsSelected) return active ? RowSelectionState.Selected : RowSelectionState.SelectedInactive;
            if (IsCellSelectedWithin) return active ? RowSelectionState.CellSelectedWithin : RowSelectionState.CellSelectedWithinInactive;
            return RowSelectionState.Unselected;
        }

        internal virtual void GoToSelectionState(RowSelectionState state)
        {
            VisualStateManager.GoToState(this, state.ToString(), true);
        }

        protected internal virtual AdvCellControl CreateCell(ColumnDefinition column) { return new AdvCellControl(); }

        public AdvCellControl GetCell(ColumnDefinition column)
        {
            AdvCellControl c;
            return column != null && cells.TryGetValue(column, out c) ? c : null;
        }

        protected void ConnectCells()
        {
            var defs = GetEffectiveCellDefinitions();
            if (defs == null) return;
            foreach (var column in defs)
            {
                if (cells.ContainsKey(column)) continue;
                var cell = CreateCell(column);
                cells[column] = cell;
                if (CellPanel != null && !CellPanel.Children.Contains(cell)) CellPanel.Children.Add(cell);
            }
        }

        protected virtual void OnConnecting() { }
        protected virtual void OnDisconnecting() { }

        protected internal virtual void Connect(AdvTabularControl parentTable, object item)
        {
            OnConnecting();
            ParentTable = parentTable;
            Item = item;
            DataContext = item;
            IsConnected = true;
            IsConnectedTemporarily = false;
            EnsureInheritedProperties(parentTable);
            ConnectCells();
        }

        protected internal virtual void TemporaryConnect(AdvTabularControl parentTable, object item, bool addToLogicalTree = true)
        {
            ParentTable = parentTable;
            Item = item;
            DataContext = item;
            IsConnectedTemporarily = true;
            if (addToLogicalTree && parentTable != null) parentTable.AddLogicalChildInternal(this);
        }

        protected internal virtual void Disconnect(bool isConnecting)
        {
            OnDisconnecting();
            if (IsConnectedTemporarily && ParentTable != null) ParentTable.RemoveLogicalChildInternal(this);
            if (CellPanel != null) CellPanel.Children.Clear();
            cells.Clear();
            ClearInheritedProperties();
            IsConnected = false;
            IsConnectedTemporarily = false;
            if (!isConnecting)
            {
                Item = null;
                ClearValue(DataContextProperty);
                ParentTable = null;
            }
        }

        protected virtual void EnsureInheritedProperties(AdvTabularControl parentTable) { }
        protected virtual void ClearInheritedProperties() { }

        /// <summary>Binds dp to the property of that name on the source, unless set here.</summary>
        protected void EnsureInheritedProperty(DependencyProperty dp, object source, string sourcePropertyName)
        {
            if (source == null || !dp.IsUnsetValue(this)) return;
            BindingOperations.SetBinding(this, dp, new Binding(sourcePropertyName) { Source = source, Mode = BindingMode.OneWay });
        }

        protected internal virtual ColumnDefinitionCollection GetEffectiveCellDefinitions() { return ParentTable == null ? null : ParentTable.ColumnDefinitions; }

        protected virtual void HandleClick(MouseButtonEventArgs e)
        {
            if (!IsSelectableInternal) return;
            if (ParentTable != null && ParentTable.SelectionMode == SelectionMode.Extended && (Keyboard.Modifiers & ModifierKeys.Shift) != 0) ParentTable.DoExtendedSelection(this);
            else if (ParentTable != null && ParentTable.SelectionMode != SelectionMode.Single && (Keyboard.Modifiers & ModifierKeys.Control) != 0) IsSelected = !IsSelected;
            else DoSelect();
        }

        protected bool HitTestRow(Point point) { return new Rect(RenderSize).Contains(point); }

        protected internal virtual void NavigateTo(NavigationDirection direction, bool updateSelection, bool shouldDoExtendedSelection = false)
        {
            if (ParentTable == null) return;
            var next = ParentTable.GetNextRowForKeyboardNavigation(this, direction, KeyboardNavigation.GetDirectionalNavigation(ParentTable));
            if (next == null) return;
            next.Focus();
            if (updateSelection)
            {
                if (shouldDoExtendedSelection) ParentTable.DoExtendedSelection(next); else next.DoSelect();
            }
            ParentTable.BringIntoView(next);
        }

        public virtual bool NavigateLeft(KeyboardNavigationMode navigationMode, bool updateSelection, bool shouldDoExtendedSelection)
        {
            return false;
        }

        public virtual bool BeginEdit()
        {
            if (IsEditing) return true;
            if (ParentTable != null) ParentTable.Items.EditItem(Item);
            IsEditing = true;
            return true;
        }

        public virtual void CancelEdit() { CancelEdit(DataGridEditingUnit.Row); }

        public virtual void CancelEdit(DataGridEditingUnit editingUnit)
        {
            foreach (var c in cells.Values.Where(c => c.IsEditing)) c.CancelEdit();
            if (editingUnit == DataGridEditingUnit.Row && IsEditing)
            {
                if (ParentTable != null && ParentTable.Items.IsEditingItem) ParentTable.Items.CancelEdit();
                IsEditing = false;
                IsDirty = false;
            }
        }

        public virtual bool CommitEdit(bool exitEditingMode) { return CommitEdit(DataGridEditingUnit.Row, exitEditingMode); }

        public virtual bool CommitEdit(DataGridEditingUnit editingUnit, bool exitEditingMode)
        {
            foreach (var c in cells.Values.Where(c => c.IsEditing).ToList()) c.CommitEdit(exitEditingMode);
            if (cells.Values.Any(c => Validation.GetHasError(c))) return false;
            if (editingUnit == DataGridEditingUnit.Row && !Validate()) return false;
            if (editingUnit == DataGridEditingUnit.Row && exitEditingMode && IsEditing)
            {
                if (ParentTable != null && ParentTable.Items.IsEditingItem) ParentTable.Items.CommitEdit();
                IsEditing = false;
                IsDirty = false;
            }
            return true;
        }

        /// <summary>Runs the row's validation rules over its item; the errors go to ValidationErrors.</summary>
        protected internal virtual bool Validate()
        {
            validationErrors.Clear();
            foreach (var rule in ValidationRules)
            {
                var result = rule.Validate(Item, System.Globalization.CultureInfo.CurrentCulture);
                if (!result.IsValid) validationErrors.Add(new ValidationError(rule, this, result.ErrorContent, null));
            }
            HasError = validationErrors.Count > 0;
            if (HasError) SetupValidationErrorAdorner();
            return !HasError;
        }

        protected virtual void SetupValidationErrorAdorner() { }
    }

    #endregion

    #region Tables

    /// <summary>Common base of AdvTree and AdvGrid: items, row containers, columns and selection.</summary>
    public abstract class AdvTabularControl : Control, IItemsHost, IItemsControl
    {
        public static readonly DependencyProperty AlternationCountProperty = DependencyProperty.Register("AlternationCount", typeof(int), typeof(AdvTabularControl), new FrameworkPropertyMetadata(0));
        public static readonly DependencyProperty CanUserDeleteItemProperty = DependencyProperty.Register("CanUserDeleteItem", typeof(bool), typeof(AdvTabularControl), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(Predicate<object>), typeof(AdvTabularControl), new FrameworkPropertyMetadata(null, (d, e) => ((AdvTabularControl)d).Items.Filter = (Predicate<object>)e.NewValue));
        public static readonly DependencyProperty ItemContainerStyleProperty = DependencyProperty.Register("ItemContainerStyle", typeof(Style), typeof(AdvTabularControl), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ItemContainerStyleSelectorProperty = DependencyProperty.Register("ItemContainerStyleSelector", typeof(StyleSelector), typeof(AdvTabularControl), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AdvTabularControl), new FrameworkPropertyMetadata(null, (d, e) => ((AdvTabularControl)d).Items.SetSourceCollection((IEnumerable)e.NewValue)));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(AdvTabularControl), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ItemTemplateSelectorProperty = DependencyProperty.Register("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(AdvTabularControl), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ColumnDefinitionsProperty = DependencyProperty.Register("ColumnDefinitions", typeof(ColumnDefinitionCollection), typeof(AdvTabularControl), new FrameworkPropertyMetadata(null, (d, e) => ((AdvTabularControl)d).ColumnDefinitionsChanged?.Invoke(d, e)));

        public static readonly RoutedEvent DeletingSelectedItemsEvent = EventManager.RegisterRoutedEvent("DeletingSelectedItems", RoutingStrategy.Bubble, typeof(CancelRoutedEventHandler), typeof(AdvTabularControl));
        public static readonly RoutedEvent ItemsChangedEvent = EventManager.RegisterRoutedEvent("ItemsChanged", RoutingStrategy.Bubble, typeof(ItemsChangedRoutedEventHandler), typeof(AdvTabularControl));
        public static readonly RoutedEvent SortByColumnRequestedEvent = EventManager.RegisterRoutedEvent("SortByColumnRequested", RoutingStrategy.Bubble, typeof(SortByColumnRequestedEventHandler), typeof(AdvTabularControl));

        public static readonly RoutedCommand ClearAllSortCommand = new RoutedCommand("ClearAllSort", typeof(AdvTabularControl));
        public static readonly RoutedCommand ClearColumnSortCommand = new RoutedCommand("ClearColumnSort", typeof(AdvTabularControl));
        public static readonly RoutedCommand ClearGroupByColumnCommand = new RoutedCommand("ClearGroupByColumn", typeof(AdvTabularControl));
        public static readonly RoutedCommand GroupByColumnCommand = new RoutedCommand("GroupByColumn", typeof(AdvTabularControl));
        public static readonly RoutedCommand HideColumnCommand = new RoutedCommand("HideColumn", typeof(AdvTabularControl));
        public static readonly RoutedCommand SortColumnAscendingCommand = new RoutedCommand("SortColumnAscending", typeof(AdvTabularControl));
        public static readonly RoutedCommand SortColumnDescendingCommand = new RoutedCommand("SortColumnDescending", typeof(AdvTabularControl));
        public static readonly RoutedCommand DeleteSelectedCommand = new RoutedCommand("DeleteSelected", typeof(AdvTabularControl));

        readonly List<object> logicalChildren = new List<object>();
        bool isActive;

        protected AdvTabularControl()
        {
            Items = new ItemsCollection(this);
            ItemContainerManager = CreateItemContainerManager();
            ActiveItemHelper = new ActiveItemHelper();
            ColumnDefinitions = new ColumnDefinitionCollection();
            ((INotifyCollectionChanged)Items).CollectionChanged += (s, e) => RaiseEvent(new ItemsChangedRoutedEventArgs(ItemsChangedEvent, e, this));
            CommandBindings.Add(new CommandBinding(HideColumnCommand, (s, e) => { var c = e.Parameter as ColumnDefinition; if (c != null) c.Visibility = Visibility.Collapsed; }));
            CommandBindings.Add(new CommandBinding(DeleteSelectedCommand, (s, e) => { foreach (var i in SelectedRowItems.ToList()) Remove(i); }, (s, e) => e.CanExecute = CanUserDeleteItem && Items.CanRemove));
            IsKeyboardFocusWithinChanged += (s, e) => IsActive = (bool)e.NewValue;
        }

        protected virtual ItemContainerManager CreateItemContainerManager() { return new TabularControlItemContainerManager(this); }

        public event DependencyPropertyChangedEventHandler ColumnDefinitionsChanged;
        public event EventHandler IsActiveChanged;

        public int AlternationCount { get { return (int)GetValue(AlternationCountProperty); } set { SetValue(AlternationCountProperty, value); } }
        public bool CanUserDeleteItem { get { return (bool)GetValue(CanUserDeleteItemProperty); } set { SetValue(CanUserDeleteItemProperty, value); } }
        public Predicate<object> Filter { get { return (Predicate<object>)GetValue(FilterProperty); } set { SetValue(FilterProperty, value); } }
        public Style ItemContainerStyle { get { return (Style)GetValue(ItemContainerStyleProperty); } set { SetValue(ItemContainerStyleProperty, value); } }
        public StyleSelector ItemContainerStyleSelector { get { return (StyleSelector)GetValue(ItemContainerStyleSelectorProperty); } set { SetValue(ItemContainerStyleSelectorProperty, value); } }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public DataTemplateSelector ItemTemplateSelector { get { return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); } set { SetValue(ItemTemplateSelectorProperty, value); } }
        public ColumnDefinitionCollection ColumnDefinitions { get { return (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); } set { SetValue(ColumnDefinitionsProperty, value); } }

        public ColumnsPresenter ColumnsPresenter { get; set; }
        public object ActiveItem { get; set; }
        public ActiveItemHelper ActiveItemHelper { get; private set; }
        public bool IsActive
        {
            get { return isActive; }
            private set { if (isActive == value) return; isActive = value; IsActiveChanged?.Invoke(this, EventArgs.Empty); }
        }

        public bool HotTrack { get; set; }
        public MouseSelectMode MouseSelectMode { get; set; } = MouseSelectMode.Left;
        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;
        public IList SelectedCells { get; } = new ObservableCollection<object>();
        public ItemsCollection Items { get; private set; }
        public Panel ItemsHost { get; set; }
        public ItemContainerManager ItemContainerManager { get; private set; }
        public ScrollMode ScrollMode { get; set; }
        public ScrollViewer ScrollViewer { get; set; }
        public bool SuppressCellVirtualization { get; set; }
        public AdvGridCellVirtualizingMode VirtualizingMode { get; set; }
        public bool IsGrouping { get { return Items.IsGrouping; } }
        public bool ShowPinnedColumnOrRowSeparator { get; set; } = true;
        public bool IsSelectionFocusAware { get; set; } = true;
        public bool HighlightSelectedCellColumnHeader { get; set; } = true;
        public bool CanGroup { get; set; }

        IEnumerable<object> SelectedRowItems
        {
            get { return ItemContainerManager.AllContainers.OfType<AdvRowControl>().Where(r => r.IsSelected).Select(r => r.Item); }
        }

        public AdvRowControl GetActiveRow()
        {
            return ActiveItem == null ? null : ItemContainerManager.ContainerFromItem(ActiveItem, false) as AdvRowControl;
        }

        public virtual AdvRowControl GetNextRowForKeyboardNavigation(AdvRowControl row, NavigationDirection direction, KeyboardNavigationMode mode)
        {
            int index = ItemContainerManager.IndexFromContainer(row);
            if (direction == NavigationDirection.Up) index--;
            else if (direction == NavigationDirection.Down) index++;
            else return null;
            if (index < 0 || index >= Items.Count)
            {
                if (mode != KeyboardNavigationMode.Cycle || Items.Count == 0) return null;
                index = index < 0 ? Items.Count - 1 : 0;
            }
            return ContainerFromIndex(index, true);
        }

        public void ClearSelection()
        {
            foreach (var r in ItemContainerManager.AllContainers.OfType<AdvRowControl>()) r.IsSelected = false;
            foreach (var c in SelectedCells.OfType<AdvCellControl>().ToList()) c.IsSelected = false;
            SelectedCells.Clear();
        }

        /// <summary>Selects from the active row or cell to the given one.</summary>
        public void DoExtendedSelection(object rowOrCell)
        {
            var row = rowOrCell as AdvRowControl ?? (rowOrCell is AdvCellControl ? ((AdvCellControl)rowOrCell).ParentRow : null);
            if (row == null) return;
            var active = GetActiveRow();
            int from = active == null ? ItemContainerManager.IndexFromContainer(row) : ItemContainerManager.IndexFromContainer(active);
            int to = ItemContainerManager.IndexFromContainer(row);
            ClearSelection();
            for (int i = Math.Min(from, to); i <= Math.Max(from, to); i++)
            {
                var r = ContainerFromIndex(i, true);
                if (r != null) r.IsSelected = true;
            }
        }

        internal void NotifyCellIsSelectedChanged(AdvCellControl cell, bool userChanged)
        {
            if (cell.IsSelected) { if (!SelectedCells.Contains(cell)) SelectedCells.Add(cell); }
            else SelectedCells.Remove(cell);
        }

        internal bool ShouldCellBeSelected(AdvCellControl cell) { return SelectedCells.Contains(cell); }

        public AdvRowControl ContainerFromIndex(int index, bool generate) { return ItemContainerManager.ContainerFromIndex(index, generate) as AdvRowControl; }

        public void Remove(object item)
        {
            var container = ItemContainerManager.ContainerFromItem(item, false);
            if (container != null) ClearContainer(container);
            Items.Remove(item);
        }

        public void BringIntoView(AdvRowControl row) { if (row != null) row.BringIntoView(); }

        internal void AddLogicalChildInternal(object child) { if (!logicalChildren.Contains(child)) { logicalChildren.Add(child); AddLogicalChild(child); } }
        internal void RemoveLogicalChildInternal(object child) { if (logicalChildren.Remove(child)) RemoveLogicalChild(child); }
        protected override IEnumerator LogicalChildren { get { return logicalChildren.GetEnumerator(); } }

        public virtual bool IsItemItsOwnContainer(object item) { return item is AdvRowControl; }
        public abstract FrameworkElement GetContainerForItem(object item);

        public virtual void PrepareContainer(FrameworkElement container, object item)
        {
            var row = container as AdvRowControl;
            if (row != null) row.Connect(this, item);
        }

        public virtual void ClearContainer(FrameworkElement container)
        {
            var row = container as AdvRowControl;
            if (row != null) row.Disconnect(false);
        }
    }

    public delegate void CancelRoutedEventHandler(object sender, CancelRoutedEventArgs e);

    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        public CancelRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
        public bool Cancel { get; set; }
    }

    /// <summary>The tree control; hosts AdvTreeNode containers.</summary>
    public class AdvTree : AdvTabularControl
    {
        public static readonly DependencyProperty CellSelectProperty = DependencyProperty.Register("CellSelect", typeof(bool), typeof(AdvTree), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty SelectionBoxTypeProperty = DependencyProperty.Register("SelectionBoxType", typeof(AdvTreeSelectionBoxType), typeof(AdvTree), new FrameworkPropertyMetadata(AdvTreeSelectionBoxType.Contained));
        public static readonly DependencyProperty ShowRootLinesProperty = DependencyProperty.Register("ShowRootLines", typeof(bool), typeof(AdvTree), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty ShowHorizontalGridLinesProperty = DependencyProperty.Register("ShowHorizontalGridLines", typeof(bool), typeof(AdvTree), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty HorizontalGridLineHeightProperty = AdvRowControl.HorizontalGridLineHeightProperty.AddOwner(typeof(AdvTree));
        public static readonly DependencyProperty HorizontalGridLineBrushProperty = AdvRowControl.HorizontalGridLineBrushProperty.AddOwner(typeof(AdvTree));
        public new static readonly DependencyProperty ItemTemplateProperty = AdvTabularControl.ItemTemplateProperty;
        public new static readonly DependencyProperty ItemTemplateSelectorProperty = AdvTabularControl.ItemTemplateSelectorProperty;

        protected override ItemContainerManager CreateItemContainerManager() { return new AdvTreeItemContainerManager(this); }

        public bool CellSelect { get { return (bool)GetValue(CellSelectProperty); } set { SetValue(CellSelectProperty, value); } }
        public AdvTreeSelectionBoxType SelectionBoxType { get { return (AdvTreeSelectionBoxType)GetValue(SelectionBoxTypeProperty); } set { SetValue(SelectionBoxTypeProperty, value); } }
        public bool ShowRootLines { get { return (bool)GetValue(ShowRootLinesProperty); } set { SetValue(ShowRootLinesProperty, value); } }
        public bool ShowHorizontalGridLines { get { return (bool)GetValue(ShowHorizontalGridLinesProperty); } set { SetValue(ShowHorizontalGridLinesProperty, value); } }
        public double HorizontalGridLineHeight { get { return (double)GetValue(HorizontalGridLineHeightProperty); } set { SetValue(HorizontalGridLineHeightProperty, value); } }
        public Brush HorizontalGridLineBrush { get { return (Brush)GetValue(HorizontalGridLineBrushProperty); } set { SetValue(HorizontalGridLineBrushProperty, value); } }

        public bool DoubleClickExpandsNode { get; set; } = true;
        public ColumnDefinitionCollection EffectiveColumnDefinitions { get; set; }
        public bool IsVirtualizing { get; set; }
        public new VirtualizingMode VirtualizingMode { get; set; }
        public VirtualizingTreePanel TreePanel { get { return ItemsHost as VirtualizingTreePanel; } }

        public object SelectedItem
        {
            get { var r = Flattened().FirstOrDefault(n => n.IsSelected); return r == null ? null : r.Item; }
        }

        public IList SelectedItems { get { return Flattened().Where(n => n.IsSelected).Select(n => n.Item).ToList(); } }

        /// <summary>The nodes in display order: each node followed by its expanded children.</summary>
        IEnumerable<AdvTreeNode> Flattened()
        {
            return Expand(Items.Cast<object>().Select(i => ItemContainerManager.ContainerFromItem(i, true)).OfType<AdvTreeNode>());
        }

        static IEnumerable<AdvTreeNode> Expand(IEnumerable<AdvTreeNode> nodes)
        {
            foreach (var n in nodes)
            {
                yield return n;
                if (n.IsExpanded)
                    foreach (var c in Expand(n.Items.Cast<object>().Select(i => n.ItemContainerManager.ContainerFromItem(i, true)).OfType<AdvTreeNode>()))
                        yield return c;
            }
        }

        public int LogicalExtent { get { return Flattened().Count(); } }
        public int IndexOf(AdvTreeNode node) { return Flattened().ToList().IndexOf(node); }
        public AdvTreeNode GetNodeAt(int flatIndex, bool generate) { return Flattened().ElementAtOrDefault(flatIndex); }
        public AdvTreeNode GetNodeAt(Point point) { return this.HitTestForOne<AdvTreeNode>(point); }

        public AdvTreeNode GetNodeAtVerticalPosition(double y)
        {
            return Flattened().FirstOrDefault(n => n.IsVisible && n.TranslatePoint(new Point(), this).Y <= y && y < n.TranslatePoint(new Point(), this).Y + n.ActualHeight);
        }

        public override FrameworkElement GetContainerForItem(object item) { return new AdvTreeNode(); }
    }

    /// <summary>The grid control; hosts AdvGridRow containers.</summary>
    public class AdvGrid : AdvTabularControl
    {
        public bool AutoSetRowHeaderWidth { get; set; } = true;
        public int FirstRowNumber { get; set; } = 1;
        public FrameworkElement HeaderCorner { get; set; }
        public bool HighlightSelectedCellRowHeader { get; set; } = true;
        public double RowHeaderWidth { get; set; } = double.NaN;
        public AdvGridRowDetailsShowMode RowDetailsShowMode { get; set; }
        public AdvGridSelectionUnit SelectionUnit { get; set; } = AdvGridSelectionUnit.Row;
        public bool ShowRowDetailsRootLine { get; set; }
        public bool ShowRowHeaders { get; set; } = true;
        public DataTemplate RowDetailsTemplate { get; set; }

        /// <summary>Widens the row header to the widest width a row reports.</summary>
        public void RegisterRowHeaderWidth(double width)
        {
            if (AutoSetRowHeaderWidth && (double.IsNaN(RowHeaderWidth) || width > RowHeaderWidth)) RowHeaderWidth = width;
        }

        public override FrameworkElement GetContainerForItem(object item) { return new AdvGridRow(); }
    }

    /// <summary>The panel that shows the visible nodes of a tree, one under another.</summary>
    public class VirtualizingTreePanel : StackPanel
    {
    }

    public class AdvTreeCell : AdvCellControl { }

    public class AdvTreeCellPanel : AdvCellPanel { }

    #endregion

    #region Adorners

    /// <summary>Draws a tree node's root lines from the pens under the AdvTreeNode root line keys.</summary>
    public class RootLineAdorner : Adorner, IRootLineAdorner
    {
        public RootLineAdorner(UIElement adornedElement) : base(adornedElement) { IsHitTestVisible = false; }
        public void Refresh() { InvalidateVisual(); }
        public void Detatch()
        {
            var layer = AdornerLayer.GetAdornerLayer(AdornedElement);
            if (layer != null) layer.Remove(this);
        }

        protected override void OnRender(DrawingContext dc)
        {
            var node = AdornedElement as FrameworkElement;
            var pen = node == null ? null : node.TryFindResource(AdvTreeNode.VerticalRootLinePenKey) as Pen;
            if (pen != null) dc.DrawLine(pen, new Point(0, 0), new Point(0, node.ActualHeight));
        }
    }

    public class RowDetailsRootLineAdorner : RootLineAdorner
    {
        public RowDetailsRootLineAdorner(UIElement adornedElement) : base(adornedElement) { }
    }

    /// <summary>Shows a cell's error template around it.</summary>
    public class ValidationErrorAdorner : Adorner
    {
        static readonly HashSet<Type> registered = new HashSet<Type>();
        public ValidationErrorAdorner(UIElement adornedElement) : base(adornedElement) { }
        public static void RegisterClassErrorAdorner(Type type) { registered.Add(type); }
    }

    #endregion
}
