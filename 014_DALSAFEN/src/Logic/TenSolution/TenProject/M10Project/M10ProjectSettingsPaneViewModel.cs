/*
 * Settings pane for an M10 project: it stores the given name and shows an M10ProjectSettingsPane
 * built for that project.
 */
using DALSAFEN.Windows.GlobalSettings.SettingsPanes;

namespace DALSAFEN.Logic.TenSolution.TenProject.M10Project
{
    public class M10ProjectSettingsPaneViewModel : BaseSettingsPane
    {
        public M10ProjectSettingsPaneViewModel(string name, M10ProjectViewModel proj)
        {
            Name = name;
            Content = new M10ProjectSettingsPane(proj);
        }
    }
}
