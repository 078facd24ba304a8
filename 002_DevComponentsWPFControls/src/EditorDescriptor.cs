using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Describes the editor used for a property shown in a PropertyGrid, including how the property
    /// value is displayed as text, converted back, auto-completed and validated.
    /// </summary>
    /// <remarks>
    /// Derived descriptors can supply their own editor style through <see cref="GetEditorStyle"/>, such as the
    /// <see cref="DialogWindowEditorDescriptor"/> and its <see cref="CollectionEditorDescriptor"/> implementation.
    /// </remarks>
    public class EditorDescriptor : Attribute, INotifyPropertyChanged
    {
        #region Static

        /// <summary>
        /// Stand-alone value converter that handles PropertyToString conversions.
        /// </summary>
        private static readonly PropertyToStringValueConverter _DefaultValueConverter = new PropertyToStringValueConverter();

        /// <summary>
        /// Provides a converter to convert a Property Value to a certain string
        /// </summary>
        protected class PropertyToStringValueConverter : IValueConverter
        {
            /// <summary>
            /// Converts the given property value (value) to a string using converters from the property
            /// or possibly DisplayMemberPath, or TypeConverters on the value/type.
            /// </summary>
            /// <param name="value">value</param>
            /// <param name="targetType">The string type</param>
            /// <param name="parameter">The <see cref="PropertyGridProperty"/></param>
            /// <param name="culture">culture</param>
            /// <returns>Some string that represents the value... hopefully   :) </returns>
            public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The binding parameter must be a PropertyGridProperty or null; any other object
                // makes this cast throw.
                PropertyGridProperty property = (PropertyGridProperty)parameter;
                EditorDescriptor descriptor = (property != null) ? property.EditorDescriptor : null;

                // If null, use the descriptor's NullValueDisplayString
                if (value == null)
                {
                    if (descriptor != null)
                    {
                        // A null value shows NullValueDisplayString, which may itself be null.
                        return descriptor.NullValueDisplayString;
                    }

                    return null;
                }

                string text = null;

                if (descriptor != null)
                {
                    // If we have a DisplayMemberPath, by all means attempt to use it
                    if (!String.IsNullOrWhiteSpace(descriptor.DisplayMemberPath))
                    {
                        // Inspect the current value
                        object val = value.GetPropertyValue(descriptor.DisplayMemberPath);

                        // As long as the value is not null we're good to go...
                        if (val != null)
                        {
                            if (!String.IsNullOrWhiteSpace(descriptor.StringFormat))
                            {
                                // The format is applied to the member value, not the whole value;
                                // if the member is null the format is tried on the value itself
                                // below.
                                text = val.ToString(descriptor.StringFormat);
                            }
                            else
                            {
                                text = val.ToString();
                            }
                        }
                    }

                    // If we still don't have a string, try the StringFormat if it's provided...
                    if (text == null && !String.IsNullOrWhiteSpace(descriptor.StringFormat))
                    {
                        text = value.ToString(descriptor.StringFormat);
                    }
                }

                // Last things first, see if the value is a string...
                if (text == null)
                {
                    // Strings pass through unchanged before any type converter is tried.
                    text = value as string;
                }

                // Haven't been able to convert it properly?
                if (text == null)
                {
                    // Attempt to use the type converter
                    var converter = (property != null) ? property.TypeConverter : null;

                    if (converter == null)
                    {
                        // The property's own converter wins; the value's default converter is only
                        // a fallback.
                        converter = TypeDescriptor.GetConverter(value);
                    }

                    if (converter != null && converter.CanConvertTo(typeof(string)))
                    {
                        try
                        {
                            // Converter failures are swallowed so display falls back to ToString
                            // rather than breaking the binding.
                            text = (string)converter.ConvertTo(value, typeof(string));
                        }
                        catch
                        {
                            // eat it!
                        }
                    }

                    // Still nothing, just look at the object's ToString() method...
                    if (text == null)
                    {
                        // An empty ToString result here is shown as empty, not as the null display
                        // string; that substitution only applies when the text came from the paths
                        // above.
                        text = value.ToString();
                    }
                }
                else if (String.IsNullOrEmpty(text) && descriptor != null)
                {
                    // If the result is blank, use the descriptor's NullValueDisplayString
                    text = descriptor.NullValueDisplayString;
                }

                return text;
            }

            /// <summary>
            /// Converts a string back into an object.
            /// </summary>
            /// <param name="value">STring value</param>
            /// <param name="targetType">Kind of value to convert into</param>
            /// <param name="parameter">The property grid property</param>
            /// <param name="culture">Whatevs</param>
            /// <returns>Value converted into another type, or null if it can't be converted</returns>
            public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // A null value or an object target is passed back untouched, so no converter or
                // null display string is applied.
                if (value == null || targetType == typeof(object))
                {
                    return value;
                }

                string text = value as string;

                // When it's a class or nullable type, convert blank text into null
                if (targetType.IsClass || targetType.IsNullable())
                {
                    // Blank text on a reference or nullable type means null; value types keep
                    // going so conversion can fail or succeed below.
                    if (String.IsNullOrEmpty(text))
                    {
                        return null;
                    }
                }

                // Handle things from the editor descriptor...
                PropertyGridProperty property = (PropertyGridProperty)parameter;
                EditorDescriptor descriptor = (property != null) ? property.EditorDescriptor : null;

                // Typing the exact null display string clears the value; a real value equal to
                // that string cannot be entered this way.
                if (descriptor != null && descriptor.NullValueDisplayString != null && text == descriptor.NullValueDisplayString)
                {
                    // Means we were set to null
                    return null;
                }

                object result = null;

                // Using the TypeConverter to go from text back to original object...
                var converter = (property != null) ? property.TypeConverter : null;

                if (converter == null)
                {
                    // This fetches the converter for the incoming value (usually a string), not
                    // for targetType, so without a property converter the result is normally the
                    // text itself.
                    converter = TypeDescriptor.GetConverter(value);
                }

                // value is non-null here because null returned early above.
                if (converter != null && converter.CanConvertFrom(value.GetType()))
                {
                    try
                    {
                        result = converter.ConvertFrom(value);
                    }
                    catch
                    {
                        // Eat it
                    }
                }

                // Haven't found anything?  Is it maybe a number?
                if (result == null && value.GetType().GetInterface(typeof(IConvertible).Name) != null)
                {
                    try
                    {
                        // Uses the current culture of the thread, not the culture argument; on
                        // failure the raw value is returned so the binding can report it.
                        return System.Convert.ChangeType(value, targetType);
                    }
                    catch
                    {
                        // Just use the value...
                        result = value;
                    }
                }

                return result;
            }
        }

        #endregion Static

        #region Ctor

        /// <summary>
        /// Creates a new editor description.
        /// </summary>
        public EditorDescriptor()
            :this(true)
        {
        }

        /// <summary>
        /// Creates a new editor description with the given settings.
        /// </summary>
        /// <param name="enableInCellEditing">Enable editing directly in in-place cells</param>
        public EditorDescriptor(bool enableInCellEditing)
        {
            // Goes through the setter so PropertyChanged would fire, though no handler can be
            // attached yet during construction.
            EnableInCellEditing = enableInCellEditing;
        }

        #endregion Ctor

        #region Members

        /// <summary>
        /// Get/Set whether this Descriptor's property values can be edited in-place in active cells.
        /// </summary>
        /// <remarks>
        /// Defaults to true.
        /// </remarks>
        public bool EnableInCellEditing
        {
            get { return _EnableInCellEditing; }
            set
            {
                if (value != _EnableInCellEditing)
                {
                    _EnableInCellEditing = value;
                    OnPropertyChanged("EnableInCellEditing");
                }
            }
        }
        private bool _EnableInCellEditing;

        /// <summary>
        /// Get/Set whether the editor should commit changes when the current value of the property box changes or wait for a lost
        /// focus.
        /// </summary>
        /// <remarks>
        /// Defaults to false.
        /// </remarks>
        public bool CommitOnValueChanged
        {
            get { return _CommitOnValueChanged; }
            set
            {
                if (value != _CommitOnValueChanged)
                {
                    _CommitOnValueChanged = value;
                    OnPropertyChanged("CommitOnValueChanged");
                }
            }
        }
        private bool _CommitOnValueChanged;

        /// <summary>
        /// Gets or sets whether a value of the item, or combo box, is always shown in the in-cell text-box value editor.
        /// </summary>
        /// <remarks>
        /// Defaults to false.
        /// </remarks>
        public bool AlwaysShowInCellTextBox
        {
            get { return _AlwaysShowInCellTextBox; }
            set
            {
                if (value != _AlwaysShowInCellTextBox)
                {
                    _AlwaysShowInCellTextBox = value;
                    OnPropertyChanged("AlwaysShowInCellTextBox");
                }
            }
        }
        private bool _AlwaysShowInCellTextBox;

        /// <summary>
        /// Gets/Sets a converter used to convert the property value into a string to display in the Text Box, combo box or 
        /// anywhere else text is shown for the property.
        /// </summary>
        /// <remarks>
        /// Defaults to the EditDescriptor.PropertyToStringValueConverter singleton instance if not set.
        /// </remarks>
        public virtual IValueConverter ToStringValueConverter
        {
            get 
            {
                if (_ValueConverter == null)
                {
                    // Descriptors share one static converter until one is assigned; assigning null
                    // restores the default on the next read.
                    _ValueConverter = _DefaultValueConverter;
                }
                return _ValueConverter;
            }
            set { _ValueConverter = value; }
        }
        IValueConverter _ValueConverter;

        /// <summary>
        /// Gets or sets the string to use to represent a null value.
        /// </summary>
        public string NullValueDisplayString
        {
            get { return _NullValueDisplayString; }
            set
            {
                if (value != _NullValueDisplayString)
                {
                    _NullValueDisplayString = value;
                    OnPropertyChanged("NullValueDisplayString");
                }
            }
        }
        private string _NullValueDisplayString;

        /// <summary>
        /// The path of an underlying property of the property value that you want to show
        /// as the property's display text.
        /// </summary>
        public string DisplayMemberPath
        {
            get { return _DisplayMemberPath; }
            set
            {
                if (value != _DisplayMemberPath)
                {
                    _DisplayMemberPath = value;
                    OnPropertyChanged("DisplayMemberPath");
                }
            }
        }
        private string _DisplayMemberPath;

        /// <summary>
        /// Gets a string that specifies how to format the underlying value of the selected items 
        /// to display in the editors and the property grid value label
        /// </summary>
        public string StringFormat
        {
            get { return _StringFormat; }
            set
            {
                if (value != _StringFormat)
                {
                    _StringFormat = value;
                    OnPropertyChanged("StringFormat");
                }
            }
        }
        private string _StringFormat;

        /// <summary>
        /// Gets or sets the autocomplete option for the TextBox within a PropertyGridEditor 
        /// when editing a property of type String.
        /// </summary>
        public AutoCompleteOptions AutoComplete
        {
            get { return _AutoComplete; }
            set
            {
                if (value != _AutoComplete)
                {
                    _AutoComplete = value;
                    OnPropertyChanged("AutoComplete");
                }
            }
        }
        private AutoCompleteOptions _AutoComplete;

        /// <summary>
        /// Gets or sets the IList used by the string auto complete option.
        /// </summary>
        public virtual System.Collections.IList AutoCompleteList
        {
            get { return _AutoCompleteList; }
            set
            {
                if (value != _AutoCompleteList)
                {
                    _AutoCompleteList = value;
                    OnPropertyChanged("AutoCompleteList");
                }
            }
        }
        private System.Collections.IList _AutoCompleteList;

        /// <summary>
        /// Gets the list of validation rules that will be applied to the binding of the the value of the 
        /// property descripbed by this descriptor.
        /// </summary>
        public List<ValidationRule> ValidationRules
        {
            get
            {
                if (_ValidationRules == null)
                {
                    // Created on first read; HasValidationRules checks the field directly so it
                    // never allocates the list.
                    _ValidationRules = new List<ValidationRule>();
                }

                return _ValidationRules;
            }
        }
        private List<ValidationRule> _ValidationRules;

        /// <summary>
        /// Returns true if the Validation Rules collection has atleast one rule
        /// </summary>
        public bool HasValidationRules
        {
            get { return _ValidationRules != null && _ValidationRules.Count > 0; }
        }
        #endregion Members


        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #endregion


        #region Delegated Methods

        /// <summary>
        /// Gets the editor style to use for the given property.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public virtual Style GetEditorStyle(PropertyGridItem property)
        {
            return null;
        }

        /// <summary>
        /// Prepares the editor prior to visual display
        /// </summary>
        /// <param name="editor"></param>
        protected internal virtual void PrepareEditor(PropertyGridEditor editor)
        {
        }

        #endregion Delegated Methods
    }
}
