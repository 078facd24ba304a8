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
            string pattern;
            switch (type)
            {
                case ImportFileType.Apk: pattern = "*.apk"; break;
                case ImportFileType.Jar: pattern = "*.jar"; break;
                case ImportFileType.Boot: pattern = "*.img"; break;
                default: pattern = "*.apk;*.jar;*.img"; break;
            }
            string description = restrictions == ImportFileRestrictions.OnlyFramework ? "Framework files" : "Binary files";

            string initDir = MainViewModel.Instance.Paths.GetRecentlyUsedPath(recentPath);
            ShowDialogResult result = FileSystem.ShowOpenFileDialog(pattern, description, "", initDir);
            path = result.Path;
            if (!result.Result)
                return false;

            MainViewModel.Instance.Paths.SetRecentlyUsedPath(recentPath, Path.GetDirectoryName(result.Path));
            return true;
        }
    }
}
