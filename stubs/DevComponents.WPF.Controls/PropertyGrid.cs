// Stand-in for the DotNetBar for WPF host types (not served by any registry here) that the files of
// 002_DevComponentsWPFControls build on; compiled into that assembly. Plain: the property grid (a
// list of the selected object's properties, each named, with a text box, a check box for bool or a
// choice for enums as its editor), the collection of its properties (loaded from the targets'
// property descriptors), the per-property overrides, and the editor hosts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
    public interface IPropertyGridPropertyValidator
    {
        /// <summary>An error message, or null when the property's value is valid.</summary>
        string Validate(PropertyGridProperty property);
    }

    /// <summary>The property grid: the settings its property collections read, and the rows of SelectedObject's properties.</summary>
    public class PropertyGrid : ContentControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGrid), new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).LoadRows()));

        public object SelectedObject { get { return GetValue(SelectedObjectProperty); } set { SetValue(SelectedObjectProperty, value); } }
        public bool IsLocked { get; set; }
        public IPropertyGridPropertyValidator PropertyValidator { get; set; }
        public EditorDescriptorCollection DefaultEditorDescriptors { get; } = new EditorDescriptorCollection();
        public bool ShowReadOnlyProperties { get; set; } = true;
        public int MaxSubPropertyLevel { get; set; } = 2;
        public bool ShowSubProperties { get; set; } = true;

        /// <summary>One row per shown property of SelectedObject: its name and an editor bound to its value.</summary>
        void LoadRows()
        {
            var properties = new PropertyGridPropertyCollection(null, this) { Target = SelectedObject };
            properties.Load();
            properties.Refresh();
            var rows = new Grid();
            rows.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto });
            rows.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
            foreach (var property in properties)
            {
                rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var name = new TextBlock { Text = property.DisplayName, ToolTip = property.Description, Margin = new Thickness(2, 2, 8, 2), VerticalAlignment = VerticalAlignment.Center };
                var editor = CreateEditor(property);
                editor.Margin = new Thickness(2);
                Grid.SetRow(name, rows.RowDefinitions.Count - 1);
                Grid.SetRow(editor, rows.RowDefinitions.Count - 1);
                Grid.SetColumn(editor, 1);
                rows.Children.Add(name);
                rows.Children.Add(editor);
            }
            Content = new ScrollViewer { Content = rows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        /// <summary>A check box for bool, a choice of the values for enums, otherwise a text box; each writes through the property's Value.</summary>
        static FrameworkElement CreateEditor(PropertyGridProperty property)
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            var binding = new Binding("Value") { Source = property, Mode = BindingMode.TwoWay, ValidatesOnExceptions = true };
            FrameworkElement editor;
            if (type == typeof(bool))
                BindingOperations.SetBinding(editor = new CheckBox(), ToggleButton.IsCheckedProperty, binding);
            else if (type.IsEnum)
                BindingOperations.SetBinding(editor = new ComboBox { ItemsSource = Enum.GetValues(type) }, Selector.SelectedItemProperty, binding);
            else
                BindingOperations.SetBinding(editor = new TextBox(), TextBox.TextProperty, binding);
            return editor;
        }
    }

    /// <summary>The grid's default editors by property type.</summary>
    public class EditorDescriptorCollection : Dictionary<Type, EditorDescriptor>
    {
        /// <summary>The descriptor for the property's type or its nearest base type, or null.</summary>
        public EditorDescriptor GetDescriptor(PropertyGridProperty property)
        {
            EditorDescriptor d;
            for (var type = property == null ? null : property.PropertyType; type != null; type = type.BaseType)
                if (TryGetValue(type, out d)) return d;
            return null;
        }
    }

    /// <summary>The properties of the targets, or the sub-properties of one property.</summary>
    public class PropertyGridPropertyCollection : ObservableCollection<PropertyGridProperty>
    {
        readonly List<PropertyGridProperty> hidden = new List<PropertyGridProperty>();

        public PropertyGridPropertyCollection(PropertyGridProperty parentProperty, PropertyGrid grid)
        {
            ParentProperty = parentProperty;
            Grid = grid;
        }

        public PropertyGrid Grid { get; private set; }
        public PropertyGridProperty ParentProperty { get; private set; }
        public bool AllowResetOnlyIfPropertyDescriptorCan { get; set; }
        public object Target { get; set; }
        public IList Targets { get; set; }
        public event EventHandler<PropertyChangedEventArgs> PropertyValueChanged;

        public void FirePropertyValueChanged(string name) { PropertyValueChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }

        /// <summary>Makes a property for each browsable property of the target (or the properties all targets share).</summary>
        public void Load()
        {
            Clear();
            hidden.Clear();
            if (ParentProperty != null) Target = ParentProperty.Value;
            IEnumerable<PropertyDescriptor> descriptors;
            if (Target != null)
                descriptors = TypeDescriptor.GetProperties(Target).Cast<PropertyDescriptor>();
            else if (Targets != null && Targets.Count > 0)
            {
                var sets = Targets.Cast<object>().Select(t => TypeDescriptor.GetProperties(t).Cast<PropertyDescriptor>().ToList()).ToList();
                descriptors = sets[0].Where(p => sets.All(s => s.Any(o => o.Name == p.Name && o.PropertyType == p.PropertyType)));
            }
            else return;
            foreach (var pd in descriptors.Where(p => p.IsBrowsable))
            {
                var property = new PropertyGridProperty(pd);
                property.ParentCollection = this;
                AddOrRestore(property);
            }
        }

        public void Refresh()
        {
            foreach (var p in this.ToList()) p.Refresh();
        }

        public void AddOrRestore(PropertyGridProperty property)
        {
            hidden.Remove(property);
            if (Contains(property) || !property.Show) { if (!property.Show && !hidden.Contains(property)) hidden.Add(property); return; }
            Add(property);
            MoveToOrderedPosition(property);
        }

        public void Hide(PropertyGridProperty property)
        {
            if (Remove(property)) hidden.Add(property);
        }

        /// <summary>Keeps the properties ordered by category, then sort string, then display name.</summary>
        public void MoveToOrderedPosition(PropertyGridProperty property)
        {
            int from = IndexOf(property);
            if (from < 0) return;
            var others = this.Where(p => p != property).ToList();
            int to = others.Count(p => Compare(p, property) <= 0);
            if (to != from) Move(from, to);
        }

        static int Compare(PropertyGridProperty a, PropertyGridProperty b)
        {
            int c = string.CompareOrdinal(a.Category ?? "", b.Category ?? "");
            if (c == 0) c = string.CompareOrdinal(a.SortString ?? "", b.SortString ?? "");
            if (c == 0) c = string.CompareOrdinal(a.DisplayName ?? "", b.DisplayName ?? "");
            return c;
        }
    }

    /// <summary>The overrides for one property of the grid.</summary>
    public class PropertyDefinition : DependencyObject
    {
        public static readonly DependencyProperty ShowPropertyOverrideProperty = DependencyProperty.Register("ShowPropertyOverride", typeof(bool?), typeof(PropertyDefinition), new PropertyMetadata(null));

        public event DependencyPropertyChangedEventHandler PropertyChanged;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            PropertyChanged?.Invoke(this, e);
        }

        public bool? AllowResetOverride { get; set; }
        public bool? IsReadOnlyOverride { get; set; }
        public bool? ShowPropertyOverride { get { return (bool?)GetValue(ShowPropertyOverrideProperty); } set { SetValue(ShowPropertyOverrideProperty, value); } }
        public bool? ShowSubPropertiesOverride { get; set; }
        public string CategoryOverride { get; set; }
        public string CategorySortStringOverride { get; set; }
        public string DescriptionOverride { get; set; }
        public string DisplayNameOverride { get; set; }
        public string SortStringOverride { get; set; }
        public EditorDescriptor EditorDescriptorOverride { get; set; }
        public TypeConverter TypeConverterOverride { get; set; }
        public int MaxSubPropertyLevelOverride { get; set; } = -1;
    }

    public class PropertyDefinitionCollection : Collection<PropertyDefinition> { }

    /// <summary>One row of the property grid.</summary>
    public class PropertyGridItem : Control { }

    /// <summary>The editor part of a property grid row.</summary>
    public class PropertyGridEditor : ContentControl
    {
        public static readonly ComponentResourceKey DefaultCollectionEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultCollectionEditorStyleKey");
        public static readonly ComponentResourceKey DefaultDialogWindowEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultDialogWindowEditorStyleKey");
    }

    /// <summary>Edits the items of a list: works on a copy that PersistChanges writes back.</summary>
    public class CollectionEditor : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IList), typeof(CollectionEditor), new PropertyMetadata(null, (d, e) => ((CollectionEditor)d).Reset()));

        public IList ItemsSource { get { return (IList)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public ObservableCollection<object> EditedItems { get; } = new ObservableCollection<object>();
        public bool IsReadOnly { get; set; }
        public bool CanCancel { get { return true; } }

        void Reset()
        {
            EditedItems.Clear();
            if (ItemsSource != null) foreach (var i in ItemsSource) EditedItems.Add(i);
        }

        public void PersistChanges()
        {
            var list = ItemsSource;
            if (IsReadOnly || list == null || list.IsReadOnly || list.IsFixedSize) return;
            list.Clear();
            foreach (var i in EditedItems) list.Add(i);
        }
    }

    /// <summary>The shared styles of the visual style dictionaries.</summary>
    public class VisualStylesDictionary : ResourceDictionary { }
}
