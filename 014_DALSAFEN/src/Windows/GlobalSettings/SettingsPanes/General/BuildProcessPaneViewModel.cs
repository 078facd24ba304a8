/*
 * Builds the "Build process" pane entry, creating a new BuildProcessPane as its content on
 * construction.
 */
namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.General
{
    public class BuildProcessPaneViewModel : BaseSettingsPane
    {

        public BuildProcessPaneViewModel()
        {
            Name = "Build process";
            Content = new BuildProcessPane();
        }

    }

}
