/*
 * Settings pane entry for a framework project, pairing a display name with a
 * FrameworkProjectSettingsPane built for that project.
 */
using DALSAFEN.Windows.GlobalSettings.SettingsPanes;

namespace DALSAFEN.Logic.TenSolution.TenProject.FrameworkProject
{
    public class FrameworkProjectSettingsPaneViewModel : BaseSettingsPane
    {
        public FrameworkProjectSettingsPaneViewModel(string name, FrameworkProjectViewModel proj)
        {
            Name = name;
            Content = new FrameworkProjectSettingsPane(proj);
        }
    }
}
