/*
 * Builds the settings pane entry named "Java", creating a new JavaPane as its content on
 * construction.
 */
namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.External
{
    public class JavaPaneViewModel : BaseSettingsPane
    {

        public JavaPaneViewModel()
        {
            Name = "Java";
            Content = new JavaPane();
        }

    }

}
