// Stand-in for the DotNetBar for WPF host types (not served by any registry here) that the files of
// 002_DevComponentsWPFControls build on; compiled into that assembly. Plain: the data form, group
// items, transition base, view model base, commands, converters and the helper extension methods.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    #region Data form and grouping

    /// <summary>A form of labelled fields.</summary>
    public class DataForm : ItemsControl
    {
        /// <summary>Moves the keyboard focus to the next field in the direction.</summary>
        public void NavigateNext(NavigationDirection direction, KeyboardNavigationMode mode)
        {
            var element = Keyboard.FocusedElement as UIElement;
            if (element == null) return;
            var focus = direction == NavigationDirection.Up ? FocusNavigationDirection.Up
                : direction == NavigationDirection.Down ? FocusNavigationDirection.Down
                : direction == NavigationDirection.Left ? FocusNavigationDirection.Left : FocusNavigationDirection.Right;
            if (!element.MoveFocus(new TraversalRequest(focus)) && mode == KeyboardNavigationMode.Cycle)
                MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }
    }

    /// <summary>A field of a data form that holds the fields of a sub-object.</summary>
    public class DataFormCompositeField : HeaderedItemsControl
    {
        public static readonly DependencyProperty CommitChangesProperty = DependencyProperty.Register("CommitChanges", typeof(bool), typeof(DataFormCompositeField), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

        public bool CommitChanges { get { return (bool)GetValue(CommitChangesProperty); } set { SetValue(CommitChangesProperty, value); } }
        public string DataPath { get; set; }
    }

    public class AdvGroupItem : ContentControl
    {
        public int AlternationCount { get; set; }
        public bool CanUserCollapse { get; set; } = true;
        public CollectionViewGroup Group { get { return DataContext as CollectionViewGroup; } }
        public bool HideIfEmpty { get; set; }
        public Style IsExpandedToggleButtonStyle { get; set; }
    }

    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Sets the field and raises PropertyChanged when the value changes.</summary>
        protected void SetPropertyValue<T>(T value, ref T field, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(value, field)) return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }

    [Flags]
    public enum TransitionAnimationFlags { None = 0, Reverse = 1 }

    /// <summary>Makes the storyboards that move views in and out.</summary>
    public abstract class TransitionAnimationProvider : DependencyObject
    {
        protected virtual Storyboard PrepareEnteringViewStoryboard(UIElement target, TransitionAnimationFlags flags = TransitionAnimationFlags.None) { return null; }
        protected virtual Storyboard PrepareLeavingViewStoryboard(UIElement target, TransitionAnimationFlags flags = TransitionAnimationFlags.None) { return null; }
    }

    #endregion

    #region Commands and converters

    public class RelayCommand : ICommand
    {
        readonly Action<object> execute;
        readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            if (execute == null) throw new ArgumentNullException("execute");
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) { return canExecute == null || canExecute(parameter); }
        public void Execute(object parameter) { execute(parameter); }
    }

    public abstract class ValueConverterBase<T> : IValueConverter where T : new()
    {
        static T instance;
        public static T Default { get { return instance == null ? (instance = new T()) : instance; } }
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { return DependencyProperty.UnsetValue; }
    }

    #endregion

    #region Extensions

    public static class DependencyExtensions
    {
        /// <summary>True when the value comes from no local, inherited or (with includeStyle) style source.</summary>
        public static bool IsUnsetValue(this DependencyProperty dp, DependencyObject d, bool includeStyle = false)
        {
            var source = DependencyPropertyHelper.GetValueSource(d, dp).BaseValueSource;
            if (source == BaseValueSource.Default) return true;
            return includeStyle && (source == BaseValueSource.Style || source == BaseValueSource.ImplicitStyleReference || source == BaseValueSource.StyleTrigger || source == BaseValueSource.DefaultStyle || source == BaseValueSource.DefaultStyleTrigger);
        }

        /// <summary>True when the value comes from none but the given sources (or the default).</summary>
        public static bool IsUnsetValue(this DependencyProperty dp, DependencyObject d, params BaseValueSource[] unsetSources)
        {
            var source = DependencyPropertyHelper.GetValueSource(d, dp).BaseValueSource;
            return source == BaseValueSource.Default || unsetSources.Contains(source);
        }
    }

    public static class TypeExtensions
    {
        public static object DefaultValue(this Type type) { return type != null && type.IsValueType ? Activator.CreateInstance(type) : null; }
        public static bool IsList(this Type type) { return type != null && typeof(IList).IsAssignableFrom(type) || GenericInterface(type, typeof(IList<>)) != null; }
        public static bool IsEnumerable(this Type type) { return type != null && typeof(IEnumerable).IsAssignableFrom(type); }

        public static Type GetCollectionMemberType(this Type type)
        {
            if (type == null) return null;
            if (type.IsArray) return type.GetElementType();
            var g = GenericInterface(type, typeof(IEnumerable<>));
            return g == null ? typeof(object) : g.GetGenericArguments()[0];
        }

        public static bool IsNullable(this Type type) { return type != null && Nullable.GetUnderlyingType(type) != null; }

        public static bool IsNumeric(this Type type, bool includeNullable)
        {
            if (type == null) return false;
            if (includeNullable && type.IsNullable()) type = Nullable.GetUnderlyingType(type);
            return type.IsNumericIntegral(false) || type == typeof(float) || type == typeof(double) || type == typeof(decimal);
        }

        public static bool IsNumericIntegral(this Type type, bool includeNullable)
        {
            if (type == null) return false;
            if (includeNullable && type.IsNullable()) type = Nullable.GetUnderlyingType(type);
            return type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort)
                || type == typeof(int) || type == typeof(uint) || type == typeof(long) || type == typeof(ulong);
        }

        static Type GenericInterface(Type type, Type generic)
        {
            if (type == null) return null;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == generic) return type;
            return type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == generic);
        }
    }

    public static class UIElementExtensions
    {
        /// <summary>True while a context menu of the element or of one of its descendants is open.</summary>
        public static bool IsContextMenuOpenWithin(UIElement element)
        {
            var menu = Keyboard.FocusedElement as DependencyObject;
            var open = menu == null ? null : menu.GetVisualParent<ContextMenu>(null, true);
            if (open == null) return false;
            var target = open.PlacementTarget as DependencyObject;
            return target != null && (target == element || target.GetVisualParent<UIElement>(e => e == element) != null);
        }
    }

    public static class ControlExtensions
    {
        public static void Bind(this DependencyObject target, DependencyProperty dp, object source, string path, BindingMode mode = BindingMode.OneWay)
        {
            BindingOperations.SetBinding(target, dp, new Binding(path) { Source = source, Mode = mode });
        }

        public static void Bind(this DependencyObject target, DependencyProperty dp, string path)
        {
            BindingOperations.SetBinding(target, dp, new Binding(path));
        }

        public static void Bind(this DependencyObject target, DependencyProperty dp, object source, DependencyProperty sourceProperty, BindingMode mode = BindingMode.OneWay,
            IValueConverter converter = null, object converterParameter = null, UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.Default,
            bool validatesOnDataErrors = false, bool validatesOnExceptions = false, bool notifyOnValidationError = false, object fallbackValue = null)
        {
            var binding = new Binding { Path = new PropertyPath(sourceProperty), Source = source, Mode = mode, Converter = converter, ConverterParameter = converterParameter,
                UpdateSourceTrigger = updateSourceTrigger, ValidatesOnDataErrors = validatesOnDataErrors, ValidatesOnExceptions = validatesOnExceptions,
                NotifyOnValidationError = notifyOnValidationError };
            if (fallbackValue != null) binding.FallbackValue = fallbackValue;
            BindingOperations.SetBinding(target, dp, binding);
        }

        static DependencyObject Parent(DependencyObject d)
        {
            if (d is Visual || d is System.Windows.Media.Media3D.Visual3D) return VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d);
            return LogicalTreeHelper.GetParent(d);
        }

        public static T GetVisualParent<T>(this DependencyObject d, Func<T, bool> predicate = null, bool includeSelf = false) where T : class
        {
            for (var p = includeSelf ? d : (d == null ? null : Parent(d)); p != null; p = Parent(p))
            {
                var t = p as T;
                if (t != null && (predicate == null || predicate(t))) return t;
            }
            return null;
        }

        public static T GetFirstDescendent<T>(this DependencyObject d, Func<T, bool> predicate = null) where T : class
        {
            return d.GetVisuals<T>().FirstOrDefault(t => predicate == null || predicate(t));
        }

        /// <summary>The visual descendants of type T, breadth first.</summary>
        public static IEnumerable<T> GetVisuals<T>(this DependencyObject d) where T : class
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(d);
            while (queue.Count > 0)
            {
                var p = queue.Dequeue();
                if (!(p is Visual)) continue;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(p); i++)
                {
                    var c = VisualTreeHelper.GetChild(p, i);
                    var t = c as T;
                    if (t != null) yield return t;
                    queue.Enqueue(c);
                }
            }
        }

        public static bool IsPointWithin(this UIElement element, Point point)
        {
            return new Rect(element.RenderSize).Contains(point);
        }

        public static T HitTestForOne<T>(this UIElement element, Point point) where T : class
        {
            var hit = element.InputHitTest(point) as DependencyObject;
            return hit == null ? null : hit.GetVisualParent<T>(null, true);
        }

        public static bool HasItems(this IEnumerable items)
        {
            if (items == null) return false;
            var e = items.GetEnumerator();
            return e.MoveNext();
        }

        public static string ToString(this object value, string format)
        {
            if (value == null) return null;
            var f = value as IFormattable;
            if (f != null) return f.ToString(format, CultureInfo.CurrentCulture);
            return string.IsNullOrEmpty(format) ? value.ToString() : string.Format(CultureInfo.CurrentCulture, format.Contains("{0") ? format : "{0:" + format + "}", value);
        }

        /// <summary>Follows a dotted property path from the object; null when a step is missing.</summary>
        public static object GetPropertyValue(this object value, string path)
        {
            foreach (var name in (path ?? "").Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (value == null) return null;
                var p = TypeDescriptor.GetProperties(value).Find(name, false);
                if (p == null) return null;
                value = p.GetValue(value);
            }
            return value;
        }

        public static bool HasProperty(this object value, string path)
        {
            var names = (path ?? "").Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var name in names)
            {
                if (value == null) return false;
                var p = TypeDescriptor.GetProperties(value).Find(name, false);
                if (p == null) return false;
                value = p.GetValue(value);
            }
            return names.Length > 0;
        }

        public static T GetAttribute<T>(this PropertyDescriptor descriptor) where T : Attribute
        {
            return descriptor == null ? null : descriptor.Attributes.OfType<T>().FirstOrDefault();
        }

        static readonly Dictionary<Delegate, DispatcherOperation> scheduled = new Dictionary<Delegate, DispatcherOperation>();

        /// <summary>Invokes the method later; while a call of it is still pending no second one is queued.</summary>
        public static void ScheduleInvoke(this Dispatcher dispatcher, Delegate method, params object[] args)
        {
            DispatcherOperation pending;
            if (scheduled.TryGetValue(method, out pending) && pending.Status == DispatcherOperationStatus.Pending) return;
            var op = dispatcher.BeginInvoke(method, args);
            scheduled[method] = op;
            op.Completed += (s, e) => scheduled.Remove(method);
        }

        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        public static void RemoveMaximizeAndMinimizeButtons(this Window window)
        {
            const int GWL_STYLE = -16, WS_MAXIMIZEBOX = 0x10000, WS_MINIMIZEBOX = 0x20000;
            var hwnd = new WindowInteropHelper(window).Handle;
            if (hwnd == IntPtr.Zero) return;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
        }
    }

    #endregion
}
