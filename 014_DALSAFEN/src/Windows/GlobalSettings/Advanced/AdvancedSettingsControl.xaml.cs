using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using AppSettings;

namespace DALSAFEN.Windows.GlobalSettings.Advanced
{
    /// <summary>
    /// Interaction logic for AdvancedSettingsControl.xaml
    /// </summary>
    public partial class AdvancedSettingsControl : UserControl
    {
        /// <summary>
        /// Defaults to null. The XAML's PropertyGrid binds to this by element name, so setting it
        /// swaps the listed settings.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            "SelectedObject", typeof (object), typeof (AdvancedSettingsControl), new PropertyMetadata(null));

        /// <summary>
        /// Bindings call GetValue and SetValue directly and bypass this wrapper, so logic added
        /// here would not run for them.
        /// </summary>
        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        public AdvancedSettingsControl()
        {
            InitializeComponent();
        }
    }
}
