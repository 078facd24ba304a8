/*
 * Keeps the last-used path for each RecentPaths value in memory and persists them in PathSettings
 * as "Name|path" strings. On initialization it also points the ADB setting at the bundled adb.exe
 * when the configured one is missing. Initialize must run before Get or Set can see persisted
 * values, and SaveSettings replaces the stored list with the in-memory map.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using AppSettings;
using LogFramework;
using Utilities;
using DALSAFEN.Logic.Base;

namespace DALSAFEN.Windows.MainWindow.ViewModel
{
  public class PathViewModel : MainBaseViewModel
  {
    private readonly Dictionary<RecentPaths, string> RecentlyUsedPaths;

    public PathViewModel(MainViewModel mainViewModel) : base(mainViewModel)
    {
      RecentlyUsedPaths = new Dictionary<RecentPaths, string>();
    }

    public override void Initialize()
    {
      LoadSettings();
    }

    private void LoadSettings()
    {
      LoadRecentPaths();
      SearchForDefaultExternals();
    }

    private void LoadRecentPaths()
    {
      StringCollection paths = PathSettings.Instance.RecentPaths;

      if (paths == null)
      {
        return;
      }

      foreach (string pathPair in paths)
      {
        // Each entry must split into exactly a name and a path; a path that itself contains '|'
        // gives more than two parts and is skipped.
        string[] split = pathPair.Split('|');

        if (split.Length != 2)
        {
          Logger.LogWarning("Found broken recent path setting: " + pathPair);
          continue;
        }

        string name = split[0];
        string path = split[1];

        RecentPaths recentPath;
        bool parseSucceeded = System.Enum.TryParse(name, out recentPath);

        if (!parseSucceeded)
        {
          Logger.LogWarning("Got a broken recent path name: " + name);
          continue;
        }

        // When a name occurs twice, the first entry is kept and later ones are logged and dropped.
        if (RecentlyUsedPaths.ContainsKey(recentPath))
        {
          Logger.LogWarning("Duplicate recent path setting: " + name);
          continue;
        }

        RecentlyUsedPaths.Add(recentPath, path);
      }
    }

    private void SearchForDefaultExternals()
    {
      string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

      if (exePath == null)
      {
        return;
      }

      string adbPath = Path.Combine(exePath, "External\\ADB\\adb.exe");

      // The bundled adb.exe under External\ADB beside the executable is used only if the
      // configured path is not an existing file and the bundled one exists, so a working
      // configured path is never overwritten.
      if (!File.Exists(PathSettings.Instance.ADB))
      {
        if (File.Exists(adbPath))
        {
          PathSettings.Instance.ADB = adbPath;
        }
      }
    }

    public void SetRecentlyUsedPath(RecentPaths name, string path)
    {
      if (!RecentlyUsedPaths.ContainsKey(name))
      {
        // Adding an empty value and then assigning amounts to insert-or-overwrite.
        RecentlyUsedPaths.Add(name, "");
      }

      RecentlyUsedPaths[name] = path;
    }

    public string GetRecentlyUsedPath(RecentPaths name)
    {
      if (!RecentlyUsedPaths.ContainsKey(name))
      {
        // An unknown name gives an empty string, not null.
        return "";
      }

      return RecentlyUsedPaths[name];
    }

    public override void SaveSettings()
    {
      SaveRecentPaths();
    }

    private void SaveRecentPaths()
    {
      // A fresh collection replaces the stored one, so only what is in the map survives. Keys are
      // written by enum name, which LoadRecentPaths parses back with Enum.TryParse.
      PathSettings.Instance.RecentPaths = new StringCollection();

      foreach (var pathPair in RecentlyUsedPaths)
      {
        PathSettings.Instance.RecentPaths.Add(string.Format("{0}|{1}", pathPair.Key, pathPair.Value));
      }
    }
  }
}
