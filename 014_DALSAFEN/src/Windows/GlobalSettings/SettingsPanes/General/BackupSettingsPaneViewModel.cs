/*
 * Builds the "Backup Settings" pane entry, creating a new BackupSettingsPane as its content on
 * construction.
 */
namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.General
{
    public class BackupSettingsPaneViewModel : BaseSettingsPane
    {

        public BackupSettingsPaneViewModel()
        {
            Name = "Backup Settings";
            Content = new BackupSettingsPane();
        }

    }

}
