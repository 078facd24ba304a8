using System.Collections.Generic;
using System.IO;
using Utilities;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.ImportBinaryFile
{
    /// <summary>
    /// Asks the user for a binary file to import, starting in the folder last used for the given
    /// recent path, and remembers the folder of the chosen file.
    /// </summary>
    public static class ImportFileDialog
    {
        public static bool ImportFile(ImportFileType type, ImportFileRestrictions restrictions, RecentPaths recentPath, out string path)
        {
            var exts = new List<string>();
            var descs = new List<string>();
            string kind = restrictions == ImportFileRestrictions.OnlyFramework ? "Framework files" : "Binary files";
            if (type == ImportFileType.Apk || type == ImportFileType.Any)
            {
                exts.Add("*.apk");
                descs.Add(kind + " (apk)");
            }
            if (type == ImportFileType.Jar || type == ImportFileType.Any)
            {
                exts.Add("*.jar");
                descs.Add(kind + " (jar)");
            }
            if (type == ImportFileType.Boot || type == ImportFileType.Any)
            {
                exts.Add("*.img");
                descs.Add("Boot images (img)");
            }

            string initDir = MainViewModel.Instance.Paths.GetRecentlyUsedPath(recentPath);
            ShowDialogResult result = FileSystem.ShowOpenFileDialog(exts, descs, "", initDir);
            path = result.Path;
            if (!result.Result)
                return false;

            MainViewModel.Instance.Paths.SetRecentlyUsedPath(recentPath, Path.GetDirectoryName(result.Path));
            return true;
        }
    }
}
