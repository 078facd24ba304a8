using System.Windows;
using System.Windows.Controls;

namespace Utilities
{
    /// <summary>
    /// RadioButton for one value of an enum: it is checked while the bound EnumValue equals its Value,
    /// and writes its Value to EnumValue when it gets checked.
    /// </summary>
    public class EnumRadioButton : RadioButton
    {
        public static readonly DependencyProperty EnumValueProperty = DependencyProperty.Register("EnumValue",
            typeof(object), typeof(EnumRadioButton),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(object), typeof(EnumRadioButton), new PropertyMetadata(null, OnValueChanged));

        /// <summary>
        /// The bound enum value
        /// </summary>
        public object EnumValue
        {
            get { return GetValue(EnumValueProperty); }
            set { SetValue(EnumValueProperty, value); }
        }

        /// <summary>
        /// The enum value this button stands for
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            if (Value != null)
                EnumValue = Value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (EnumRadioButton)d;
            if (button.Value != null && button.EnumValue != null)
                button.IsChecked = Equals(button.Value.ToString(), button.EnumValue.ToString());
        }
    }
}
