using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using LogFramework;

namespace DALSAFEN.Logic.Misc
{
    /// <summary>
    /// Compares the running version with the newest one named by the update source, a text file
    /// whose first line is a version number. The repository names no update server: the address
    /// below is a placeholder under the reserved .example domain, so the check reports that the
    /// source can't be reached.
    /// </summary>
    public static class UpdateChecker
    {
        public const string UpdateInfoUrl = "http://updates.tracker.example/latest_version.txt";

        public static void SearchForUpdates()
        {
            Task.Run(() =>
            {
                Version current = Assembly.GetExecutingAssembly().GetName().Version;
                try
                {
                    string text;
                    using (var webClient = new WebClient())
                    {
                        text = webClient.DownloadString(UpdateInfoUrl);
                    }

                    Version newest = Version.Parse(text.Split('\n')[0].Trim());
                    if (newest > current)
                        Logger.LogSuccess(string.Format("A new version is available: {0} (running: {1})", newest, current));
                    else
                        Logger.Log("No updates available, version " + current + " is the newest.");
                }
                catch (Exception ex)
                {
                    Logger.LogWarning("Can't search for updates: " + ex.Message);
                }
            });
        }
    }
}
