using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.External
{
    /// <summary>
    /// Interaction logic for FrameworksPane.xaml
    /// </summary>
    public partial class FrameworksPane : UserControl
    {
        /// <summary>
        /// Only loads the XAML; frameworkList shows apktool's installed frameworks, filled by the Refresh button.
        /// </summary>
        public FrameworksPane()
        {
            InitializeComponent();
        }
    }
}
