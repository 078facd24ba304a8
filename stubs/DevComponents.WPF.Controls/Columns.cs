// Stand-in for the DotNetBar for WPF host types (not served by any registry here) that the files of
// 002_DevComponentsWPFControls build on; compiled into that assembly. Plain: column definitions
// and their collection keep their state and raise their change events.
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
using System.Windows.Input;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    public enum ColumnPin { NotPinned, Left, Right }
    public enum ColumnSort { None, Ascending, Descending, Unsortable }
    public enum ColumnHeaderClickBehavior { Nothing, SelectColumn, SortByColumn, SortByColumnWithClear }
    [Flags] public enum ColumnHeaderContextMenuOptions { None = 0, Sort = 1, Group = 2, Pin = 4, Hide = 8, All = Sort | Group | Pin | Hide }
    public enum ColumnRenderDataInvlidatedReason { CollectionChanged, ColumnIsVirtualizedChanged, ColumnPixelWidthChanged, ColumnVisibility, ColumnPinChanged }
    public enum InsertionAdornerMode { InsertBefore, InsertAfter, InsertInto }
    public enum InsertionAdornerLineCapPosition { None, Start, End, Both }

    public class ColumnRenderDataInvidatedEventArgs : EventArgs
    {
        public ColumnRenderDataInvidatedEventArgs(ColumnRenderDataInvlidatedReason reason) { Reason = reason; }
        public ColumnRenderDataInvlidatedReason Reason { get; private set; }
    }

    public delegate void ColumnRenderDataInvidatedEventHandler(object sender, ColumnRenderDataInvidatedEventArgs e);

    /// <summary>One column of a tree or grid, declared in XAML.</summary>
    public class ColumnDefinition : FrameworkContentElement
    {
        static DependencyProperty Dp<T>(string name, T defaultValue)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(ColumnDefinition), new FrameworkPropertyMetadata(defaultValue, OnAnyPropertyChanged));
        }

        public static readonly DependencyProperty CellContentTemplateProperty = Dp<DataTemplate>("CellContentTemplate", null);
        public static readonly DependencyProperty CellEditTemplateProperty = Dp<DataTemplate>("CellEditTemplate", null);
        public static readonly DependencyProperty CellEditorStyleProperty = Dp<Style>("CellEditorStyle", null);
        public static readonly DependencyProperty CellForegroundProperty = Dp<Brush>("CellForeground", null);
        public static readonly DependencyProperty CellHorizontalContentAlignmentProperty = Dp("CellHorizontalContentAlignment", HorizontalAlignment.Stretch);
        public static readonly DependencyProperty CellIsEditableProperty = Dp("CellIsEditable", true);
        public static readonly DependencyProperty CellIsSelectableProperty = Dp("CellIsSelectable", true);
        public static readonly DependencyProperty CellPaddingProperty = Dp("CellPadding", new Thickness(2, 0, 2, 0));
        public static readonly DependencyProperty CellStyleProperty = Dp<Style>("CellStyle", null);
        public static readonly DependencyProperty CellVerticalContentAlignmentProperty = Dp("CellVerticalContentAlignment", VerticalAlignment.Center);
        public static readonly DependencyProperty BackgroundProperty = Dp<Brush>("Background", null);
        public static readonly DependencyProperty HeaderBackgroundProperty = Dp<Brush>("HeaderBackground", null);
        public static readonly DependencyProperty HeaderBorderThicknessProperty = Dp("HeaderBorderThickness", new Thickness(0, 0, 1, 1));
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = Dp("HorizontalContentAlignment", HorizontalAlignment.Left);
        public static readonly DependencyProperty VerticalContentAlignmentProperty = Dp("VerticalContentAlignment", VerticalAlignment.Center);
        public static readonly DependencyProperty PaddingProperty = Dp("Padding", new Thickness(2));
        public static readonly DependencyProperty VisibilityProperty = Dp("Visibility", Visibility.Visible);
        public static readonly DependencyProperty IsCellSelectedWithinProperty = Dp("IsCellSelectedWithin", false);
        public static readonly DependencyProperty IsSelectableProperty = Dp("IsSelectable", true);
        public static readonly DependencyProperty IsSelectedProperty = Dp("IsSelected", false);
        public static readonly DependencyProperty BeginEditTriggerModeProperty = Dp("BeginEditTriggerMode", BeginEditTriggerMode.DoubleClickOrKeyDownSelected);
        public static readonly DependencyProperty PinProperty = Dp("Pin", ColumnPin.NotPinned);
        public static readonly DependencyProperty StringFormatProperty = Dp<string>("StringFormat", null);

        double pixelWidth = double.NaN;
        double autoWidth;

        public ColumnDefinition()
        {
            PinCommand = new RelayCommand(p => Pin = p is ColumnPin ? (ColumnPin)p : ColumnPin.NotPinned);
        }

        static void OnAnyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (ColumnDefinition)d;
            c.PropertyChanged?.Invoke(c, e);
            if (c.ParentCollection == null) return;
            if (e.Property == VisibilityProperty) c.ParentCollection.InvalidateRenderData(ColumnRenderDataInvlidatedReason.ColumnVisibility);
            else if (e.Property == PinProperty) c.ParentCollection.InvalidateRenderData(ColumnRenderDataInvlidatedReason.ColumnPinChanged);
        }

        public event DependencyPropertyChangedEventHandler PropertyChanged;

        public DataTemplate CellContentTemplate { get { return (DataTemplate)GetValue(CellContentTemplateProperty); } set { SetValue(CellContentTemplateProperty, value); } }
        public DataTemplate CellEditTemplate { get { return (DataTemplate)GetValue(CellEditTemplateProperty); } set { SetValue(CellEditTemplateProperty, value); } }
        public Style CellEditorStyle { get { return (Style)GetValue(CellEditorStyleProperty); } set { SetValue(CellEditorStyleProperty, value); } }
        public Style CellStyle { get { return (Style)GetValue(CellStyleProperty); } set { SetValue(CellStyleProperty, value); } }
        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public bool IsCellSelectedWithin { get { return (bool)GetValue(IsCellSelectedWithinProperty); } set { SetValue(IsCellSelectedWithinProperty, value); } }
        public bool IsSelectable { get { return (bool)GetValue(IsSelectableProperty); } set { SetValue(IsSelectableProperty, value); } }
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }
        public ColumnPin Pin { get { return (ColumnPin)GetValue(PinProperty); } set { SetValue(PinProperty, value); } }
        public string StringFormat { get { return (string)GetValue(StringFormatProperty); } set { SetValue(StringFormatProperty, value); } }

        public double GridLineWidth { get; set; } = 1.0;
        public Visibility GridLineVisibility { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public object Header { get; set; }
        public ColumnHeaderClickBehavior HeaderClickBehavior { get; set; } = ColumnHeaderClickBehavior.SortByColumn;
        public GridLength Width { get; set; } = GridLength.Auto;
        public Binding Binding { get; set; }
        public string BindingMemberPath { get; set; }
        public EditorSettings EditorSettings { get; set; }
        public bool CanGroupBy { get; set; } = true;
        public ColumnSort ColumnSort { get; set; }
        public int SortPriorityLevel { get; set; }
        public ColumnHeaderContextMenuOptions ContextMenuOptions { get; set; } = ColumnHeaderContextMenuOptions.All;
        public int IndexInParent { get { return ParentCollection == null ? -1 : ParentCollection.IndexOf(this); } }
        public ColumnDefinitionCollection ParentCollection { get; internal set; }
        public bool IsAutoSizing { get { return Width.IsAuto; } }
        public bool IsLocked { get; set; }
        public bool IsColumnVirtualized { get; set; }
        public IList SelectedCellRowItems { get; } = new ObservableCollection<object>();
        public ICommand PinCommand { get; private set; }

        /// <summary>The width in pixels; NaN until known.</summary>
        public double PixelWidth
        {
            get { return Width.IsAbsolute ? Width.Value : pixelWidth; }
        }

        /// <summary>Auto-sized columns grow to the widest content a cell or header reports.</summary>
        public void RegisterWidthForAutoSize(double width, bool fromCell)
        {
            if (!IsAutoSizing || width <= autoWidth) return;
            autoWidth = width;
            SetPixelWidth(width);
        }

        public void UserSetPixelWidth(double width)
        {
            Width = new GridLength(width);
            SetPixelWidth(width);
        }

        internal void SetPixelWidth(double width)
        {
            pixelWidth = width;
            if (ParentCollection != null) ParentCollection.InvalidateRenderData(ColumnRenderDataInvlidatedReason.ColumnPixelWidthChanged);
        }

        /// <summary>Makes a binding from BindingMemberPath and picks editor settings for the property's type when none are set.</summary>
        public void EnsureEditorSettingsAndBinding(Type itemType, object dataContext)
        {
            if (Binding == null && !string.IsNullOrEmpty(BindingMemberPath)) Binding = new Binding(BindingMemberPath);
            if (EditorSettings != null || itemType == null) return;
            string path = Binding != null && Binding.Path != null ? Binding.Path.Path : BindingMemberPath;
            var property = string.IsNullOrEmpty(path) ? null : itemType.GetProperty(path);
            EditorSettings = property != null ? EditorSettingsFactory.GetSettings(property) : EditorSettings.Default;
        }

        public string GetPropertyNameForSortDescription()
        {
            if (Binding != null && Binding.Path != null) return Binding.Path.Path;
            return BindingMemberPath;
        }
    }

    /// <summary>The column definitions of a tree, node or grid.</summary>
    public class ColumnDefinitionCollection : FrameworkContentElement, IEnumerable<ColumnDefinition>
    {
        public static readonly DependencyProperty AlternationCountProperty = DependencyProperty.Register("AlternationCount", typeof(int), typeof(ColumnDefinitionCollection), new FrameworkPropertyMetadata(0));

        readonly ObservableCollection<ColumnDefinition> columns = new ObservableCollection<ColumnDefinition>();

        public ColumnDefinitionCollection()
        {
            columns.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (ColumnDefinition c in e.NewItems) { c.ParentCollection = this; AddLogicalChild(c); }
                if (e.OldItems != null) foreach (ColumnDefinition c in e.OldItems) { c.ParentCollection = null; RemoveLogicalChild(c); }
                CollectionChanged?.Invoke(this, e);
                InvalidateRenderData(ColumnRenderDataInvlidatedReason.CollectionChanged);
            };
        }

        public int AlternationCount { get { return (int)GetValue(AlternationCountProperty); } set { SetValue(AlternationCountProperty, value); } }

        public event ColumnRenderDataInvidatedEventHandler RenderDataInvalidated;
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event DependencyPropertyChangedEventHandler PropertyChanged;

        internal void InvalidateRenderData(ColumnRenderDataInvlidatedReason reason)
        {
            RenderDataInvalidated?.Invoke(this, new ColumnRenderDataInvidatedEventArgs(reason));
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            PropertyChanged?.Invoke(this, e);
        }

        public IList<ItemsCollection> ColumnedItems { get; } = new List<ItemsCollection>();
        public bool HasPinnedColumns { get { return columns.Any(c => c.Pin != ColumnPin.NotPinned); } }
        public IEnumerable<ColumnDefinition> InternalColumns { get { return columns; } }

        public IEnumerable<ColumnDefinition> PinOrderedVisibleColumns
        {
            get
            {
                var visible = columns.Where(c => c.Visibility == Visibility.Visible).ToList();
                return visible.Where(c => c.Pin == ColumnPin.Left).Concat(visible.Where(c => c.Pin == ColumnPin.NotPinned)).Concat(visible.Where(c => c.Pin == ColumnPin.Right)).ToList();
            }
        }

        public IEnumerable<ColumnDefinition> SelectedColumns { get { return columns.Where(c => c.IsSelected).ToList(); } }
        public ColumnDefinition FocusedColumn { get; set; }
        public bool ShowGridLines { get; set; }
        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;
        public bool IsContextMenuEnabled { get; set; } = true;
        public ColumnHeaderContextMenuOptions ContextMenuOptions { get; set; } = ColumnHeaderContextMenuOptions.All;

        /// <summary>Shares the room left over by the fixed columns among the star columns by their weights.</summary>
        public bool UpdateStarredColumnWidths(double available, double availableWidth, double viewportWidth, double diff, double extentWidth, bool resetStarredWidths)
        {
            var stars = columns.Where(c => c.Visibility == Visibility.Visible && c.Width.IsStar).ToList();
            if (stars.Count == 0) return false;
            double fixedWidth = columns.Where(c => c.Visibility == Visibility.Visible && !c.Width.IsStar).Sum(c => double.IsNaN(c.PixelWidth) ? 0 : c.PixelWidth);
            double room = Math.Max(0, (double.IsInfinity(availableWidth) ? viewportWidth : availableWidth) - fixedWidth);
            double weights = stars.Sum(c => c.Width.Value);
            bool changed = false;
            foreach (var c in stars)
            {
                double w = weights <= 0 ? 0 : room * c.Width.Value / weights;
                if (resetStarredWidths || double.IsNaN(c.PixelWidth) || Math.Abs(c.PixelWidth - w) > 0.5) { c.SetPixelWidth(w); changed = true; }
            }
            return changed;
        }

        public void Add(ColumnDefinition column) { columns.Add(column); }
        public ColumnDefinition this[int index] { get { return columns[index]; } }
        public int Count { get { return columns.Count; } }
        public int IndexOf(ColumnDefinition column) { return columns.IndexOf(column); }
        public IEnumerator<ColumnDefinition> GetEnumerator() { return columns.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        protected override IEnumerator LogicalChildren { get { return columns.GetEnumerator(); } }
    }

    /// <summary>The header row: one ColumnPresenter per column in a ColumnsPresenterPanel.</summary>
    public class ColumnsPresenter : Control
    {
        double headerHeight = double.NaN;

        public ColumnDefinitionCollection ColumnDefinitions { get; set; }
        public IEnumerable<ColumnPresenter> ColumnPresenters { get { return ItemsHost == null ? Enumerable.Empty<ColumnPresenter>() : ItemsHost.Children.OfType<ColumnPresenter>().ToList(); } }
        public ScrollViewer ColumnScroll { get; set; }
        public IItemsHost ColumnsOwner { get; set; }
        public ColumnHeaderClickBehavior HeaderClickBehavior { get; set; } = ColumnHeaderClickBehavior.SortByColumn;
        public event EventHandler HeaderHeightChanged;

        public double HeaderHeight
        {
            get { return headerHeight; }
            set { if (headerHeight.Equals(value)) return; headerHeight = value; HeaderHeightChanged?.Invoke(this, EventArgs.Empty); }
        }

        public ColumnsPresenterPanel ItemsHost { get; set; }
        public double LabelHeight { get; set; }
        public double LeftPinSeparatorWidth { get; set; } = 2.0;
        public double RightPinSeparatorWidth { get; set; } = 2.0;
    }

    /// <summary>The line between pinned and unpinned columns.</summary>
    public class PinnedColumnsSeparator : Control
    {
        public ColumnDefinition AdjacentPinnedColumn { get; set; }
        public ColumnPin Pin { get; set; }
    }
}
