// Stand-in for the DotNetBar for WPF host types (not served by any registry here) that the files of
// 002_DevComponentsWPFControls build on; compiled into that assembly. Plain: editor settings that
// pick the default editor style of their kind, the visual style attached property, and a
// dispatcher wait.
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    public enum EditEndingAction { Commit, Cancel }

    public enum AutoCompleteOptions { None, Suggest, Append, SuggestAppend }

    public enum VisualStyle { None, Office2010Silver, Office2010Blue, Office2010Black, VS2010, Windows7 }

    /// <summary>Says how a value is edited in place; also read as an attribute of the property.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false)]
    public class EditorSettings : Attribute
    {
        public static readonly EditorSettings Default = new EditorSettings();

        public string Mask { get; set; }
        public object NewItemPlaceholderValue { get; set; }
        public Type PropertyType { get; set; }
        public string StringFormat { get; set; }
        public IValueConverter ToStringValueConverter { get; set; }

        /// <summary>The resource key of the default editor style for this kind of value; null for plain text.</summary>
        protected virtual object EditorStyleKey
        {
            get { return PropertyType != null && PropertyType.IsNumeric(true) ? EditingContentControl.DefaultNumericEditorStyleKey : null; }
        }

        /// <summary>Finds the default editor style of this kind from the element's resources.</summary>
        public Style GetEditorStyle(FrameworkElement element)
        {
            var key = EditorStyleKey;
            return key == null || element == null ? null : element.TryFindResource(key) as Style;
        }
    }

    public class BooleanEditorSettings : EditorSettings
    {
        protected override object EditorStyleKey { get { return EditingContentControl.DefaultBooleanEditorStyleKey; } }
    }

    public class EnumEditorSettings : EditorSettings
    {
        protected override object EditorStyleKey { get { return EditingContentControl.DefaultEnumEditorStyleKey; } }
    }

    public class DateEditorSettings : EditorSettings
    {
        protected override object EditorStyleKey { get { return EditingContentControl.DefaultDateEditorStyleKey; } }
    }

    public class PrimitiveCollectionEditorSettings : EditorSettings
    {
        protected override object EditorStyleKey { get { return EditingContentControl.DefaultPrimitiveTypeCollectionEditorStyleKey; } }
    }

    public class CollectionEditorSettings : EditorSettings
    {
        protected override object EditorStyleKey { get { return EditingContentControl.DefaultCollectionEditorStyleKey; } }
    }

    public class DialogWindowEditorSettings : EditorSettings
    {
        public bool CreateNewIfNull { get; set; }
        public DataTemplate DialogWindowContentTemplate { get; set; }
        public Style DialogWindowStyle { get; set; }
        public string DialogWindowTitle { get; set; }
        public BindingBase WindowContentBinding { get; set; }
        public double WindowHeight { get; set; } = double.NaN;
        public double WindowWidth { get; set; } = double.NaN;
        protected override object EditorStyleKey { get { return EditingContentControl.DefaultDialogWindowEditorStyleKey; } }
    }

    /// <summary>The visual style, inherited down the element tree.</summary>
    public static class VisualStyleManager
    {
        public static readonly DependencyProperty VisualStyleProperty = DependencyProperty.RegisterAttached("VisualStyle", typeof(VisualStyle), typeof(VisualStyleManager), new FrameworkPropertyMetadata(VisualStyle.None, FrameworkPropertyMetadataOptions.Inherits));

        public static VisualStyle GetVisualStyle(DependencyObject d) { return (VisualStyle)d.GetValue(VisualStyleProperty); }
        public static void SetVisualStyle(DependencyObject d, VisualStyle value) { d.SetValue(VisualStyleProperty, value); }
        public static VisualStyle GetEffectiveVisualStyle(DependencyObject d) { return GetVisualStyle(d); }
    }

    public static class DispatcherHelper
    {
        /// <summary>Runs the dispatcher until the work queued above the given priority is done.</summary>
        public static void WaitForPriority(DispatcherPriority priority)
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(priority, new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
