/*
 * Shows settings objects in an AdvancedSettingsControl. A combo box picks the object, and each
 * item carries the object to show in its Tag. The first item is selected at start.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DALSAFEN.Windows.GlobalSettings.Advanced
{
    /// <summary>
    /// Interaction logic for AdvancedAppSettingsWindow.xaml
    /// </summary>
    public partial class AdvancedAppSettingsWindow : Window
    {
        public AdvancedAppSettingsWindow()
        {
            InitializeComponent();

            // Setting the index raises SelectionChanged, which puts the first item's Tag into the
            // control.
            selector.SelectedIndex = 0;
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelectedObject();
        }

        private void UpdateSelectedObject()
        {
            var item = selector.SelectedItem as ComboBoxItem;
            // If there is no selection, or it is not a ComboBoxItem, the object already shown
            // stays in place.
            if (item == null) return;
            settingsControl.SelectedObject = item.Tag;
        }
    }
}
