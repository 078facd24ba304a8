/*
 * Code-behind for the Smali editor settings pane. Besides loading the XAML, it only opens a
 * CodeSnippetWindow when the snippets button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Utilities;
using DALSAFEN.Windows.Snippets;
using Application = System.Windows.Application;

namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.Editor
{
    /// <summary>
    /// Interaction logic for SmaliEditorSettingsPane.xaml
    /// </summary>
    public partial class SmaliEditorSettingsPane : UserControl
    {
        public SmaliEditorSettingsPane()
        {
            InitializeComponent();
        }

        private void btnSnippets_Click(object sender, RoutedEventArgs e)
        {
            // Show, not ShowDialog, keeps the pane usable, and each click opens another window.
            new CodeSnippetWindow().Show();
        }
    }
}
