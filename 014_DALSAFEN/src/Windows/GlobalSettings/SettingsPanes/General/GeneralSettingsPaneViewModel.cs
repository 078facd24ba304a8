/*
 * Builds the "General Settings" pane entry; each constructed instance gets its own new
 * GeneralSettingsPane as content.
 */
namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.General
{
    public class GeneralSettingsPaneViewModel : BaseSettingsPane
    {

        public GeneralSettingsPaneViewModel()
        {
            Name = "General Settings";
            Content = new GeneralSettingsPane();
        }

    }

}
