using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Utilities;
using Application = System.Windows.Application;

namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.Editor
{
    /// <summary>
    /// Interaction logic for XmlEditorSettingsPane.xaml
    /// </summary>
    public partial class XmlEditorSettingsPane : UserControl
    {

        /// <summary>
        /// Only loads the XAML; its controls bind to the settings directly.
        /// </summary>
        public XmlEditorSettingsPane()
        {
            InitializeComponent();
        }
    }
}
