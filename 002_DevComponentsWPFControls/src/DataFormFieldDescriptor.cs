using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Base class for data form field descriptors.
    /// Most users will use either <see cref="DataFormFieldDescriptor"/> or <see cref="DataFormCompositeFieldDescriptor"/>.
    /// </summary>
    public class DataFormFieldDescriptorBase : ViewModelBase
    {
        private String _DisplayName;
        public String DisplayName
        {
            get { return _DisplayName; }
            set { SetPropertyValue(value, ref _DisplayName, "DisplayName"); }
        }

        private String _PropertyName;
        public String PropertyName
        {
            get { return _PropertyName; }
            set { SetPropertyValue(value, ref _PropertyName, "PropertyName"); }
        }

        /// <summary>
        /// Falls back to DisplayName until a value is set. The setter raises no change
        /// notification.
        /// </summary>
        private String _SortString;
        public String SortString
        {
            get
            {
                if (_SortString == null)
                    return DisplayName;
                return _SortString;
            }
            set { _SortString = value; }
        }

        /// <summary>
        /// Only this assembly can set it.
        /// </summary>
        public Type PropertyType { get; internal set; }

        internal Boolean IsFieldWritable { get; set; }
    }

    /// <summary>
    /// Contains descriptive information about a <see cref="DataForm"/> <see cref="DataFormCompositeField"/>.
    /// </summary>
    /// <remarks>
    /// Bind this type to a <see cref="DataFormCompositeField"/> <see cref="HeaderedItemsControl.ItemsSource"/> to control the field composition.
    /// </remarks>
    public class DataFormCompositeFieldDescriptor : DataFormFieldDescriptorBase
    {
        /// <summary>
        /// Null means "not set", so the owner can tell an explicit false from the default through
        /// ShowSubFieldsIsSet. The getter reports false in both cases.
        /// </summary>
        private Boolean? _ShowSubFields;
        /// <summary>
        /// Gets or sets a value indicating whether to show the sub fields.
        /// Default value: false.
        /// </summary>
        public Boolean ShowSubFields
        {
            get
            {
                if (!_ShowSubFields.HasValue)
                    return false;
                return _ShowSubFields.Value;
            }
            set { SetPropertyValue<Boolean?>(value, ref _ShowSubFields, "ShowSubFields"); }
        }

        private Boolean? _IsExpanded;
        /// <summary>
        /// Gets or sets a value indicating whether the  field is expanded by default.
        /// Default value: false.
        /// </summary>
        public Boolean IsExpanded
        {
            get
            {
                if (!_IsExpanded.HasValue)
                    return false;
                return _IsExpanded.Value;
            }
            set { SetPropertyValue<Boolean?>(value, ref _IsExpanded, "IsExpanded"); }
        }

        private Boolean? _ShowReadOnlyFields;
        /// <summary>
        /// Gets or sets a value indicating whether to show readonly sub fields.
        /// </summary>
        public Boolean ShowReadOnlyFields
        {
            get
            {
                if (!_ShowReadOnlyFields.HasValue)
                    return false;
                return _ShowReadOnlyFields.Value;
            }
            set { SetPropertyValue<Boolean?>(value, ref _ShowReadOnlyFields, "ShowReadOnlyFields"); }
        }
        /// <summary>
        /// Distinguishes an explicit value from the false default.
        /// </summary>
        internal Boolean ShowReadOnlyFieldsIsSet
        {
            get { return _ShowReadOnlyFields.HasValue; }
        }

        #region IsLocked

        private Boolean? _IsLocked;
        /// <summary>
        /// Gets or sets whether the descriptor is locked.
        /// </summary>
        public Boolean IsLocked
        {
            // Unlike the other flags, setting IsLocked raises no property change notification.
            get
            {
                if (!_IsLocked.HasValue)
                    return false;

                return _IsLocked.Value;
            }
            set { _IsLocked = value; }
        }
        internal Boolean IsLockedIsSet
        {
            get { return _IsLocked.HasValue; }
        }

        #endregion

        private ObservableCollection<DataFormFieldDescriptor> _Fields;
        /// <summary>
        /// Gets or sets the child field descriptors.
        /// </summary>
        public ObservableCollection<DataFormFieldDescriptor> Fields
        {
            // Created lazily on first read, so it never returns null unless it is set to null.
            get
            {
                if (_Fields == null)
                    _Fields = new ObservableCollection<DataFormFieldDescriptor>();

                return _Fields;
            }
            set { SetPropertyValue(value, ref _Fields, "Fields"); }
        }

        internal Boolean IsExpandedIsSet
        {
            get { return _IsExpanded.HasValue; }
        }

        internal Boolean ShowSubFieldsIsSet
        {
            get { return _ShowSubFields.HasValue; }
        }
    }

    /// <summary>
    /// Contains information about a <see cref="DataForm"/> <see cref="DataFormField"/>.
    /// </summary>
    public class DataFormFieldDescriptor : DataFormFieldDescriptorBase
    {
        #region IsReadOnly

        /// <summary>
        /// Null means "not set", which is exposed through IsReadOnlyIsSet. The getter reports false
        /// in that case.
        /// </summary>
        private Boolean? _IsReadOnly;
        /// <summary>
        /// Gets or sets whether the field is readonly.
        /// Default value: false.
        /// </summary>
        public Boolean IsReadOnly
        {
            get
            {
                if (!_IsReadOnly.HasValue)
                    return false;
                return _IsReadOnly.Value;
            }
            set { SetPropertyValue<Boolean?>(value, ref _IsReadOnly, "IsReadOnly"); }
        }
        internal Boolean IsReadOnlyIsSet
        {
            get { return _IsReadOnly.HasValue; }
        }

        #endregion

        #region EditorSettings

        private EditorSettings _EditorSettings;
        /// <summary>
        /// Gets or sets the visual editor settings for the field.
        /// </summary>
        public EditorSettings EditorSettings
        {
            get { return _EditorSettings; }
            set { SetPropertyValue(value, ref _EditorSettings, "EditorSettings"); }
        }

        #endregion
    }
}
