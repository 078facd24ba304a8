using System;
using System.IO;

namespace AppSettings
{
    /// <summary>
    /// All six settings objects share one folder, and each owns its own file within it.
    /// </summary>
    public static class SettingsManager
    {
        /// <summary> Folder of the settings files; SpecialFolder.Personal is the user's documents folder. </summary>
        public static String SettingsFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Virtuous Ten Studio", "Settings"); }
        }

        /// <summary> Load all settings. </summary>
        public static void LoadAllSettings()
        {
            String settingsFolder = SettingsFolder;

            // Must run before WriteAllSettingsToDisk, since Save writes to the path set by
            // Initialize.
            UISettings.Instance.Initialize(settingsFolder);
            EditorSettings.Instance.Initialize(settingsFolder);
            ExternalSettings.Instance.Initialize(settingsFolder);
            LogSettings.Instance.Initialize(settingsFolder);
            PathSettings.Instance.Initialize(settingsFolder);
            DALSAFENSettings.Instance.Initialize(settingsFolder);
        }

        /// <summary> Save all settings to disk. </summary>
        public static void WriteAllSettingsToDisk()
        {
            // Save exceptions are not caught, so one failure stops the remaining files from being
            // written.
            UISettings.Instance.Save();
            EditorSettings.Instance.Save();
            ExternalSettings.Instance.Save();
            LogSettings.Instance.Save();
            PathSettings.Instance.Save();
            DALSAFENSettings.Instance.Save();
        }
    }
}
