/*
 * Static helpers for file-system work in a WPF desktop app: recursive copy and delete of directory
 * trees, and a delete loop that asks the user by message box whether to retry, ignore or cancel.
 * It also wraps the open, save and folder dialogs, each of which returns a ShowDialogResult. It
 * locates java.exe from the 32-bit registry view or the PATH, makes paths relative to a base
 * folder, and builds hyphenated hex MD5 strings. The random-name and temp-path helpers chain
 * together: a new GUID is hashed, the hyphens are stripped, and a prefix of the result names a
 * folder under the user's temp path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using LogFramework;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;

namespace Utilities
{
    public static class FileSystem
    {
        /// <summary>
        /// Wraps both paths in DirectoryInfo and defers to the recursive overload; neither path is
        /// checked for existence here.
        /// </summary>
        public static void CopyDirectory(string sourceDirectory, string targetDirectory)
        {
            var diSource = new DirectoryInfo(sourceDirectory);
            var diTarget = new DirectoryInfo(targetDirectory);
            CopyDirectory(diSource, diTarget);
        }

        /// <summary>
        /// Copies the tree depth-first. The target is created if missing, and files at this level
        /// are copied with overwrite on. Each subdirectory is then created under the target and
        /// copied by this same method, so existing target files are replaced and extra ones are
        /// kept.
        /// </summary>
        public static void CopyDirectory(DirectoryInfo source, DirectoryInfo target)
        {
            // Check if the target directory exists, if not, create it.
            if (Directory.Exists(target.FullName) == false)
            {
                Directory.CreateDirectory(target.FullName);
            }

            // Copy each file into it's new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                // CreateSubdirectory also returns a folder that already exists, so the recursive
                // call always gets an existing target.
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                CopyDirectory(diSourceSubDir, nextTargetSubDir);
            }
        }

        public static void DeleteFolderContents(string path)
        {
            DeleteFolderContents(new DirectoryInfo(path));
        }

        /// <summary>
        /// Empties the folder but keeps it: files at this level go first, then each subfolder is
        /// emptied by this same method and removed with a recursive delete.
        /// </summary>
        public static void DeleteFolderContents(DirectoryInfo path)
        {
            // Delete all files
            foreach (FileInfo file in path.GetFiles())
            {
                file.Delete();
            }

            // Delete all subdirs
            foreach (DirectoryInfo subDirectory in path.GetDirectories())
            {
                DeleteFolderContents(subDirectory);
                subDirectory.Delete(true);
            }
        }

        /// <summary>
        /// Keeps trying until the folder is gone or the user stops. Yes retries, No ends the loop
        /// and still returns true as if the delete had worked, and Cancel returns false. If no
        /// exception occurs, the first pass returns true at once.
        /// </summary>
        public static bool DeleteFolderWithErrorHandling(string folderPath)
        {
            bool result;
            MessageBoxResult dlgResult;
            do
            {
                try
                {
                    DeleteFolderContents(folderPath);
                    Directory.Delete(folderPath, true);
                    return true;
                }
                catch (Exception ex)
                {
                    dlgResult =
                        MessageBox.Show(
                            String.Format(
                                "An error occured while deleting a folder. Exception: '{0}'\r\nPlease select how to continue:\r\n\r\nYes: Retry to delete\r\nNo: Ignore and continue\r\nCancel: Cancel the process",
                                ex.Message), "Error while deleting folder", MessageBoxButton.YesNoCancel,
                            MessageBoxImage.Exclamation);
                    // Only a Yes answer leaves result false and so repeats the loop; Cancel is
                    // handled just below, before the loop condition is checked.
                    result = !(dlgResult == MessageBoxResult.Yes);

                    if (dlgResult == MessageBoxResult.Cancel)
                        return false;
                }
            } while (!result);

            return true;
        }

        /// <summary>
        /// Single-filter form: wraps the extension and description in one-element lists and selects
        /// that filter with index 1.
        /// </summary>
        public static ShowDialogResult ShowOpenFileDialog(string fileExt, string fileDesc, string filename = "",
            string initDir = "", bool multiSelect = false)
        {
            return ShowOpenFileDialog(new List<string>() {fileExt}, new List<string>() {fileDesc}, filename, initDir, 1, multiSelect);
        }

        /// <summary>
        /// fileExts and fileDescs pair up by position and must be non-null and of equal length.
        /// Otherwise a fatal error is logged and a result with Result false and no paths is
        /// returned.
        /// </summary>
        public static ShowDialogResult ShowOpenFileDialog(List<string> fileExts, List<string> fileDescs,
            string filename = "", string initDir = "", int filterIndex = 1, bool multiSelect = false)
        {
            if (fileExts == null || fileDescs == null || fileExts.Count != fileDescs.Count)
            {
                Logger.LogFatalError("Wrong parameters for ShowOpenFileDialog!");
                return new ShowDialogResult(null, null, false);
            }

            // Builds the dialog filter as description|pattern pairs joined by bars. For example,
            // descriptions Text and Images with patterns *.txt and *.png give
            // Text|*.txt|Images|*.png.
            string files = "";
            for (int i = 0; i < fileExts.Count; i++)
            {
                files += string.Format("{0}|{1}", fileDescs[i], fileExts[i]);
                if (i < fileExts.Count - 1)
                    files += "|";
            }

            // A missing or empty start folder becomes an empty string, which leaves the choice of
            // start folder to the dialog.
            if (!Directory.Exists(initDir))
                initDir = "";
            var dlg = new Microsoft.Win32.OpenFileDialog()
            {
                AddExtension = true,
                CheckFileExists = true,
                InitialDirectory = initDir,
                FileName = filename,
                Filter = files,
                FilterIndex = filterIndex,
                Multiselect = multiSelect
            };

            // ShowDialog returns a nullable bool and Value reads it directly; FileName and
            // FileNames are copied into the result whatever the user chose.
            bool result = dlg.ShowDialog().Value;
            return new ShowDialogResult(dlg.FileName, dlg.FileNames, result);
        }

        /// <summary>
        /// Offers a single filter and uses fileExt as the default extension; CheckFileExists is off
        /// so that a new file name can be typed.
        /// </summary>
        public static ShowDialogResult ShowSaveFileDialog(string fileExt, string fileDesc, string filename = "",
            string initDir = "")
        {
            if (!Directory.Exists(initDir))
                initDir = "";
            var dlg = new Microsoft.Win32.SaveFileDialog()
            {
                AddExtension = true,
                CheckFileExists = false,
                InitialDirectory = initDir,
                DefaultExt = fileExt,
                FileName = filename,
                Filter = string.Format("{0}|{1}", fileDesc, fileExt)
            };

            bool result = dlg.ShowDialog().Value;
            return new ShowDialogResult(dlg.FileName, dlg.FileNames, result);
        }

        /// <summary>
        /// Picks a folder through the Ookii Vista-style dialog; a null dialog result counts as
        /// false, and Paths in the returned result stays null.
        /// </summary>
        public static ShowDialogResult ShowFolderBrowserDialog(string description = "", string initialDir = "")
        {
            if (!Directory.Exists(initialDir))
                initialDir = "";
            var dlg = new VistaFolderBrowserDialog()
            {
                Description = description,
                SelectedPath = initialDir
            };

            bool result = dlg.ShowDialog() ?? false;
            return new ShowDialogResult(dlg.SelectedPath, null, result);
        }

        /// <summary>
        /// Looks for java.exe in three steps and returns the first hit. It checks the runtime key
        /// in the 32-bit registry view of HKLM, then the development kit key, then every PATH entry
        /// whose text contains java in any case. An error in a step is only logged at debug level;
        /// if nothing is found, an error is logged and an empty string is returned.
        /// </summary>
        public static string GetJavaInstallationPath()
        {
            try
            {
                string sKey = @"SOFTWARE\JavaSoft\Java Runtime Environment";
                var rk =
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                        .OpenSubKey(sKey);
                if (rk != null)
                {
                    string currentVersion = rk.GetValue("CurrentVersion").ToString();
                    string[] versions = rk.GetSubKeyNames();
                    // A subkey whose name starts with the CurrentVersion value must exist, but the
                    // key then opened is the one named exactly by CurrentVersion. For example,
                    // CurrentVersion X with subkeys X and X.1 opens X.
                    string version = versions.FirstOrDefault(k => k.StartsWith(currentVersion));
                    if (!string.IsNullOrEmpty(version))
                    {
                        using (RegistryKey key = rk.OpenSubKey(currentVersion))
                        {
                            if (key != null)
                                return Path.Combine(key.GetValue("JavaHome").ToString(), "bin\\java.exe");
                        }
                    }
                }

                // Same lookup as above against the development kit key; it is reached when the
                // runtime key is absent or yields no path.
                sKey = @"SOFTWARE\JavaSoft\Java Development Kit";
                rk =
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                        .OpenSubKey(sKey);
                if (rk != null)
                {
                    string currentVersion = rk.GetValue("CurrentVersion").ToString();
                    string[] versions = rk.GetSubKeyNames();
                    string version = versions.FirstOrDefault(k => k.StartsWith(currentVersion));
                    if (!string.IsNullOrEmpty(version))
                    {
                        using (RegistryKey key = rk.OpenSubKey(currentVersion))
                        {
                            if (key != null)
                                return Path.Combine(key.GetValue("JavaHome").ToString(), "bin\\java.exe");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug("Error while trying to get java path from registry. Exception: " + ex.Message);
            }

            try
            {
                string path = Environment.GetEnvironmentVariable("path");
                if (path != null)
                {
                    // PATH is split on semicolons with empty entries dropped; only folders whose
                    // text contains java are probed for java.exe, in PATH order.
                    string[] paths = path.Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string curFile in paths)
                    {
                        if (curFile.ToLower().Contains("java"))
                        {
                            string candidate = Path.Combine(curFile, "java.exe");
                            if (File.Exists(candidate))
                                return candidate;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug("Error while trying to get java path from PATH variable. Exception: " + ex.Message);
            }

            Logger.LogError(
                "Can't find java binary automatically! Please specify the right path in the DALSAFEN settings on your own.");
            return "";
        }

        /// <summary>
        /// Returns the part of absoluteFilePath below mainDirPath, or absoluteFilePath unchanged
        /// when it does not lie under that folder. Both paths are trimmed of leading and trailing
        /// separators, split into segments and compared segment by segment, ignoring case.
        /// </summary>
        public static string GetRelativePath(string mainDirPath, string absoluteFilePath)
        {
            string[] firstPathParts = mainDirPath.Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            string[] secondPathParts = absoluteFilePath.Trim(Path.DirectorySeparatorChar)
                .Split(Path.DirectorySeparatorChar);

            int sameCounter = 0;
            for (int i = 0; i < Math.Min(firstPathParts.Length, secondPathParts.Length); i++)
            {
                if (!firstPathParts[i].ToLower().Equals(secondPathParts[i].ToLower()))
                {
                    break;
                }
                sameCounter++;
            }

            // Every segment of the base must match. For example, base C:\Data\Proj and file
            // C:\Data\Proj\img\a.png match in 3 segments, equal to the base's 3, giving img\a.png.
            // C:\Data\Other\a.png stops at 2 and is returned as given.
            if (sameCounter != firstPathParts.Length)
            {
                return absoluteFilePath;
            }

            // If the file path equals the base path, the loop does not run and the result is an
            // empty string.
            string newPath = string.Empty;
            for (int i = sameCounter; i < secondPathParts.Length; i++)
            {
                newPath += secondPathParts[i];
                if (i < secondPathParts.Length - 1)
                    newPath += Path.DirectorySeparatorChar;
            }
            return newPath;
        }

        /// <summary>
        /// Hashes the whole file after reading it into memory; a missing file or any read or hash
        /// error gives an empty string rather than an exception.
        /// </summary>
        public static string GetMD5FileHash(string path)
        {
            if (!File.Exists(path))
                return string.Empty;
            try
            {
                byte[] data = File.ReadAllBytes(path);
                return GetMD5Hash(data);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Encodes the text with Encoding.Default before hashing; null or empty text gives an empty
        /// string rather than the hash of no bytes.
        /// </summary>
        public static string GetMD5Hash(string TextToHash)
        {
            if (string.IsNullOrEmpty(TextToHash))
                return string.Empty;

            return GetMD5Hash(Encoding.Default.GetBytes(TextToHash));
        }

        /// <summary>
        /// Returns the 16-byte digest as uppercase hex pairs joined by hyphens, 47 characters in
        /// all; null or empty input gives an empty string.
        /// </summary>
        public static string GetMD5Hash(byte[] bytesToHash)
        {
            if (bytesToHash == null || bytesToHash.Length == 0)
                return string.Empty;

            MD5 md5 = new MD5CryptoServiceProvider();

            byte[] result = md5.ComputeHash(bytesToHash);

            return BitConverter.ToString(result);
        }

        /// <summary>
        /// Takes the MD5 of a fresh GUID, drops the hyphens to leave 32 hex characters and keeps
        /// the first length of them. So length must be between 0 and 32, or Substring throws.
        /// </summary>
        public static string GetRandomName(int length = 6)
        {
            var str = Guid.NewGuid().ToString();
            var hash = GetMD5Hash(str).Replace("-", "");
            return hash.Substring(0, length);
        }

        /// <summary>
        /// Only builds a path under the user's temp folder; no folder is created here.
        /// </summary>
        public static string GetRandomTmpFolder(int length = 6)
        {
            return Path.Combine(Path.GetTempPath(), GetRandomName(length));
        }

        public static string GetTmpFile(string fileName, int length = 6)
        {
            return Path.Combine(GetRandomTmpFolder(length), fileName);
        }

        /// <summary>
        /// The file name part is always six characters plus the extension; length sets only the
        /// name of the random folder that holds it.
        /// </summary>
        public static string GetRandomTmpFile(int length = 6, string extension = ".tmp")
        {
            return GetTmpFile(GetRandomName(6) + extension, length);
        }
    }

    /// <summary>
    /// Carries a dialog outcome: Result is the dialog's bool result, Path the single chosen file or
    /// folder, and Paths the full selection, left null when no list is given.
    /// </summary>
    public class ShowDialogResult
    {
        public ShowDialogResult(string file, IEnumerable<string> files, bool result)
        {
            Result = result;
            Path = file;
            if (files != null)
                Paths = files.ToList();
        }

        public bool Result { get; private set; }
        public string Path { get; private set; }
        public List<string> Paths { get; private set; }
    }
}
