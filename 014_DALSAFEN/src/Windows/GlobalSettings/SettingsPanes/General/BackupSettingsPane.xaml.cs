/*
 * Code-behind for the backup settings pane; it only loads its markup.
 */
using System.Windows.Controls;

namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.General
{
    public partial class BackupSettingsPane : UserControl
    {
        public BackupSettingsPane()
        {
            InitializeComponent();
        }
    }
}
