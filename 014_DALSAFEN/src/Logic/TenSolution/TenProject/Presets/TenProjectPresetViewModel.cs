/*
 * Pairs a preset name and project type with a settings object, all fixed at construction. The
 * settings object is the one passed in, so changes made to it later show in the preset.
 */
using DALSAFEN.Logic.Misc;

namespace DALSAFEN.Logic.TenSolution.TenProject.Presets
{
    /// <summary>
    /// Named project settings for one project type, applied to a new project.
    /// </summary>
    public class TenProjectPresetViewModel
    {
        public string PresetName { get; private set; }
        public TenProjectType ProjectType { get; private set; }
        public XmlSettingsObject Settings { get; private set; }

        public TenProjectPresetViewModel(string presetName, TenProjectType projectType, XmlSettingsObject settings)
        {
            PresetName = presetName;
            ProjectType = projectType;
            Settings = settings;
        }

        public override string ToString()
        {
            // Selection lists that show items by ToString display the preset name.
            return PresetName;
        }
    }
}
