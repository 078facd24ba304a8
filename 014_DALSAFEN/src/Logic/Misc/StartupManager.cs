using System;
using System.Reflection;
using System.Windows;
using AppSettings;
using LogFramework;
using Microsoft.VisualBasic.Devices;
using SatisfactionTracker;
using DALSAFEN.Logic.Communication;
using DALSAFEN.Properties;
using DALSAFEN.Windows.Misc;

namespace DALSAFEN.Logic.Misc
{
    /// <summary>
    /// Runs once when the main window is created: hands the command line to an instance already
    /// running, loads all settings, starts the usage records and the IPC host.
    /// </summary>
    public static class StartupManager
    {
        public static void HandleStartup()
        {
            // A second start passes its command line on and ends.
            if (VTSIPC.PassArgumentsToRunningInstance(Environment.GetCommandLineArgs()))
            {
                Environment.Exit(0);
            }

            SettingsManager.LoadAllSettings();

            Settings settings = Settings.Default;
            if (settings.UpgradeNeeded)
            {
                settings.Upgrade();
                settings.UpgradeNeeded = false;
            }

            // Application-scoped: set in the program's config, it resets the user's settings on every start.
            if (settings.ResetAllSettings)
            {
                Logger.Log("Resetting all settings to their defaults.");
                UISettings.Instance.Reset();
                EditorSettings.Instance.Reset();
                ExternalSettings.Instance.Reset();
                LogSettings.Instance.Reset();
                PathSettings.Instance.Reset();
                DALSAFENSettings.Instance.Reset();
                SettingsManager.WriteAllSettingsToDisk();
            }

            if (settings.FirstStart || string.IsNullOrEmpty(settings.UniqueInstallationID))
            {
                settings.FirstStart = false;
                settings.FirstStartDate = DateTime.Now;
                settings.UniqueInstallationID = Guid.NewGuid().ToString();
            }
            settings.Save();

            SatisfactionLogger.Intialize(settings.UniqueInstallationID, settings.DeleteOldUsageLogs);
            if (settings.DeleteOldUsageLogs)
            {
                settings.DeleteOldUsageLogs = false;
                settings.Save();
            }

            // Files changed since the last start are reported, then the current state is stored.
            TamperingChecker.CheckFileInfo();
            TamperingChecker.UpdateFileInfo();

            VTSIPC.StartServer();

            if (settings.ShowShoutOutWindow)
            {
                new ShoutOutWindow().ShowDialog();
                settings.ShowShoutOutWindow = false;
                settings.Save();
            }
        }

        public static void LogSystemInformation()
        {
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            string os = Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " (64 bit)" : " (32 bit)");
            int cores = Environment.ProcessorCount;
            string resolution = string.Format("{0}x{1}", SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
            float ram = 0;
            try
            {
                ram = (float) Math.Round(new ComputerInfo().TotalPhysicalMemory / (1024.0 * 1024 * 1024), 1);
            }
            catch (Exception ex)
            {
                Logger.LogDebug("Can't read the memory size: " + ex.Message);
            }

            Logger.LogDebug(string.Format("Version: {0}, OS: {1}, cores: {2}, RAM: {3} GB, resolution: {4}", version, os, cores, ram, resolution));
            SatisfactionLogger.TrackDALSAFENVersion(version);
            SatisfactionLogger.TrackSystemInformation(os, cores, resolution, ram);
        }
    }
}
