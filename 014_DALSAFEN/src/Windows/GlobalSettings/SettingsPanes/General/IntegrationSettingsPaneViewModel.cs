/*
 * Builds the "Integration" pane entry; each constructed instance gets its own new
 * IntegrationSettingsPane as content.
 */
namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.General
{
    public class IntegrationSettingsPaneViewModel : BaseSettingsPane
    {

        public IntegrationSettingsPaneViewModel()
        {
            Name = "Integration";
            Content = new IntegrationSettingsPane();
        }

    }

}
