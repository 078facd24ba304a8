/*
 * Builds the "Design" pane entry; each instance creates its own DesignSettingsPane as its content.
 */
namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.General
{
    public class DesignSettingsPaneViewModel : BaseSettingsPane
    {

        public DesignSettingsPaneViewModel()
        {
            Name = "Design";
            Content = new DesignSettingsPane();
        }

    }

}
