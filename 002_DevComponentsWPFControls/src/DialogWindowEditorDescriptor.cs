using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Text;
using System.Windows.Data;
using DevComponents.WPF.Controls;
using System.Globalization;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Provides a property descriptor for a property that shows a label and a button to show a dialog box.
    /// </summary>
    public class DialogWindowEditorDescriptor : EditorDescriptor
    {
        #region Static

        // Used to indicate that the value of Text is not set.
        const String TEXT_UNSET_VALUE = "TEXT_UNSET_VALUE";

        /// <summary>
        /// Specifies the string value converter used by the DialogWindowEditorDescriptor.
        /// </summary>
        private static DialogWindowEditorStringValueConverter _DefaultValueConverter = new DialogWindowEditorStringValueConverter();

        /// <summary>
        /// The PropertyToStringValueConverter used by the DialogWindowEditorDescriptor that checks the 
        /// DialogWindowEditorDescriptor.Text value and returns it if it's set
        /// </summary>
        private class DialogWindowEditorStringValueConverter : EditorDescriptor.PropertyToStringValueConverter
        {
            /// <summary>
            /// If the text is set in the DialogWindowEditorDescriptor it will return it as the display string, otherwise it
            /// performs the base conversion.
            /// </summary>
            /// <param name="value">The value of the property</param>
            /// <param name="targetType">The kind of type to convert to</param>
            /// <param name="parameter">The PropertyGridProperty</param>
            /// <param name="culture"></param>
            /// <returns></returns>
            public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A soft cast here, unlike the base class, so a wrong parameter type simply skips
                // the Text override.
                PropertyGridProperty property = parameter as PropertyGridProperty;
                if (property != null)
                {
                    DialogWindowEditorDescriptor descriptor = property.EditorDescriptor as DialogWindowEditorDescriptor;
                    // The marker string means "Text not set"; a caller who sets Text to exactly
                    // this value gets the base conversion instead.
                    if (descriptor != null && descriptor.Text != TEXT_UNSET_VALUE)
                    {
                        // A set Text, even null or empty, replaces the value's text entirely.
                        return descriptor.Text;
                    }
                }

                return base.Convert(value, targetType, parameter, culture);
            }

            /// <summary>
            /// Convert string back into a property's value
            /// </summary>
            /// <param name="value">value</param>
            /// <param name="targetType">targetType</param>
            /// <param name="parameter">parameter</param>
            /// <param name="culture">culture</param>
            /// <returns>The converted value</returns>
            public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return base.ConvertBack(value, targetType, parameter, culture);
            }
        }

        #endregion Static

        #region Ctor

        /// <summary>
        /// Creates a new Dialog Window Editor Descriptor for a particular property.
        /// </summary>
        public DialogWindowEditorDescriptor()
        {
            // The type of window to show defaults to the generic DialogWindow.
            DialogWindowType = typeof(DialogWindow);
            // Dialog-edited values are not typed into the cell by default.
            EnableInCellEditing = false;
            // Text starts at the marker so the converter can tell "never set" apart from null.
            Text = TEXT_UNSET_VALUE;
            // NaN leaves the window size unset; the collection editor replaces these with fixed
            // sizes.
            WindowWidth = Double.NaN;
            WindowHeight = Double.NaN;
        }

        #endregion Ctor

        #region Members

        /// <summary>
        /// Looks up the PropertyGridStyles.DefaultDialogWindowEditorStyle in the PropertyGridEditor to
        /// obtain a style setter that sets the default EditorTemplate as well as the DialogWindowStyle template.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public override Style GetEditorStyle(PropertyGridItem property)
        {
            // Get DefaultDialogWindowEditorStyle
            Style editorStyle = property.TryFindResource(PropertyGridEditor.DefaultDialogWindowEditorStyleKey) as Style;
            // Without the resource no style is returned and DialogWindowStyle keeps whatever it
            // held.
            if (editorStyle == null)
            {
                return null;
            }

            // Try to get the DialogWindowStyle out of the DefaultDialogWindowEditorStyle resources or base resources.
            if (editorStyle.Resources.Contains("DialogWindowStyle"))
            {
                // This overwrites any DialogWindowStyle the caller set, each time the editor style
                // is fetched.
                DialogWindowStyle = editorStyle.Resources["DialogWindowStyle"] as Style;
            }
            else if (editorStyle.BasedOn != null && editorStyle.BasedOn.Resources.Contains("DialogWindowStyle"))
            {
                // Only one BasedOn level is searched.
                DialogWindowStyle = editorStyle.BasedOn.Resources["DialogWindowStyle"] as Style;
            }

            return editorStyle;
        }

        /// <summary>
        /// Gets/Sets a converter used to convert the property value into a string to display in the Text Box, combo box or 
        /// anywhere else text is shown for the property.  Always uses _DefaultValueConverter which handles
        /// the DialogWindowEditorDescriptor.Text property.
        /// </summary>
        /// <remarks>
        /// Overrides the EditorDescriptor.ToStringValueConverter to return a special _DefaultValueConverter.
        /// </remarks>
        public override IValueConverter ToStringValueConverter
        {
            // There is no setter, so assigning a converter to this descriptor is impossible, and
            // ToStringValueConverter on the base class type still returns this one because the
            // property is virtual.
            get { return _DefaultValueConverter; }
        }

        /// <summary>
        /// Gets or sets the description of the current property value using in the editor.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the string to use as the DialogWindow's Title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the image source to use as the DilogWindow's Icon.
        /// </summary>
        public System.Windows.Media.ImageSource WindowIcon { get; set; }

        /// <summary>
        /// Gets or sets the type of the dialog window to show.  The default is the generic 
        /// DialogWindow.
        /// </summary>
        public System.Type DialogWindowType { get; set; }

        /// <summary>
        /// Gets/Sets the Window Height of the DialogWindow.  
        /// </summary>
        /// <remarks>Defaults to NaN</remarks>
        public double WindowHeight { get; set; }

        /// <summary>
        /// Gets/Sets the Window Width of the DialogWindow.
        /// </summary>
        /// <remarks>Defaults to NaN</remarks>
        public double WindowWidth { get; set; }

        /// <summary>
        /// Gets or sets the DialogWindow style to override as well as the DialogWindow's style.  The style can
        /// also be set on the PropertyGridStyles.DefaultDialogWindowEditorStyle by overriding the DialogWindowStyle template
        /// resource.
        /// </summary>
        public Style DialogWindowStyle { get; set; }

        /// <summary>
        /// Gets/Sets the property definitions of the PropertyGrid that will be shown in the 
        /// DialogWindow for editing.
        /// </summary>
        public PropertyDefinitionCollection PropertyGridPropertyDefinitions { get; set; }

        #endregion Members
    }
}
