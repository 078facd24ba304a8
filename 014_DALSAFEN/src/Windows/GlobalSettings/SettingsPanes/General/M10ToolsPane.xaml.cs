using System.Windows.Controls;

namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.General
{
    public partial class M10ToolsPane : UserControl
    {
        public M10ToolsPane()
        {
            InitializeComponent();
        }
    }
}
