/*
 * Keeps four lists of solution files for the main window: the recent files, read from and written
 * back to PathSettings.RecentFiles; the recent places derived from them; and the .tensln files
 * found in the default and custom projects folders. Initialize must run before the lists are used.
 * It fills RecentFiles before UpdateRecentPlaces, because the places are built from that list.
 * AddRecentFile, RemoveRecentFile and SetFixed each save straight away through SaveSettings. Fixed
 * files are kept as one block at the front of RecentFiles, and InsertSorted relies on that.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using AppSettings;
using LogFramework;
using Utilities;
using DALSAFEN.Logic.Base;

namespace DALSAFEN.Windows.MainWindow.ViewModel
{
    /// <summary>
    /// Recently opened solutions (fixed ones first), their folders, and the solutions found in the
    /// default and the custom projects folder. The recent files are stored in
    /// PathSettings.RecentFiles as "path|fixed".
    /// </summary>
    public class RecentFilesViewModel : MainBaseViewModel
    {
        /// <summary>
        /// Only AddRecentFile applies this limit, and only to unfixed files. Fixed files are never
        /// dropped, so with more than 15 fixed files the list stays longer.
        /// </summary>
        private const int MaxRecentFiles = 15;

        /// <summary>
        /// All fixed files come before the unfixed ones, and each block starts with the entry most
        /// recently added or fixed.
        /// </summary>
        public ThreadSafeObservableCollection<RecentFileViewModel> RecentFiles { get; private set; }
        /// <summary>
        /// Only UpdateRecentPlaces rebuilds this list. RemoveRecentPlace removes from this list
        /// alone, so a removed place comes back on the next rebuild.
        /// </summary>
        public ThreadSafeObservableCollection<RecentPlaceViewModel> RecentPlaces { get; private set; }
        public ThreadSafeObservableCollection<RecentFileViewModel> DefaultFolderFiles { get; private set; }
        public ThreadSafeObservableCollection<RecentFileViewModel> CustomFolderFiles { get; private set; }

        /// <summary>
        /// Folder that new solutions go to when no custom projects folder is set: "Projects" beside
        /// the settings folder (NewProjectWindow.LoadDefaultValues).
        /// </summary>
        public static string DefaultProjectsFolder
        {
            // Example: a settings folder "C:\Data\Settings" gives "C:\Data" from GetDirectoryName,
            // so the result is "C:\Data\Projects".
            get { return Path.Combine(Path.GetDirectoryName(SettingsManager.SettingsFolder), "Projects"); }
        }

        public RecentFilesViewModel(MainViewModel mainViewModel) : base(mainViewModel)
        {
            RecentFiles = new ThreadSafeObservableCollection<RecentFileViewModel>();
            RecentPlaces = new ThreadSafeObservableCollection<RecentPlaceViewModel>();
            DefaultFolderFiles = new ThreadSafeObservableCollection<RecentFileViewModel>();
            CustomFolderFiles = new ThreadSafeObservableCollection<RecentFileViewModel>();
        }

        public override void Initialize()
        {
            // A null setting counts as no recent files.
            StringCollection recentFiles = PathSettings.Instance.RecentFiles ?? new StringCollection();
            foreach (string entry in recentFiles)
            {
                // Entries look like "C:\p\App.tensln|True". A path that itself holds '|' splits
                // into more than two parts and is skipped like any broken entry. bool.TryParse
                // accepts the "True"/"False" that SaveSettings writes.
                string[] split = entry.Split('|');
                bool isFixed;
                if (split.Length != 2 || !bool.TryParse(split[1], out isFixed))
                {
                    Logger.LogWarning("Found broken recent file setting: " + entry);
                    continue;
                }

                // A path stored twice keeps only its first entry and that entry's fixed flag. The
                // comparison is ordinal, so two paths that differ only in case are both kept.
                if (RecentFiles.All(r => r.FilePath != split[0]))
                    RecentFiles.Add(new RecentFileViewModel(split[0], isFixed));
            }
            UpdateRecentPlaces();

            // The default folder is always scanned. The custom one is scanned only when
            // AutoScanCustomProjectPath is set; otherwise CustomFolderFiles stays empty until
            // ReloadCustomFiles is called.
            ReloadDefaultFiles();
            if (PathSettings.Instance.AutoScanCustomProjectPath)
                ReloadCustomFiles();
        }

        public override void SaveSettings()
        {
            var files = new StringCollection();
            foreach (RecentFileViewModel file in RecentFiles)
            {
                // The order is kept, so the fixed block is still in front after Initialize reads
                // the list back.
                files.Add(string.Format("{0}|{1}", file.FilePath, file.IsFixed));
            }
            PathSettings.Instance.RecentFiles = files;
        }

        #region Recent files

        /// <summary>
        /// Moves the file to the top of the unfixed files, or of the fixed ones when it is fixed.
        /// </summary>
        public void AddRecentFile(string path)
        {
            RecentFileViewModel existing = RecentFiles.FirstOrDefault(r => r.FilePath == path);
            // A file already in the list keeps its fixed flag, and a new one starts unfixed.
            // Removing the old entry first stops the path from appearing twice.
            bool isFixed = existing != null && existing.IsFixed;
            if (existing != null)
                RecentFiles.Remove(existing);

            // Example: with [F1, F2, U1], a new unfixed file goes to index 2, giving [F1, F2, new,
            // U1]; a fixed one goes to index 0.
            InsertSorted(new RecentFileViewModel(path, isFixed));

            // The oldest unfixed files are dropped.
            while (RecentFiles.Count > MaxRecentFiles && RecentFiles.Last().IsFixed == false)
            {
                RecentFiles.RemoveAt(RecentFiles.Count - 1);
            }

            UpdateRecentPlaces();
            SaveSettings();
        }

        public void RemoveRecentFile(RecentFileViewModel file)
        {
            if (file == null)
                return;

            RecentFiles.Remove(file);
            SaveSettings();
        }

        public void FixRecentFile(RecentFileViewModel file)
        {
            SetFixed(file, true);
        }

        public void UnfixRecentFile(RecentFileViewModel file)
        {
            SetFixed(file, false);
        }

        private void SetFixed(RecentFileViewModel file, bool isFixed)
        {
            // Removing the file before changing its flag keeps it out of InsertSorted's count of
            // fixed files. Unfixing then puts it first among the unfixed files, and fixing puts it
            // at index 0.
            RecentFiles.Remove(file);
            file.IsFixed = isFixed;
            InsertSorted(file);
            SaveSettings();
        }

        private void InsertSorted(RecentFileViewModel file)
        {
            // The number of fixed files equals the index of the first unfixed file only while the
            // fixed files form one block at the front, which every insertion here keeps.
            int index = file.IsFixed ? 0 : RecentFiles.Count(r => r.IsFixed);
            RecentFiles.Insert(index, file);
        }

        #endregion

        #region Recent places

        public void RemoveRecentPlace(RecentPlaceViewModel place)
        {
            if (place == null)
                return;

            RecentPlaces.Remove(place);
        }

        /// <summary>
        /// The places are the folders of the recent files, in the same order.
        /// </summary>
        private void UpdateRecentPlaces()
        {
            RecentPlaces.Clear();
            // Distinct drops repeated folders, so two recent files in one folder give a single
            // place.
            foreach (string folder in RecentFiles.Select(r => Path.GetDirectoryName(r.FilePath)).Distinct())
            {
                RecentPlaces.Add(new RecentPlaceViewModel(folder));
            }
        }

        #endregion

        #region Projects folders

        public void ReloadDefaultFiles()
        {
            LoadSolutionsOfFolder(DefaultProjectsFolder, DefaultFolderFiles);
        }

        public void ReloadCustomFiles()
        {
            LoadSolutionsOfFolder(PathSettings.Instance.CustomProjectPath, CustomFolderFiles);
        }

        /// <summary>
        /// Solutions lie one level down, as folder\name\name.tensln.
        /// </summary>
        private static void LoadSolutionsOfFolder(string folder, ThreadSafeObservableCollection<RecentFileViewModel> files)
        {
            // A missing or unset folder gives an empty list. A scan that fails part way keeps the
            // solutions found before the failure.
            files.Clear();
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return;

            try
            {
                // Top-level .tensln files come first, then those one folder down.
                // "Projects\App\App.tensln" is found, but "Projects\App\sub\x.tensln" is not.
                // Enumeration is lazy, so access errors are raised inside the foreach, which the
                // try also covers.
                var solutions = Directory.EnumerateFiles(folder, "*.tensln")
                    .Concat(Directory.EnumerateDirectories(folder).SelectMany(d => Directory.EnumerateFiles(d, "*.tensln")));
                foreach (string solution in solutions)
                {
                    files.Add(new RecentFileViewModel(solution, false));
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Can't scan projects folder: " + folder + ", exception: " + ex.Message);
            }
        }

        #endregion
    }

    /// <summary>
    /// A solution file in the recent lists.
    /// </summary>
    public class RecentFileViewModel : BaseINCPViewModel
    {
        private bool _IsFixed;

        public string FilePath { get; private set; }

        public string FileName
        {
            // Example: "C:\p\App\App.tensln" gives "App".
            get { return Path.GetFileNameWithoutExtension(FilePath); }
        }

        public bool IsFixed
        {
            get { return _IsFixed; }
            set
            {
                _IsFixed = value;
                // The constructor sets the field directly and raises nothing; only later changes,
                // such as those from SetFixed, notify bound views.
                PropertyChange("IsFixed");
            }
        }

        public RecentFileViewModel(string filePath, bool isFixed)
        {
            FilePath = filePath;
            _IsFixed = isFixed;
        }

        public override void DisposeObject()
        {
        }
    }

    /// <summary>
    /// A folder in the recent places list.
    /// </summary>
    public class RecentPlaceViewModel
    {
        public string CompletePath { get; private set; }

        public string Name
        {
            // This is the last segment of the folder path. For a drive root such as "C:\",
            // Path.GetFileName returns an empty string.
            get { return Path.GetFileName(CompletePath); }
        }

        public RecentPlaceViewModel(string completePath)
        {
            CompletePath = completePath;
        }
    }
}
