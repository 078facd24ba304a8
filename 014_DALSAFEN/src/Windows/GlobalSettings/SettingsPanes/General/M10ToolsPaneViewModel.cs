/*
 * Builds the pane entry titled "M10 Framework", creating a new M10ToolsPane as its content on
 * construction.
 */
namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.General
{
    public class M10ToolsPaneViewModel : BaseSettingsPane
    {

        public M10ToolsPaneViewModel()
        {
            Name = "M10 Framework";
            Content = new M10ToolsPane();
        }

    }

}
