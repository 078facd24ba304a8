using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using DevComponents.WPF.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents a single property -- we allow most properties to be overriden
    /// </summary>
    public class PropertyGridProperty : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyGridProperty" /> class.
        /// </summary>
        /// <param name="property">The PropertyDescriptor being exposed with this PropertyGridProperty instance. If you are using this as a "shim" on top of a normal CLR
        /// property make sure you set this property! Values are read and written through it. For custom
        /// properties just leave it null.</param>
        /// <param name="propertyDefinition">First chance lookups are done against the PropertyDefinition instance. If a value is not defined there we follow
        /// the standard logic of looking through property descriptor then falling back to defaults</param>
        public PropertyGridProperty(PropertyDescriptor property = null, PropertyDefinition propertyDefinition = null)
        {
            _Property = property;
            PropertyDefinition = propertyDefinition;
        }

        #region Events
        /// <summary>
        /// Occurs when a property of this instance changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Occurs when property value is changed.
        /// </summary>
        public event EventHandler ValueChanged;
        #endregion

        #region Public Properties
        /// <summary>
        /// The user is free to assign whatever they want to this instance to provide it context when they might override
        /// PropertyGrid to assign their own types implementing this class -- these would become the preferred container has opposed to
        /// stuffing stuff into the Tag property
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// If true we only allow Reset (de-italicizing/default assignment) to occur() if PropertyDescriptor.CanReset(Target) says we can. If a type has declared
        /// an AttachedPropertyBrowsableAttribute that limits the binding to a certain DependencyObject and then we show it on something else it will call
        /// Reset on that type and throw an exception because it is not supported
        /// </summary>
        public bool AllowResetOnlyIfPropertyDescriptorCan
        {
            get
            {
                if (_AllowResetOnlyIfPropertyDescriptorCan != null) return _AllowResetOnlyIfPropertyDescriptorCan.Value;
                return ParentCollection != null ? ParentCollection.AllowResetOnlyIfPropertyDescriptorCan : false;
            }
            set { _AllowResetOnlyIfPropertyDescriptorCan = value; }
        }

        /// <summary>
        /// Indicates if we should show sub properties or not. If not set we fall back to the PropertyDefinition override
        /// and then to the ShowSubProperties property on the PropertyGrid. Without a grid it returns false. Notice that this property also respects
        /// the MaxSubPropertyLevel on PropertyGrid.
        /// </summary>
        public bool ShowSubProperties
        {
            get
            {
                if (_ShowSubProperties != null)
                    return _ShowSubProperties.Value;
                if (ParentCollection == null || ParentCollection.Grid == null)
                    return false;

                // If nested 100 levels deep (without someone intercedeing to shut if off), you stack will
                // die, so we just need to make sure At SOME level we stop.
                int maxLevel = ParentCollection.Grid.MaxSubPropertyLevel;
                // Zero or a negative override means use the grid's MaxSubPropertyLevel.
                if (PropertyDefinition != null && PropertyDefinition.MaxSubPropertyLevelOverride > 0)
                    maxLevel = PropertyDefinition.MaxSubPropertyLevelOverride;

                // The depth cap is checked before any override can turn sub-properties on, so deep
                // nesting stays bounded even when ShowSubPropertiesOverride is true. For example,
                // with maxLevel 2, level 3 never shows.
                bool show = HierarchyLevel <= maxLevel;

                if (show)
                {
                    if (PropertyDefinition != null && PropertyDefinition.ShowSubPropertiesOverride != null)
                        show = PropertyDefinition.ShowSubPropertiesOverride.Value;
                    else
                        show = ParentCollection.Grid.ShowSubProperties;
                }

                return show;
            }
            set
            {
                if (value != _ShowSubProperties)
                {
                    _ShowSubProperties = value;
                    OnPropertyChanged("ShowSubProperties");
                    OnPropertyChanged("SubProperties");
                }
            }
        }

        /// <summary>
        /// Returns the "root" of this property's heirarchy - eg if you have a FontFamily which is defined as
        /// the public property Font.FontFamily.StyleFontFamily.Name -- Calling this property on Name would return
        /// FontFamily.
        /// </summary>
        public PropertyGridProperty RootProperty
        {
            get
            {
                PropertyGridProperty parentProperty = this;
                // The walk relies on every level above 0 having a ParentProperty, which
                // HierarchyLevel guarantees.
                while (parentProperty.HierarchyLevel > 0)
                    parentProperty = parentProperty.ParentProperty;

                return parentProperty;
            }
        }
        /// <summary>
        /// The collection this particular property resides in - the PropertyGrid will assign this value
        /// when you Load values into its Properties property.
        /// </summary>
        public PropertyGridPropertyCollection ParentCollection
        {
            get
            {
                return _ParentCollection;
            }
            internal set
            {
                if (_ParentCollection != value)
                {
                    _ParentCollection = value;
                    OnPropertyChanged("ParentCollection");
                    OnPropertyChanged("ParentProperty");
                    OnPropertyChanged("HierarchyLevel");
                    OnPropertyChanged("ShowSubProperties");
                    // A new collection can mean a new target, so loaded sub-properties are
                    // refreshed or dropped.
                    InvalidateSubProperties();

                    OnParentCollectionChanged();
                }
            }
        }

        /// <summary>
        /// The parent property - only really matters for hierarchical properties you
        /// bind to your PropertyGridProperty collection where you want to support subproperties
        /// (think Font.Font.FontFamily.Name) -- in that case FontFamily would have a ParentProperty
        /// of Font.
        /// </summary>
        public PropertyGridProperty ParentProperty
        {
            get
            {
                if (ParentCollection != null)
                    return ParentCollection.ParentProperty;

                return null;
            }
        }

        /// <summary>
        /// The underlying PropertyDescriptor assocated with this property. It is a nullable field because
        /// you can create custom PropertyGridProperty instances that don't relate to any actual
        /// CLR types – e.g. you have a loosely typed collection of data that you would like
        /// your users to edit. If this value is set it will use the PropertyDescriptor
        /// to set the values on Target on change.
        /// </summary>
        public PropertyDescriptor Property
        {
            get { return _Property; }
        }

        /// <summary>
        /// Returns the EditorDescriptor taken from the PropertyDefinition, the attributes of the Property,
        /// or the grid's default editor descriptors, in that order.
        /// </summary>
        public EditorDescriptor EditorDescriptor
        {
            get
            {
                // The resolved descriptor is cached, so a grid default found once stays in use
                // even after the collection changes.
                if (_EditorDescriptor == null)
                {
                    // First chance editor descriptor -- the definition
                    if (PropertyDefinition != null)
                        _EditorDescriptor = PropertyDefinition.EditorDescriptorOverride;
                    // Second chance - the property descriptor
                    if (_EditorDescriptor == null && Property != null)
                        _EditorDescriptor = Property.GetAttribute<EditorDescriptor>();
                    // Final chance - grid default
                    if (_EditorDescriptor == null && ParentCollection != null && ParentCollection.Grid != null)
                        _EditorDescriptor = ParentCollection.Grid.DefaultEditorDescriptors.GetDescriptor(this);
                }
                return _EditorDescriptor;
            }
            set
            {
                if (value != _EditorDescriptor)
                {
                    _EditorDescriptor = value;
                    OnPropertyChanged("EditorDescriptor");
                }
            }
        }

        /// <summary>
        /// Validates user input from how ever we display this property
        /// </summary>
        public IPropertyGridPropertyValidator Validator { get; set; }
        /// <summary>
        /// Callback to allow users to inject validation logic.
        /// </summary>
        public Func<PropertyGridProperty, string> ValidationCallback { get; set; }

        /// <summary>
        /// The name of the property that will be looked up on the underlying property instance -- if we are to create
        /// a PropertyDescriptor instance this is the property name we will use. 90% of the time this will simply return
        /// the PropertyDescriptor.Name, but you can override to supply some different functionality if you like.
        /// </summary>
        public string Name
        {
            get
            {
                if (_Name == null && Property != null)
                    return Property.Name;
                return _Name;
            }
            set { _Name = value; }
        }

        /// <summary>
        /// Definition that provides a rich, attached set of overrides for the UI type, display name, category, description,
        /// ordering, etc , this value first and then fall back down to the PropertyDescriptor
        /// </summary>
        public PropertyDefinition PropertyDefinition
        {
            get
            {
                return _PropertyDefinition;
            }
            set
            {
                if (value != _PropertyDefinition)
                {
                    // Remove old instance
                    if (_PropertyDefinition != null)
                    {
                        // The old definition is unhooked and its overrides are cleared before the
                        // new one is applied, so no stale override survives a swap.
                        _PropertyDefinition.PropertyChanged -= HandlePropertyDefinitionPropertyChanged;
                        ResetPropertiesToDefault();
                    }

                    _PropertyDefinition = value;

                    // Add new instance
                    if (_PropertyDefinition != null)
                    {
                        _PropertyDefinition.PropertyChanged += HandlePropertyDefinitionPropertyChanged;
                    }
                    // This also runs when the new definition is null;
                    // ApplyPropertyDefinitionOverrides returns at once in that case.
                    ApplyPropertyDefinitionOverrides(_PropertyDefinition);
                }
            }
        }

        /// <summary>
        /// Set to false to hide the property. Defaults to true.
        /// </summary>
        public bool Show
        {
            get
            {
                if (_Show != null)
                    return _Show.Value;

                // Read-only properties are hidden unless the grid opts in to showing them.
                return !IsReadOnly || (ParentCollection != null && ParentCollection.Grid != null && ParentCollection.Grid.ShowReadOnlyProperties);
            }
            set
            {
                if (_Show != value)
                {
                    _Show = value;
                    if (ParentCollection != null)
                    {
                        if (value == false)
                            ParentCollection.Hide(this);
                        else
                            ParentCollection.AddOrRestore(this);
                    }
                    OnPropertyChanged("Show");
                }
            }
        }

        /// <summary>
        /// IsSelected property provides notification to the winRow which property is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (value != _IsSelected)
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// The target object whose properties will be acted upon by this property. It is taken from the ParentCollection.
        /// <remarks>Notice this property will only return a value if you assign an individual object -- if you have multiple
        /// objects (and propertyGrid Targets property is being used) then this will return null and Targets property will
        /// be set instead.</remarks>
        /// </summary>
        public object Target
        {
            get
            {
                if (_ParentCollection == null) return null;
                return _ParentCollection.Target;
            }
        }

        /// <summary>
        /// The target objects whose properties will be acted upon by this property. Notice the Target property has
        /// precedence over this property, so this returns null whenever Target has an object.
        /// <remarks>Notice this property will only return a value if you assign multiple objects -- if you have a single
        /// object (and the propertyGrid Target property is being used) then this will return null and Target property will
        /// be set instead.</remarks>
        /// </summary>
        public IList Targets
        {
            get
            {
                // Target wins; Targets is returned only when there is no single target.
                if (_ParentCollection == null || _ParentCollection.Target != null) return null;
                return _ParentCollection.Targets;
            }
        }

        /// <summary>
        /// Returns how "deep" this item is in the hierarchy of sub properties - 0 for a root property.
        /// </summary>
        public int HierarchyLevel
        {
            get
            {
                if (ParentProperty != null)
                    return ParentProperty.HierarchyLevel + 1;
                return 0;
            }
        }

        /// <summary>
        /// Indicates whether we are a sub property - eg you are dependant
        /// on something else being defined. You can use this with HierarchyLevel
        /// to do some sorting logic if you like. 
        /// </summary>
        public bool IsSubProperty
        {
            get { return HierarchyLevel > 0; }
        }

        /// <summary>
        /// The name we should display or use as the header on the UI - we will fall back to <see cref="PropertyDescriptor.DisplayName"/> if
        /// provided if not. If that is null we will fall back to the <see cref="Name"/> property
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (_DisplayName == null)
                {
                    if (Property != null)
                        return Property.DisplayName;
                    return Name;
                }
                return _DisplayName;
            }
            set
            {
                if (value != _DisplayName)
                {
                    _DisplayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// Grabs the Category to sort by if not null -- falls back to the property descriptor value otherwise
        /// </summary>
        public string Category
        {
            get
            {
                if (_Category == null && Property != null)
                    return Property.Category;
                return _Category;
            }
            set
            {
                if (value != _Category)
                {
                    _Category = value;
                    OnPropertyChanged("Category");
                }
            }
        }

        /// <summary>
        /// Grabs the values to sort the category we are in. By default this is the category, but if
        /// you want to order by some other value then set this!
        /// </summary>
        public string CategorySortString
        {
            get
            {
                if (_CategorySortString == null)
                    return Category;
                return _CategorySortString;
            }
            set
            {
                _CategorySortString = value;
            }
        }

        /// <summary>
        /// Grabs the values to sort in the items on this level if not null -- falls back to the display name if not
        /// </summary>
        public string SortString
        {
            get
            {
                if (_SortString == null)
                    return DisplayName;
                return _SortString;
            }
            set
            {
                if (value != _SortString)
                {
                    _SortString = value;
                    OnPropertyChanged("SortString");
                    // Only sub-properties are reordered here, because for root properties the
                    // ordering is left to the grid.
                    if (IsSubProperty)
                        ParentCollection.MoveToOrderedPosition(this);
                }
            }
        }

        /// <summary>
        /// Grabs the description to display if not null -- otherwise falls back to the description on the property
        /// </summary>
        public object Description
        {
            get
            {
                if (_Description == null && Property != null)
                    return Property.Description;
                return _Description;
            }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Grabs the IsReadOnly property if not null -- if that is null it falls back to the PropertyDescriptor, and if ParentProperty is non
        /// null it gets that value
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (_IsReadOnly != null) return _IsReadOnly.Value;
                // Only an explicit read-only flag on the parent is inherited, and it is cached
                // here. It is later cleared only when the parent is set back to false.
                if (ParentProperty != null && ParentProperty._IsReadOnly == true)
                {
                    _IsReadOnly = true;
                    return true;
                }
                return _Property == null ? false : _Property.IsReadOnly;
            }
            set
            {
                if (value != _IsReadOnly)
                {
                    _IsReadOnly = value;
                    OnPropertyChanged("IsReadOnly");
                    // Only loaded sub-properties are updated. Setting false clears their flags,
                    // which also removes their own explicit settings.
                    if (_SubProperties != null)
                    {
                        foreach (PropertyGridProperty property in _SubProperties)
                        {
                            if (value == true)
                                property._IsReadOnly = true; // Redundant and may fire redundant events, but there is literally no way to tell if it was explicitly set
                            else
                                property._IsReadOnly = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves whether this property is nullable
        /// </summary>
        public bool IsNullable
        {
            get
            {
                Type propertyType = PropertyType;
                return propertyType != null && propertyType.IsNullable();
            }
        }

        /// <summary>
        /// Grab the underlying property type. Falls back to the PropertyDescriptor type if not.
        /// </summary>
        public Type PropertyType
        {
            get
            {
                if (_PropertyType == null)
                {
                    if (Property != null)
                        return Property.PropertyType;
                    if (_Value != null)
                        return _Value.GetType();
                }
                return _PropertyType;
            }
            set
            {
                if (value != _PropertyType)
                {
                    _PropertyType = value;
                    OnPropertyChanged("PropertyType");
                }
            }
        }

        /// <summary>
        /// Grabs the value for supplying to the UI layers of software. Calls update on the Target property
        /// if it is not null and it falls back to Targets if that is assigned and Target is null.
        /// </summary>
        public object Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Edits on read-only properties are silently ignored rather than rejected.
                if (IsReadOnly) return;

                var convertedValue = TryConvertValue(value);
                // Setting an equal value does nothing: no validation, no write to the source and
                // no events. A null is only a change when the current value is non-null.
                if ((convertedValue != null && !convertedValue.Equals(_Value)) || (convertedValue == null && _Value != null))
                {
                    // The previous value is kept so it can be restored if validation or the write
                    // to the source throws. Validate reads Value, so _Value must hold the new
                    // value before it runs.
                    var currentValue = _Value;
                    _Value = convertedValue;
                    try
                    {
                        Validate();

                        // A sub-property does not write to Target itself. Its parent copies the
                        // change into its own value, and that change bubbles up to the root
                        // property.
                        if (IsSubProperty == true)
                            ParentCollection.ParentProperty.UpdateValueFromSubPropertyChanged(this);
                        else
                            UpdatePropertySourceFromValue();
                    }
                    catch (Exception)
                    {
                        // The exception is rethrown after the restore, so the caller sees the
                        // validation message while this property keeps its old value. Source
                        // writes that already happened before the throw are not undone.
                        _Value = currentValue; // Restore since validation failed
                        throw;
                    }
                    // Sub-properties reread their values from the new object, because the parent
                    // value they depend on has just been replaced.
                    if (_SubProperties != null)
                        _SubProperties.Refresh();
                    RaiseValueChanged();
                }
            }
        }

        private void RaiseValueChanged(bool raiseParentCollectionValueChangedToo = true)
        {
            OnPropertyChanged("Value");
            OnValueChanged();
            if (raiseParentCollectionValueChangedToo && ParentCollection != null)
                ParentCollection.FirePropertyValueChanged(Name);
        }

        private object TryConvertValue(object value)
        {
            Type valueType = value == null ? null : value.GetType();
            // Values that already fit the property type are passed through without conversion. A
            // string on a string property therefore keeps whitespace-only text.
            if (PropertyType != null && valueType != null && PropertyType.IsAssignableFrom(valueType))
                return value;

            // Null or whitespace-only text clears the field. For example, "  " on an int property
            // becomes 0, and on a reference type it becomes null.
            if (value == null || (valueType == typeof(string) && string.IsNullOrWhiteSpace((string)value)))
            {
                // Empty the field - this behavior is needed for some cases to be able to clear value types generically
                if (PropertyType != null && PropertyType.IsValueType)
                    return Activator.CreateInstance(PropertyType); // Create default value type instance
                return null; // Otherwise we null it out since it is an nulllable type
            }

            // Convert using the edited type converter or default
            object convertedValue = null;
            // A converter failure is swallowed, so the next step can still try Convert.ChangeType.
            if (TypeConverter != null && TypeConverter.CanConvertFrom(valueType))
            {
                try
                {
                    convertedValue = TypeConverter.ConvertFrom(null, CultureInfo.CurrentUICulture, value);
                }
                catch { }
            }
            // Convert.ChangeType can throw, for example a FormatException for "abc" to int; that
            // exception escapes from the Value setter before any state has changed.
            if (convertedValue == null && PropertyType != null && !PropertyType.IsAssignableFrom(valueType) && valueType.GetInterface("IConvertible") != null)
                convertedValue = Convert.ChangeType(value, PropertyType);

            // When nothing converts the input, the raw value is passed on unchanged, and Validate
            // or the source write decides whether it is accepted.
            return convertedValue ?? value;
        }

        private void InvalidateSubProperties()
        {
            // A null flag means the sub-properties were loaded lazily, so nothing is invalidated
            // here; true means they were assigned through the setter and are left alone as well.
            if (_SubPropertiesFlag == true) return;

            bool resetSubProperties = true; // Reset sub properties if they've been loaded already
            // Loaded sub-properties are refreshed in place rather than discarded while they are
            // still shown, so expanded rows keep their instances and state.
            if (_SubProperties != null && ShowSubProperties == true)
            {
                resetSubProperties = false;
                _SubProperties.Refresh();
            }
            if (resetSubProperties)
            {
                _SubProperties = null;
                _SubPropertiesFlag = false;
                OnPropertyChanged("SubProperties");
            }
        }

        /// <summary>
        /// An optional collection of subproperties for editing - won't be loaded until accessed
        /// </summary>
        public PropertyGridPropertyCollection SubProperties
        {
            get
            {
                // The flag states are: false means not loaded, null means loaded lazily by this
                // getter, true means assigned from outside. Only the lazily loaded state is
                // dropped again when ShowSubProperties turns false.
                if (_SubProperties == null && _SubPropertiesFlag == false && ShowSubProperties == true)
                {
                    _SubProperties = LoadSubProperties();
                    // Null marks the collection as lazily loaded, so it may be thrown away later
                    // when sub-properties stop being shown. If LoadSubProperties returned null the
                    // flag still becomes null, and no reload is tried until
                    // InvalidateSubProperties resets it to false.
                    _SubPropertiesFlag = null;
                }
                else if (_SubProperties != null && _SubPropertiesFlag == null && ShowSubProperties == false)
                {
                    _SubProperties = null;
                    _SubPropertiesFlag = false;
                }

                return _SubProperties;
            }
            set
            {
                if (value != _SubProperties)
                {
                    _SubProperties = value;
                    // An assigned collection is marked true so that neither the getter nor
                    // InvalidateSubProperties discards it; assigning null marks it false so the
                    // next get may load lazily again.
                    _SubPropertiesFlag = value != null;
                    OnPropertyChanged("SubProperties");
                }
            }
        }

        /// <summary>
        /// If present this type converter will be used to convert to/from string and the underlying value on the Value property.
        /// Falls back to the converter of the PropertyDescriptor.
        /// </summary>
        public TypeConverter TypeConverter
        {
            get
            {
                if (_TypeConverter == null && Property != null)
                    return Property.Converter;
                return _TypeConverter;
            }
            set { _TypeConverter = value; }
        }

        /// <summary>
        /// Simply detects whether TypeConverter is null or not - can be handy in rare cases to know whether we have explicitly overrode this property or not
        /// </summary>
        internal bool HasCustomTypeConverter
        {
            get { return _TypeConverter != null; }
        }

        /// <summary>
        /// Explicitly tells the UI to run commands that will/will not allow us to reset the value - a non-null
        /// value here wins over all including the AllowResetOnlyIfPropertyDescriptorCan being false
        /// </summary>
        public bool AllowReset
        {
            get { return ShouldAllowReset(); }
            set { _AllowReset = value; }
        }

        /// <summary>
        /// An implementation of ICommand for making reverting changes a possibility
        /// within the property grid if needed. The reset command will reset to default
        /// value on parent PropertyDescriptor.
        /// </summary>
        public ICommand ResetCommand
        {
            get
            {
                if (_ResetCommand == null)
                    _ResetCommand = new RelayCommand((p) => Reset(), (p) => ShouldAllowReset());
                return _ResetCommand;
            }
            set { _ResetCommand = value; }
        }

        /// <summary>
        /// Updates the value of the property to that on the target. This might be useful
        /// in some odd situations where you bind the grid to one class and it is actually
        /// displaying/reflecting property values on another!
        /// </summary>
        public void Refresh()
        {
            SetValueFromPropertySource();
        }

        /// <summary>
        /// Resets the property to its default value. A dependency property is reset on the target, otherwise the
        /// PropertyDescriptor reset and the default value (DefaultValueAttribute, default value type instance or the value
        /// on a newly constructed target) are used. Unless force is true nothing happens when reset is not allowed.
        /// </summary>
        public virtual void Reset(bool force = false)
        {
            // With force, a reset runs even when it is not allowed. The value is still only stored
            // when AllowReset is true at the end.
            if (!force && !ShouldAllowReset()) return;

            object target = Target;
            // With multiple targets, only the first one is used to determine the reset value.
            if (target == null && Targets != null && Targets.Count > 0)
                target = Targets[0];

            object value = null;
            if (Property != null && target != null)
            {
                // Dependency properties are cleared on the target so their own default or
                // inherited value comes back. This branch returns early, after storing the value
                // read back from the target and raising the change events.
                DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(Property);
                if (dpd != null)
                {
                    // Call the DependencyProperty reset routine
                    dpd.ResetValue(target);
                    value = Property.GetValue(target); // Refresh value from binding source
                    bool dpChanged = !Equals(value, _Value);
                    _Value = value;
                    RaiseValueChanged(dpChanged);
                    return;
                }
                else
                {
                    // The value read after ResetValue is overwritten by GetPropertyDefaultValue
                    // just below, so the stored value is always the declared or constructed
                    // default.
                    if (Property.CanResetValue(target))
                    {
                        try
                        {
                            Property.ResetValue(target);
                            // Refresh value from binding source
                            value = Property.GetValue(target);
                        }
                        catch (ArgumentException)
                        {
                            // Silently ignore failing resets, for example on compound properties
                        }
                    }
                    try
                    {
                        value = GetPropertyDefaultValue();
                    }
                    catch (ArgumentException)
                    {
                        // The default value could not be converted to the property type
                        AllowReset = false;
                    }
                }
            }
            else if (PropertyType != null && !IsReadOnly)
            {
                try
                {
                    // A reference type without a descriptor resets to null, because value starts
                    // out as null.
                    if (PropertyType.IsValueType) // Create default instance for value type
                        value = Activator.CreateInstance(PropertyType);
                }
                catch
                {
                    AllowReset = false; // If something went wrong don't allow tried reset if it shows up again
                }
            }
            if (AllowReset)
            {
                // ParentCollection is only notified if the value really changed, but the Value
                // property change and ValueChanged are raised in every case.
                bool changed = !Equals(value, _Value);
                _Value = value;
                RaiseValueChanged(changed);
            }
        }

        private object GetPropertyDefaultValue()
        {
            Type propertyType = PropertyType;

            // The order is DefaultValueAttribute, then default(T) for value types, then the value
            // on a freshly constructed target, then null.
            DefaultValueAttribute defaultValueAttribute = Property.GetAttribute<DefaultValueAttribute>();
            if (defaultValueAttribute != null)
            {
                object value = defaultValueAttribute.Value;
                if (value != null)
                {
                    // Fixup type if mismatched - for example enum provided as string
                    if (propertyType != null && !propertyType.IsAssignableFrom(value.GetType()))
                    {
                        // The default is converted to the property type, for example the string
                        // "Red" declared for an enum property. Convert.ChangeType throws
                        // InvalidCastException or FormatException, and only ArgumentException is
                        // caught by Reset.
                        if (TypeConverter != null && TypeConverter.CanConvertFrom(value.GetType()))
                            value = TypeConverter.ConvertFrom(value);
                        else
                            value = Convert.ChangeType(value, propertyType);
                    }
                    return value;
                }
                else if (propertyType == null || !propertyType.IsValueType)
                    return value;
            }

            if (propertyType != null && propertyType.IsValueType)
            {
                // DefaultValueAttribute not specified for value type, get new default for value type
                return propertyType.DefaultValue();
            }
            else if (Target != null)
            {
                // Use the value on a target created with the empty constructor, otherwise return null
                Type targetType = Target.GetType();
                // A new target is constructed only to read its initial value. This runs the target
                // type's parameterless constructor, with whatever side effects that has.
                ConstructorInfo defaultConstructor = targetType.GetConstructor(Type.EmptyTypes);
                if (defaultConstructor != null)
                {
                    // Create target instance and copy value
                    object defaultTarget = defaultConstructor.Invoke(null);
                    return Property.GetValue(defaultTarget);
                }
            }
            return null;
        }

        #endregion

        #region Protected Interface

        /// <summary>
        /// Called after a property of this instance changes
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called after Value changes
        /// </summary>
        protected virtual void OnValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Indicates the ParentCollection has changed -- allows a derived class to react to the new
        /// collection and thus to a new Target or Targets.
        /// </summary>
        protected virtual void OnParentCollectionChanged()
        {
        }

        /// <summary>
        /// Workhorse for setting the property's value from binding with change notifications but without validation logic
        /// </summary>
        /// <param name="value"></param>
        protected internal void SetValueNoVerify(object value)
        {
            _Value = value;
            OnPropertyChanged("Value");
        }

        /// <summary>
        /// Writes the Value object to Target, or to all Targets, through the Property
        /// </summary>
        protected virtual void UpdatePropertySourceFromValue()
        {
            if (Property != null)
            {
                if (Target != null)
                {
                    Property.SetValue(Target, _Value);
                }
                else if (Targets != null)
                {
                    // Set all values
                    foreach (object target in Targets)
                        Property.SetValue(target, _Value);
                }
            }
        }
        #endregion

        #region Private Implementation Details
        /// <summary>
        /// This function loads the sub properties -- only called when the SubProperties property is accessed
        /// Don't use the _SubProperties directly or you will get funny errors regarding it being null
        /// </summary>
        /// <returns></returns>
        private PropertyGridPropertyCollection LoadSubProperties()
        {
            // Value types get no sub-properties here; a Nullable<T> also counts as a value type.
            bool isValue = PropertyType != null ? PropertyType.IsValueType : false;
            if (isValue == true)
                return null;

            // Create and load the subtree, an empty subtree is not kept
            var subtree = new PropertyGridPropertyCollection(this, _ParentCollection.Grid);
            // This assumes _ParentCollection is not null, which holds because ShowSubProperties
            // returns false without a collection.
            subtree.Load();
            if (subtree.Count == 0) subtree = null;
            return subtree;
        }

        private bool ShouldAllowReset()
        {
            if (_AllowReset == null)
            {
                bool ok = !IsReadOnly;
                // Only a single Target is checked; with multiple Targets the descriptor is never
                // asked.
                if (ok && AllowResetOnlyIfPropertyDescriptorCan == true && Target != null && Property != null)
                    ok = Property.CanResetValue(Target);
                return ok;
            }
            return _AllowReset.Value;
        }

        /// <summary>
        /// Invokes the validator assigned to this instance, or the grid, then the ValidationCallback, and then also evaluates the EditorDescriptor.ValidationRules.
        /// If validation fails an InvalidOperationException will be thrown -- catching it is up to the caller.
        /// </summary>
        private void Validate()
        {
            // A validator set on this property replaces the grid's validator; it does not run in
            // addition to it.
            IPropertyGridPropertyValidator validator = Validator ?? (ParentCollection != null && ParentCollection.Grid != null ? ParentCollection.Grid.PropertyValidator : null);
            string errorMessage = null;
            if (validator != null)
                errorMessage = validator.Validate(this);
            if (string.IsNullOrEmpty(errorMessage) && ValidationCallback != null)
                errorMessage = ValidationCallback(this);

            if (string.IsNullOrWhiteSpace(errorMessage) && EditorDescriptor != null && EditorDescriptor.HasValidationRules)
            {
                foreach (ValidationRule rule in EditorDescriptor.ValidationRules)
                {
                    ValidationResult result;
                    CultureInfo culture = CultureInfo.CurrentUICulture;
                    result = rule.Validate(Value, culture);
                    // Later failing rules overwrite earlier messages, so the last failing rule's
                    // message is the one thrown.
                    if (!result.IsValid)
                    {
                        errorMessage = result.ErrorContent as string;
                        if (errorMessage == null && result.ErrorContent != null)
                            errorMessage = result.ErrorContent.ToString();
                        if (errorMessage == null)
                            errorMessage = rule.ToString();
                    }
                }
            }

            if (!string.IsNullOrEmpty(errorMessage))
                throw new InvalidOperationException(errorMessage);
        }

        /// <summary>
        /// Pulls the underlying value from the property CLR property or dependency property.
        /// Result is cached in the Value property. This method does not update the source, but will raise the ValueChanged events.
        /// </summary>
        internal void SetValueFromPropertySource()
        {
            if (Property == null) return;

            object value = null;
            if (Target != null)
                value = Property.GetValue(Target);
            else if (Targets != null && Targets.Count > 0)
                value = Property.GetValue(Targets[0]);

            // Reading from the source never writes back and does not notify ParentCollection.
            bool refreshNeeded = !Equals(value, _Value);
            _Value = value;
            if (refreshNeeded)
                RaiseValueChanged(false);

            InvalidateSubProperties();
        }

        /// <summary>
        /// Applies the changed value of a sub property to this property's value. Value types are copied, changed and
        /// assigned back to the target (through the dependency property if there is one). The change then bubbles up
        /// through ParentProperty, and the root property notifies its collection.
        /// </summary>
        /// <param name="subProperty"></param>
        private void UpdateValueFromSubPropertyChanged(PropertyGridProperty subProperty)
        {
            // PropertyType is used rather than the runtime type of Value, so that nullable and
            // declared types decide whether copy semantics apply.
            Type valueType = PropertyType; // Yes, have to do this on property to work properly
            // A value type held in Value is a boxed copy, so changing a field only changes that
            // copy. The copy must be written back to the target for the change to take effect.
            if (valueType != null && valueType.IsValueType) // Always have to clone value types
            {
                DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(Property);
                if (dpd != null)
                {
                    // This cast assumes that a dependency property descriptor implies Target is a
                    // DependencyObject; with multiple Targets, Target is null.
                    DependencyObject target = (DependencyObject)Target;
                    // When the dependency property has no local value, a fresh default instance
                    // receives the sub-value and is set locally. Otherwise the boxed Value is
                    // changed and reassigned.
                    if (DependencyExtensions.IsUnsetValue(dpd.DependencyProperty, target, true))
                    {
                        object value = Activator.CreateInstance(PropertyType);
                        subProperty.Property.SetValue(value, subProperty.Value);
                        target.SetValue(dpd.DependencyProperty, value);
                        _Value = value;
                    }
                    else
                    {
                        subProperty.Property.SetValue(Value, subProperty.Value);
                        // The value is cleared before it is set again, so the dependency property
                        // system sees a change even though the boxed value may look equal to the
                        // old one.
                        target.ClearValue(dpd.DependencyProperty);
                        target.SetValue(dpd.DependencyProperty, Value);
                    }
                }
                else
                {
                    object value = Value;
                    subProperty.Property.SetValue(value, subProperty.Value);
                    Property.SetValue(Target, value);
                    _Value = value;
                }
            }
            else // Otherwise it should just be a simple set on Value property inside a new value
            {
                // A missing reference value gets a new instance through the Value setter, which
                // validates it and writes it to the source before the sub-value is applied to it.
                if (Value == null) // Create new instance if none present
                    AttemptCreateNewValue();

                if (Value != null && subProperty.Property != null)
                    subProperty.Property.SetValue(Value, subProperty.Value);
            }
            // The collection is not notified here, because only the root property fires
            // FirePropertyValueChanged, below.
            RaiseValueChanged(false);

            // The change bubbles up one level at a time until it reaches the root, since every
            // level holds a copy or a reference that must be updated.
            if (IsSubProperty && ParentProperty != null)
            {
                ParentProperty.UpdateValueFromSubPropertyChanged(this);
                return;
            }
            if (_ParentCollection != null)
                _ParentCollection.FirePropertyValueChanged(Name);
        }

        /// <summary>
        /// If there is a default constructor create value and assign it
        /// </summary>
        private void AttemptCreateNewValue()
        {
            if (PropertyType == null)
                return;
            // Types without a public parameterless constructor leave Value null, and the sub-value
            // is then dropped.
            ConstructorInfo defaultConstructor = PropertyType.GetConstructor(Type.EmptyTypes);
            if (defaultConstructor != null)
                Value = defaultConstructor.Invoke(null);
        }

        private void ResetPropertiesToDefault()
        {
            _DisplayName = null;
            _Category = null;
            _SortString = null;
            _CategorySortString = null;
            _Description = null;
            _TypeConverter = null;
            _EditorDescriptor = null;
            // Show is set through its setter so that ParentCollection can restore a hidden row.
            // The other fields are cleared directly.
            Show = true;
            _AllowReset = null;
            _IsReadOnly = null;
            OnPropertyChanged("IsReadOnly");
            OnPropertyChanged("DisplayName");
            OnPropertyChanged("Category");
            OnPropertyChanged("Description");
        }

        private void ApplyPropertyDefinitionOverrides(PropertyDefinition definition)
        {
            if (definition == null) return;

            if (definition.DisplayNameOverride != null) DisplayName = definition.DisplayNameOverride;
            if (definition.CategoryOverride != null) Category = definition.CategoryOverride;
            if (definition.SortStringOverride != null) SortString = definition.SortStringOverride;
            if (definition.CategorySortStringOverride != null) CategorySortString = definition.CategorySortStringOverride;
            if (definition.DescriptionOverride != null) Description = definition.DescriptionOverride;
            if (definition.TypeConverterOverride != null) TypeConverter = definition.TypeConverterOverride;
            if (definition.EditorDescriptorOverride != null) EditorDescriptor = definition.EditorDescriptorOverride;

            // ShowPropertyOverride is only applied when it has a local value on the definition, so
            // an unset definition does not force Show.
            if (!DependencyExtensions.IsUnsetValue(PropertyDefinition.ShowPropertyOverrideProperty, definition, true) &&
                definition.ShowPropertyOverride != null) Show = definition.ShowPropertyOverride.Value;
            if (definition.AllowResetOverride != null) AllowReset = definition.AllowResetOverride.Value;
            if (definition.IsReadOnlyOverride != null) IsReadOnly = definition.IsReadOnlyOverride.Value;
        }

        private void HandlePropertyDefinitionPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ApplyPropertyDefinitionOverrides(PropertyDefinition);
        }

        private PropertyGridPropertyCollection _ParentCollection;
        private PropertyDescriptor _Property;
        private PropertyDefinition _PropertyDefinition;
        private object _Value;
        private Type _PropertyType;
        private bool? _IsReadOnly;
        private EditorDescriptor _EditorDescriptor;
        private object _Description;
        private string _Category;
        private string _DisplayName;
        private string _Name;
        private string _SortString;
        private string _CategorySortString;
        private bool? _AllowResetOnlyIfPropertyDescriptorCan;
        private bool? _ShowSubProperties;
        private bool _IsSelected;
        private PropertyGridPropertyCollection _SubProperties;
        private TypeConverter _TypeConverter;
        private bool? _AllowReset;
        private ICommand _ResetCommand;
        /// <summary>
        /// Starts as true rather than null, so the Show getter's fallback to IsReadOnly and
        /// ShowReadOnlyProperties only applies after this is explicitly set to null.
        /// </summary>
        private bool? _Show = true;
        /// <summary>
        /// Starts as false, meaning the sub-properties have not been loaded yet and may be loaded
        /// on first access.
        /// </summary>
        private bool? _SubPropertiesFlag = false;
        #endregion
    }
}
