using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Utilities;
using Application = System.Windows.Application;

namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.Editor
{
    /// <summary>
    /// Interaction logic for M10EditorSettingsPane.xaml
    /// </summary>
    public partial class M10EditorSettingsPane : UserControl
    {

        /// <summary>
        /// Only loads the XAML; its controls bind to the settings directly.
        /// </summary>
        public M10EditorSettingsPane()
        {
            InitializeComponent();
        }
    }
}
