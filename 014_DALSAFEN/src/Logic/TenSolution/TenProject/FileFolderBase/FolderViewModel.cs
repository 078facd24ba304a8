/*
 * Represents a folder in a project's file tree and builds the tree below it from disk. Initialize
 * recursively adds a FolderViewModel for each subfolder, then a file view model for each file,
 * chosen by HandleFileByExtension. GetFileViewModelFromPath walks this tree one path segment at a
 * time by Name. DeleteFileFolderViewModel searches the tree depth-first and deletes the matching
 * item from disk before removing it from the tree. DisposeObject releases every child and leaves
 * FileFolderContents null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppSettings;
using LogFramework;
using DALSAFEN.Logic;
using DALSAFEN.Windows.Documents.GenericText;
using DALSAFEN.Windows.Documents.Java;
using DALSAFEN.Windows.Documents.M10;
using DALSAFEN.Windows.Documents.Png;
using DALSAFEN.Windows.Documents.Smali;
using DALSAFEN.Windows.Documents.Unsupported;
using DALSAFEN.Windows.Documents.XML;
using DALSAFEN.Windows.MainWindow.ViewModel;
using Utilities;

namespace DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase
{
    public class FolderViewModel : FileFolderViewModel
    {
        /// <summary>
        /// Names of direct subfolders to skip. The child folders created in Initialize get no list,
        /// so it applies only at this level.
        /// </summary>
        private readonly List<String> SubFoldersToIgnore;
        private MTObservableCollection<FileFolderViewModel> _FileFolderContents;


        public FolderViewModel(MainViewModel mainViewModel, String path, TenProjectViewModel parentProject, List<String> subfoldersToIgnore = null)
            : base(mainViewModel, path, parentProject)
        {
            FileFolderContents = new MTObservableCollection<FileFolderViewModel>();
            SubFoldersToIgnore = subfoldersToIgnore;
        }

        #region Properties

        /// <summary>
        /// Setting it raises a change notification for bindings.
        /// </summary>
        public MTObservableCollection<FileFolderViewModel> FileFolderContents
        {
            get { return _FileFolderContents; }
            set
            {
                _FileFolderContents = value;
                PropertyChange("FileFolderContents");
            }
        }

        #endregion Properties

        #region Overrides

        public override void Initialize()
        {
            // The extension is removed from the shown folder name too, so "values.en" is shown as
            // "values"; Name keeps the whole name that GetFileViewModelFromPath matches.
            Name = System.IO.Path.GetFileName(Path);
            DisplayText = System.IO.Path.GetFileNameWithoutExtension(Path);

            // A missing directory is logged and leaves the folder empty, after its names have been
            // set.
            if (!Directory.Exists(Path))
            {
                Logger.LogError("Trying to initialize a non existing path! Path: " + Path);
                return;
            }

            // Folders are added before files, so they come first in FileFolderContents.
            foreach (var directory in Directory.EnumerateDirectories(Path))
            {
                var directoryName = System.IO.Path.GetFileName(directory);
                // Contains compares whole folder names with exact, case-sensitive string equality.
                if (SubFoldersToIgnore != null && SubFoldersToIgnore.Contains(directoryName)) continue;

                var fvm = new FolderViewModel(MainViewModel, directory, ParentProject);
                fvm.Initialize();
                FileFolderContents.Add(fvm);
            }

            foreach (var file in Directory.EnumerateFiles(Path))
            {
                var fvm = HandleFileByExtension(file, MainViewModel, ParentProject);
                if (fvm == null) continue;

                fvm.Initialize();

                FileFolderContents.Add(fvm);
            }
        }

        #endregion Overrides

        /// <summary>
        /// The extension is lowercased first, so Image.PNG matches .png, and .jpg files also get a
        /// PngFileViewModel. Anything not in the built-in list is checked against the user's custom
        /// text extensions and otherwise gets an UnsupportedFileViewModel, so null is never
        /// returned.
        /// </summary>
        public static FileViewModel HandleFileByExtension(String file, MainViewModel mainViewModel, TenProjectViewModel parent) {
            var ext = System.IO.Path.GetExtension(file).ToLower();
            switch (ext) {
                case ".x10":
                    return new M10FileViewModel(mainViewModel, file, parent);

                case ".smali":
                    return new SmaliFileViewModel(mainViewModel, file, parent);

                case ".xml":
                    return new XmlFileViewModel(mainViewModel, file, parent);

                case ".java":
                    return new JavaFileViewModel(mainViewModel, file, parent);

                case ".jpg":
                case ".png":
                    return new PngFileViewModel(mainViewModel, file, parent);

                case ".txt":
                case ".ini":
                case ".php":
                case ".html":
                case ".htm":
                case ".css":
                case ".csv":
                case ".xhtml":
                case ".xht":
                case ".xslt":
                case ".xsl":
                case ".js":
                case ".lua":
                case ".py":
                case ".cgi":
                case ".pl":
                case ".sf":
                case ".mf":
                case ".rsa":
                case ".prop":
                case ".rc":
                case ".sh":
                case ".fstab":
                case ".yml":
                    return new GenericTextViewModel(mainViewModel, file, parent);
            }

            // The setting is a semicolon-separated list, and a leading dot is added where it is
            // missing, so 'log;.cfg' gives .log and .cfg.
            var extensions = UISettings.Instance.CustomTextExtensions.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            var customExtensions = extensions.Select(s => { if (!s.StartsWith(".")) { s = "." + s; } return s; });
            if (customExtensions.Contains<string>(ext)) {
                return new GenericTextViewModel(mainViewModel, file, parent);
            }

            // Unknown file type
            return new UnsupportedFileViewModel(mainViewModel, file, parent);
        }

        /// <summary>
        /// The separator is '/' if the path contains one, otherwise '\\'. Example: for
        /// 'smali/com/Foo.smali' this folder finds child folder 'smali' and passes it
        /// 'com/Foo.smali', which passes 'Foo.smali' to 'com', where it is matched against a file's
        /// Name. A missing segment or an empty path returns null.
        /// </summary>
        public FileViewModel GetFileViewModelFromPath(String classPath)
        {
            var splitter = classPath.Contains("/") ? '/' : '\\';

            var split = classPath.Split(new[] {splitter}, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length < 1) return null;

            var first = split.First();

            // We have found our file!
            if (split.Length == 1) return FileFolderContents.FirstOrDefault(f => f is FileViewModel && f.Name == first) as FileViewModel;

            // We have found our folder
            var vm = FileFolderContents.FirstOrDefault(f => f is FolderViewModel && f.Name == first) as FolderViewModel;
            if (vm == null) return null;

            var newPath = classPath.Substring(classPath.IndexOf(splitter) + 1);
            return vm.GetFileViewModelFromPath(newPath);
        }

        public bool DeleteFileFolderViewModel(FileFolderViewModel item)
        {
            if (FileFolderContents.Contains(item))
            {
                try
                {
                    if (item is FileViewModel)
                    {
                        File.Delete(item.Path);
                    }
                    else if (item is FolderViewModel)
                    {
                        Directory.Delete(item.Path, true);
                    }

                    // Removal from the tree happens only after the disk delete has succeeded. On
                    // an exception the item stays listed and false is returned.
                    FileFolderContents.RemoveAt(FileFolderContents.IndexOf(item));
                    item.DisposeObject();

                    return true;
                }
                catch (Exception e) {
                    Logger.LogError("Error while deleting file, exception: " + e.Message);
                    return false;
                }
            }

            // The item is not a direct child, so each subfolder is asked in turn. Any stops at the
            // first folder that reports a delete, so the search ends there.
            var match = FileFolderContents.Where(f => f is FolderViewModel).Cast<FolderViewModel>()
                            .Where(folder => folder.DeleteFileFolderViewModel(item)).Any();

            return match;
        }

        /// <summary>
        /// Children are disposed first. FileFolderContents is then null, so the other members that
        /// read it must not be used afterwards.
        /// </summary>
        public override void DisposeObject()
        {
            foreach (var item in FileFolderContents)
            {
                item.DisposeObject();
            } FileFolderContents = null;
            base.DisposeObject();
        }
    }
}
