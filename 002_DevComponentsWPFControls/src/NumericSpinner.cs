using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Globalization;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents a text box control that allows the user to select from an ordered set of values using
    /// automatic increment and decrement buttons.
    /// </summary>
    public class NumericSpinner : Control
    {
        /// <summary>
        /// Gets the resource key for value out of range error message which should be localized by application.
        /// </summary>
        public static readonly ComponentResourceKey ValueOutOfRangeExceptionStringKey = new ComponentResourceKey(typeof(NumericSpinner), "ValueOutOfRangeExceptionStringKey");

        /// <summary>
        /// Identifies the ValueChanged routed event.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericSpinner));

        /// <summary>
        /// Identifies the ButtonVisibility property.
        /// </summary>
        public static readonly DependencyProperty ButtonVisibilityProperty = DependencyProperty.Register("ButtonVisibility", typeof(Visibility), typeof(NumericSpinner), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Identifies the Delay property.
        /// </summary>
        public static readonly DependencyProperty DelayProperty = DependencyProperty.Register("Delay", typeof(int), typeof(NumericSpinner), new UIPropertyMetadata(SystemParameters.KeyboardDelay * 250 + 250));

        /// <summary>
        /// Identifies the Increment property.
        /// </summary>
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(double), typeof(NumericSpinner), new UIPropertyMetadata(Double.NaN));

        /// <summary>
        /// Identifies the Interval property.
        /// </summary>
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval", typeof(double), typeof(NumericSpinner), new UIPropertyMetadata(Double.NaN));

        /// <summary>
        /// Identifies the IsTextBoxReadOnly property.
        /// </summary>
        public static readonly DependencyProperty IsTextBoxReadOnlyProperty = DependencyProperty.Register("IsTextBoxReadOnly", typeof(bool), typeof(NumericSpinner), new UIPropertyMetadata(false, (s, e) => ((NumericSpinner)s).HandleIsTextBoxReadOnlyChanged((bool)e.NewValue)));

        /// <summary>
        /// Identifies the Maximum property.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(NumericSpinner), new UIPropertyMetadata(Double.PositiveInfinity));

        /// <summary>
        /// Identifies the Minimum property.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(NumericSpinner), new UIPropertyMetadata(Double.NegativeInfinity));

        /// <summary>
        /// Identifies the NullValueDisplayString property.
        /// </summary>
        public static readonly DependencyProperty NullValueDisplayStringProperty = DependencyProperty.Register("NullValueDisplayString", typeof(string), typeof(NumericSpinner), new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the Precision property.
        /// </summary>
        public static readonly DependencyProperty PrecisionProperty = DependencyProperty.Register("Precision", typeof(double), typeof(NumericSpinner), new UIPropertyMetadata(double.NaN));

        /// <summary>
        /// Identifies the RejectNonNumericCharacters property.
        /// </summary>
        public static readonly DependencyProperty RejectNonNumericCharactersProperty = DependencyProperty.Register("RejectNonNumericCharacters", typeof(bool), typeof(NumericSpinner), new UIPropertyMetadata(true));

        /// <summary>
        /// Identifies the RepeatButtonStyle property.
        /// </summary>
        public static readonly DependencyProperty RepeatButtonStyleProperty = DependencyProperty.Register("RepeatButtonStyle", typeof(Style), typeof(NumericSpinner), new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the RepeatInterval property.
        /// </summary>
        public static readonly DependencyProperty RepeatIntervalProperty = DependencyProperty.Register("RepeatInterval", typeof(int), typeof(NumericSpinner), new UIPropertyMetadata((int)Math.Floor(1000d / (SystemParameters.KeyboardSpeed + 2.5d))));

        /// <summary>
        /// Identifies the TextBoxStyle property.
        /// </summary>
        public static readonly DependencyProperty TextBoxStyleProperty = DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(NumericSpinner), new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the Value property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(NumericSpinner), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) => ((NumericSpinner)s).HandleValueChanged(e.OldValue, e.NewValue)));

        /// <summary>
        /// Identifies the ValueFormat property.
        /// </summary>
        public static readonly DependencyProperty ValueFormatProperty = DependencyProperty.Register("ValueFormat", typeof(string), typeof(NumericSpinner), new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the ValueType property.
        /// </summary>
        public static readonly DependencyProperty ValueTypeProperty = DependencyProperty.Register("ValueType", typeof(Type), typeof(NumericSpinner), new UIPropertyMetadata(null, null, (s, v) =>
        {
            // A nullable type such as int? is unwrapped to int and the spinner is marked nullable,
            // so an empty text box can map back to a null Value; the flag is never reset if a
            // non-nullable type is set later.
            if (v is Type && ((Type)v).IsNullable())
            {
                ((NumericSpinner)s)._IsNullable = true;
                return Nullable.GetUnderlyingType((Type)v);
            }
            return v;
        }));

        private TextBox _TextBox;
        private bool _IsNullable;
        private bool _ShouldUpdateDisplay = true;
        private bool _ShouldUpdateValueFromDisplay = true;

        static NumericSpinner()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericSpinner), new FrameworkPropertyMetadata(typeof(NumericSpinner)));
        }

        /// <summary>
        /// Occurs when the Value property changes.
        /// </summary>
        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Gets or sets a value which indicates whether the buttons should be collapsed or visible.
        /// </summary>
        public Visibility ButtonVisibility
        {
            get { return (Visibility)GetValue(ButtonVisibilityProperty); }
            set { this.SetCurrentValue(ButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the amount of time, in milliseconds, to wait before repeating begins.
        /// </summary>
        public int Delay
        {
            get { return (int)GetValue(DelayProperty); }
            set { this.SetCurrentValue(DelayProperty, value); }
        }

        /// <summary>
        /// Gets or sets the amount change that occurs with a spin.
        /// </summary>
        public double Increment
        {
            get { return (double)GetValue(IncrementProperty); }
            set { this.SetCurrentValue(IncrementProperty, value); }
        }

        /// <summary>
        /// Gets or sets the amount of time, in milliseconds, between repeat operations.
        /// </summary>
        public double Interval
        {
            get { return (double)GetValue(IntervalProperty); }
            set { this.SetCurrentValue(IntervalProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the text box should be in read-only mode.
        /// </summary>
        public bool IsTextBoxReadOnly
        {
            get { return (bool)GetValue(IsTextBoxReadOnlyProperty); }
            set { this.SetCurrentValue(IsTextBoxReadOnlyProperty, value); }
        }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { this.SetCurrentValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { this.SetCurrentValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Gets or sets the string that should be displayed when represeting a null value.
        /// </summary>
        public string NullValueDisplayString
        {
            get { return (string)GetValue(NullValueDisplayStringProperty); }
            set { this.SetCurrentValue(NullValueDisplayStringProperty, value); }
        }

        /// <summary>
        /// Gets or sets the digits of precision used when displaying the Value if no ValueFormat is set.
        /// </summary>
        public double Precision
        {
            get { return (double)GetValue(PrecisionProperty); }
            set { this.SetCurrentValue(PrecisionProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the control should reject non-numerical characters as they are input.
        /// </summary>
        public bool RejectNonNumericCharacters
        {
            get { return (bool)GetValue(RejectNonNumericCharactersProperty); }
            set { this.SetCurrentValue(RejectNonNumericCharactersProperty, value); }
        }

        /// <summary>
        /// Gets or sets the repeat button style.
        /// </summary>
        public Style RepeatButtonStyle
        {
            get { return (Style)GetValue(RepeatButtonStyleProperty); }
            set { this.SetCurrentValue(RepeatButtonStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the amount of time, in milliseconds, between repeat operations.
        /// </summary>
        public int RepeatInterval
        {
            get { return (int)GetValue(RepeatIntervalProperty); }
            set { this.SetCurrentValue(RepeatIntervalProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style used when displaying the text box.
        /// </summary>
        public Style TextBoxStyle
        {
            get { return (Style)GetValue(TextBoxStyleProperty); }
            set { this.SetCurrentValue(TextBoxStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value of the control.
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { this.SetCurrentValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the format used when displaying the (non-null) Value in the text box.
        /// </summary>
        public string ValueFormat
        {
            get { return (string)GetValue(ValueFormatProperty); }
            set { this.SetCurrentValue(ValueFormatProperty, value); }
        }

        /// <summary>
        /// Gets or sets the type of the control's value.
        /// </summary>
        public Type ValueType
        {
            get { return (Type)GetValue(ValueTypeProperty); }
            set { this.SetCurrentValue(ValueTypeProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            RepeatButton upButton = GetTemplateChild("UpButton") as RepeatButton;
            RepeatButton downButton = GetTemplateChild("DownButton") as RepeatButton;

            _TextBox = GetTemplateChild("TextBox") as TextBox;

            if (null != upButton)
            {
                // Commands are rebuilt on every template application, and their CanExecute state
                // disables the buttons at the limits.
                upButton.Command = new RelayCommand(IncreaseCommandExecuted, IncreaseCommandCanExecute);
                upButton.PreviewMouseDoubleClick += HandleButtonDoubleClick;
            }

            if (null != downButton)
            {
                downButton.Command = new RelayCommand(DecreaseCommandExecuted, DecreaseCommandCanExecute);
                downButton.PreviewMouseDoubleClick += HandleButtonDoubleClick;
            }

            if (null != _TextBox)
            {
                _TextBox.LostFocus += HandleTextBoxLostFocus;
                _TextBox.PreviewTextInput += HandleTextBoxTextInput;
                _TextBox.TextChanged += HandleTextBoxTextChanged;

                // Shows the current Value as soon as the text box exists, since values set before
                // the template was applied never reached it.
                UpdateDisplayFromValue(Value);
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            UpdateDisplayFromValue(Value);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (Key.Down == e.Key)
            {
                // Centralized handling of DownArrow behavior. TextBox doesn't handle DownArrow, so it moves focus to
                // the down button. When the down button gets focus, it swallows what would be a keystroke, preventing
                // KB controlled repeat. Noticed these diffs over native control, so lets fix it here.

                var repeatBtn = e.OriginalSource as RepeatButton;
                if (repeatBtn == null)
                {
                    repeatBtn = ((DependencyObject)e.OriginalSource).GetVisualParent<RepeatButton>(null, true);
                }

                // Moves focus down from the up button to the down button and marks the key
                // handled, so the keystroke is not swallowed by the button.
                if (repeatBtn != null && repeatBtn.Name == "UpButton")
                {
                    repeatBtn.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    e.Handled = true;
                }
            }
            else if (Key.Up == e.Key)
            {
                var repeatBtn = e.OriginalSource as RepeatButton;
                if (repeatBtn == null)
                {
                    repeatBtn = ((DependencyObject)e.OriginalSource).GetVisualParent<RepeatButton>(null, true);
                }

                // Mirrors the down arrow case by moving focus from the down button back to the up
                // button.
                if (repeatBtn != null && repeatBtn.Name == "DownButton")
                {
                    repeatBtn.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Called when the Value property changes.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            RoutedEventArgs e = new RoutedEventArgs(NumericSpinner.ValueChangedEvent, this);
            RaiseEvent(e);
        }

        private static void HandleButtonDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click would otherwise be seen as one press, so the second click of the pair
            // runs the command again to keep one step per click.
            e.Handled = true;

            RepeatButton repeatButton = (RepeatButton)sender;
            VisualStateManager.GoToState(repeatButton, "MouseDown", true);

            var cmd = repeatButton.Command;
            if (cmd.CanExecute(repeatButton.CommandParameter))
            {
                cmd.Execute(repeatButton.CommandParameter);
            }
        }

        private void IncreaseCommandExecuted(object param)
        {
            var currentValue = GetValueAsDouble();
            var increment = EnsureIncrement();
            var newValue = Math.Min(Maximum, currentValue + increment);
            // Snaps results within 0.00001 of an increment to exactly zero, so repeated floating
            // point steps across zero show 0 rather than a tiny residue; with an increment of 0.1,
            // anything under 0.000001 in size becomes 0.
            if (Math.Abs(newValue) < 0.00001 * increment)
            {
                newValue = 0;
            }

            if (ValueType != null)
            {
                // Converts back to the declared value type so the bound Value keeps its type, for
                // example an int stays an int after stepping.
                Value = Convert.ChangeType(newValue, ValueType, CultureInfo.CurrentUICulture);
            }
            else
            {
                Value = newValue;
            }
        }

        private bool IncreaseCommandCanExecute(object param)
        {
            try
            {
                var currentValue = GetValueAsDouble();

                // A Value that cannot be converted to double gives NaN, which disables the button
                // rather than stepping from an unknown value.
                return !double.IsNaN(currentValue) && currentValue < Maximum;
            }
            catch
            {
                return false;
            }
        }

        private void DecreaseCommandExecuted(object param)
        {
            var currentValue = GetValueAsDouble();
            var increment = EnsureIncrement();
            var newValue = Math.Max(Minimum, currentValue - increment);
            // Same snap to zero as on increase, so stepping down through zero lands on 0 exactly.
            if (Math.Abs(newValue) < 0.00001 * increment)
            {
                newValue = 0;
            }

            if (ValueType != null)
            {
                Value = Convert.ChangeType(newValue, ValueType, CultureInfo.CurrentUICulture);
            }
            else
            {
                Value = newValue;
            }
        }

        private bool DecreaseCommandCanExecute(object param)
        {
            try
            {
                var currentValue = GetValueAsDouble();

                return !double.IsNaN(currentValue) && currentValue > Minimum;
            }
            catch
            {
                return false;
            }
        }

        private double GetValueAsDouble()
        {
            var currentValue = Value;

            // A null Value counts as zero, so the first spin of an empty spinner starts from 0.
            if (null == currentValue) return 0.0d;
            try
            {
                return (double)Convert.ChangeType(currentValue, typeof(double));
            }
            catch
            {
                return Double.NaN;
            }
        }

        /// <summary>
        /// Works out the step when Increment is unset (NaN): 1 for untyped or integral values,
        /// otherwise one two-hundredth of a finite range; with Minimum 0 and Maximum 50 the step is
        /// 0.25.
        /// </summary>
        private double EnsureIncrement()
        {
            var increment = Increment;
            if (double.IsNaN(increment))
            {
                var valueType = ValueType;
                if (null == valueType)
                {
                    return 1.0d;
                }
                if (valueType.IsNumericIntegral(true))
                {
                    increment = 1.0d;
                }
                else if (Minimum > double.NegativeInfinity && Maximum < double.PositiveInfinity)
                {
                    increment = (Maximum - Minimum) / 200.0d;
                }
                else
                {
                    increment = 1.0d;
                }

                // Store the computed increment so we don't have to do this again
                Increment = increment;
            }

            return increment;
        }

        private void HandleValueChanged(object oldValue, object newValue)
        {
            // The first numeric Value sets ValueType when none was given, which later steering of
            // parsing and formatting depends on.
            if (null != newValue && null == ValueType)
            {
                var valueType = newValue.GetType();
                if (valueType.IsNumeric(true))
                {
                    ValueType = valueType;
                }
            }

            // The display is not rewritten while the user is typing, or while the Value is being
            // set from the text, so the caret and partial input are kept.
            if (_ShouldUpdateDisplay && null != _TextBox && !_TextBox.IsKeyboardFocusWithin)
            {
                UpdateDisplayFromValue(newValue);
            }

            OnValueChanged();
        }

        private void HandleIsTextBoxReadOnlyChanged(bool newIsReadOnly)
        {
            // Deal with possible issue where control is rendered outside tab order while _TextBox has focus and is read-only.
            if (!newIsReadOnly)
            {
                // Returns logical focus to the text box when it becomes editable.
                FocusManager.SetFocusedElement(this, _TextBox);
            }
        }

        private void HandleTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            UpdateDisplayFromValue(Value);
        }

        private void HandleTextBoxTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!RejectNonNumericCharacters) return;

            // Builds the text as it would be after this input, replacing any selection, and checks
            // that whole string rather than the single typed character.
            var workingStr = _TextBox.Text;
            if (_TextBox.SelectionLength > 0)
            {
                workingStr = workingStr.Remove(_TextBox.SelectionStart, _TextBox.SelectionLength);
            }

            workingStr = workingStr.Insert(_TextBox.SelectionStart, e.Text);

            if (String.IsNullOrEmpty(workingStr)) return;

            var isValid = workingStr.IsNumber(ValueType);
            // A lone character that is not a number by itself, such as a minus sign or decimal
            // separator, is accepted if it would become a number with a following digit.
            if (!isValid && workingStr.Length == 1)
            {
                workingStr += "1";
                isValid = workingStr.IsNumber(ValueType);
            }
            if (!isValid) e.Handled = true;
        }

        private void HandleTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_ShouldUpdateValueFromDisplay) return;

            if (RejectNonNumericCharacters)
            {
                var text = _TextBox.Text;

                // Invalid text, for example after a paste, is cleared; the null display string is
                // allowed so showing it does not wipe itself.
                var isValid = text.IsNumber(ValueType) || text == NullValueDisplayString;
                if (!isValid && text.Length == 1)
                {
                    text += "1";
                    isValid = text.IsNumber(ValueType);
                }
                if (!isValid) _TextBox.Text = String.Empty;
            }

            UpdateValueFromText(_TextBox.Text);
        }

        private void UpdateValueFromText(string text)
        {
            // Stops HandleValueChanged from rewriting the text box while the Value is being set
            // from that same text.
            _ShouldUpdateDisplay = false;
            // Blank text gives null only for nullable types; text that does not parse leaves the
            // Value as it was.
            if ((_IsNullable && string.IsNullOrWhiteSpace(text)) || text == NullValueDisplayString)
            {
                Value = null;
            }
            else
            {
                object numberValue = text.ToNumber(ValueType);
                if (numberValue != null)
                {
                    Value = numberValue;
                }
            }
            _ShouldUpdateDisplay = true;
        }

        private void UpdateDisplayFromValue(object value)
        {
            if (!_ShouldUpdateDisplay || _TextBox == null) return;

            if (value == null)
            {
                // While the user is editing, null shows as an empty box so they can type straight
                // in; otherwise NullValueDisplayString is shown.
                if (_TextBox.IsKeyboardFocusWithin && !IsTextBoxReadOnly)
                {
                    _TextBox.Text = string.Empty;
                }
                else
                {
                    _TextBox.Text = NullValueDisplayString;
                }
            }
            else if (value.GetType() != ValueType)
            {
                _TextBox.Text = value.ToString();
            }
            else
            {
                string format = GetEffectiveValueFormat();

                if (string.IsNullOrWhiteSpace(format))
                {
                    _TextBox.Text = value.ToString();
                }
                else
                {
                    // Suspends text-to-value updates while writing formatted text, so text such as
                    // 1,234.50 is not parsed back and does not alter the Value.
                    _ShouldUpdateValueFromDisplay = false;
                    try
                    {
                        _TextBox.Text = value.ToString(format);
                    }
                    finally { _ShouldUpdateValueFromDisplay = true; }
                }
            }
        }

        private string GetEffectiveValueFormat()
        {
            var format = ValueFormat;
            if (String.IsNullOrWhiteSpace(format))
            {
                var precision = Precision;
                // Precision gives an N format only when it is a positive finite number; Precision
                // 2 gives "N2", which shows 1234.5 as 1,234.50 in an English culture.
                if (Double.IsNaN(precision) || Double.IsInfinity(precision) || precision <= 0)
                {
                    format = null;
                }
                else
                {
                    format = String.Format("N{0}", precision);
                }
            }
            return format;
        }
    }
}
