using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Utilities;
using Application = System.Windows.Application;

namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.Editor
{
    /// <summary>
    /// Interaction logic for SmaliEditorSettingsPane.xaml
    /// </summary>
    public partial class SmaliEditorSettingsPane : UserControl
    {
        /// <summary>
        /// Only loads the XAML, whose layout is an empty Grid, with no code-behind logic.
        /// </summary>
        public SmaliEditorSettingsPane()
        {
            InitializeComponent();
        }
    }
}
