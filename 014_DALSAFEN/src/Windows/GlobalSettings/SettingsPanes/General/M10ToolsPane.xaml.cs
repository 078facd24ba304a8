/*
 * Settings pane with a button that opens the M10 check window.
 */
using System.Windows;
using System.Windows.Controls;
using DALSAFEN.Windows.Tools;

namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.General
{
    public partial class M10ToolsPane : UserControl
    {
        public M10ToolsPane()
        {
            InitializeComponent();
        }

        private void btnM10Check_Click(object sender, RoutedEventArgs e)
        {
            // Each click creates a new window, initialized before it is shown, and Show returns
            // without waiting for the window to close.
            var checkWindow = new M10CheckWindow();
            checkWindow.Initialize();
            checkWindow.Show();
        }
    }
}
