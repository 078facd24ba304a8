/*
 * Holds the project presets in a static list and in one last used preset. LoadPresets fills both
 * from Presets.xml and then adds a Default preset for each project type that has none. AddPreset,
 * DeletePreset and SetLastUsedPreset change only the in-memory state, which reaches the file when
 * SavePresets writes it. The file has a Presets root with an optional LastUsedPreset element
 * followed by Preset elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AppSettings;
using LogFramework;
using DALSAFEN.Logic.Misc;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject;
using DALSAFEN.Logic.TenSolution.TenProject.BootProject;
using DALSAFEN.Logic.TenSolution.TenProject.FrameworkProject;
using DALSAFEN.Logic.TenSolution.TenProject.M10Project;
using DALSAFEN.Windows.Misc;

namespace DALSAFEN.Logic.TenSolution.TenProject.Presets
{
    /// <summary>
    /// Keeps the user's project presets and the last used one in Presets.xml beside the other
    /// settings files. Every project type without a stored preset gets a "Default" preset built
    /// from the type's default settings.
    /// </summary>
    public static class TenProjectPresetManager
    {
        #region Members

        private const string DefaultPresetName = "Default";
        /// <summary>
        /// Kept apart from Presets, so the selection dialog doesn't offer it unless the same object
        /// is also in the list.
        /// </summary>
        private static TenProjectPresetViewModel LastUsedPreset;

        #endregion

        #region Properties

        public static List<TenProjectPresetViewModel> Presets { get; private set; }

        public static string PresetsFilePath
        {
            get { return Path.Combine(SettingsManager.SettingsFolder, "Presets.xml"); }
        }

        #endregion

        #region Constructor

        static TenProjectPresetManager()
        {
            Presets = new List<TenProjectPresetViewModel>();
        }

        #endregion

        #region Load and save

        public static void LoadPresets()
        {
            // Clearing first lets LoadPresets run again without duplicating presets.
            Presets.Clear();
            LastUsedPreset = null;

            try
            {
                if (File.Exists(PresetsFilePath))
                {
                    XElement xRoot = XDocument.Load(PresetsFilePath).Root;
                    // Every child except LastUsedPreset is taken as a preset, whatever its element
                    // name.
                    foreach (XElement xPreset in xRoot.Elements())
                    {
                        TenProjectPresetViewModel preset = ReadPreset(xPreset);
                        if (preset == null)
                            continue;

                        // With several LastUsedPreset elements, the last one read wins.
                        if (xPreset.Name == "LastUsedPreset")
                            LastUsedPreset = preset;
                        else
                            Presets.Add(preset);
                    }
                }
            }
            catch (Exception ex)
            {
                // Presets read before the error stay in the list, and the defaults below are still
                // added.
                Logger.LogError("Can't load project presets! Exception: " + ex.Message);
            }

            // This loop is outside the try, so a type without a case in GetDefaultSettings throws
            // out of LoadPresets.
            foreach (TenProjectType type in Enum.GetValues(typeof(TenProjectType)))
            {
                // The match is by type only. For example, a stored Apk preset named "Release"
                // means Apk gets no Default, while a type with no stored preset gets one.
                if (Presets.All(p => p.ProjectType != type))
                {
                    // Defaults added here reach the file only on the next SavePresets.
                    Presets.Add(new TenProjectPresetViewModel(DefaultPresetName, type, GetDefaultSettings(type)));
                }
            }
        }

        public static void SavePresets()
        {
            var xRoot = new XElement("Presets");
            if (LastUsedPreset != null)
            {
                xRoot.Add(WritePreset("LastUsedPreset", LastUsedPreset));
            }
            foreach (TenProjectPresetViewModel preset in Presets)
            {
                xRoot.Add(WritePreset("Preset", preset));
            }

            try
            {
                // Creates the settings folder when it doesn't exist yet, so the first save doesn't
                // fail.
                Directory.CreateDirectory(Path.GetDirectoryName(PresetsFilePath));
                new XDocument(xRoot).Save(PresetsFilePath);
            }
            catch (Exception ex)
            {
                Logger.LogError("Can't save project presets! Exception: " + ex.Message);
            }
        }

        private static TenProjectPresetViewModel ReadPreset(XElement xPreset)
        {
            XAttribute xName = xPreset.Attribute("Name");
            XAttribute xType = xPreset.Attribute("ProjectType");
            TenProjectType type;
            // A record missing either attribute or with an unknown type name gives null, which
            // LoadPresets skips.
            if (xName == null || xType == null || !Enum.TryParse(xType.Value, out type))
            {
                Logger.LogWarning("Got a broken project preset record!");
                return null;
            }

            // A preset without a Settings element gets empty settings, since ReadSettings accepts
            // null.
            return new TenProjectPresetViewModel(xName.Value, type, XmlSettingsWrapper.ReadSettings(xPreset.Element("Settings")));
        }

        private static XElement WritePreset(string elementName, TenProjectPresetViewModel preset)
        {
            // The type is written as its enum member name, which ReadPreset parses back with
            // Enum.TryParse.
            return new XElement(elementName,
                new XAttribute("Name", preset.PresetName ?? ""),
                new XAttribute("ProjectType", preset.ProjectType),
                XmlSettingsWrapper.WriteSettings(preset.Settings));
        }

        private static XmlSettingsObject GetDefaultSettings(TenProjectType type)
        {
            switch (type)
            {
                case TenProjectType.Apk: return ApkProjectViewModel.GetStaticDefaultSettings();
                case TenProjectType.Framework: return FrameworkProjectViewModel.GetStaticDefaultSettings();
                case TenProjectType.M10: return M10ProjectViewModel.GetStaticDefaultSettings();
                case TenProjectType.Boot: return BootProjectViewModel.GetStaticDefaultSettings();
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        #endregion

        #region Presets

        /// <summary>
        /// The preset the new-project dialog saved last, or null before the first project.
        /// </summary>
        public static TenProjectPresetViewModel GetLastUsedPreset()
        {
            return LastUsedPreset;
        }

        public static void SetLastUsedPreset(TenProjectPresetViewModel preset)
        {
            LastUsedPreset = preset;
        }

        public static void AddPreset(TenProjectPresetViewModel preset)
        {
            if (preset == null)
                return;

            // There is no check for duplicates, so two presets can share a name and type.
            Presets.Add(preset);
        }

        public static void DeletePreset(TenProjectPresetViewModel preset)
        {
            // Removes by reference; a preset that isn't in the list is ignored.
            Presets.Remove(preset);
        }

        public static void CreatePresetFromProject(string presetName, TenProjectViewModel project)
        {
            // Copies the project's current settings into a new preset of the project's type.
            AddPreset(new TenProjectPresetViewModel(presetName, project.ProjectType, project.GetXmlSettings()));
        }

        /// <summary>
        /// Lets the user pick one of the presets whose type can import a binary with the given
        /// extension; null when the user cancels.
        /// </summary>
        public static TenProjectPresetViewModel RequestPresetFromUser(string binaryExtension)
        {
            // One extension can map to several project types; every preset of any of them is
            // offered.
            List<TenProjectType> types = TenProjectFactory.GetProjectTypeFromBinaryExtension(binaryExtension).ToList();
            return ProjectPresetSelectionWindow.RequestPresetFromUser(Presets.Where(p => types.Contains(p.ProjectType)).ToList());
        }

        #endregion
    }
}
