#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AppSettings;
using Ionic.Zip;
using DALSAFEN.Logic.Base;
using DALSAFEN.Logic.Misc;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;
using DALSAFEN.Windows.Backup;
using DALSAFEN.Windows.Documents.Base;
using DALSAFEN.Windows.GlobalSettings.SettingsPanes;
using DALSAFEN.Windows.MainWindow.ViewModel;
using LogFramework;
using Ookii.Dialogs.Wpf;
using TaskFramework;
using ToolWrapper;
using Utilities;

#endregion

namespace DALSAFEN.Logic.TenSolution.TenProject
{
    #region

    #endregion

    public abstract class TenProjectViewModel : MainBaseViewModel
    {
        #region Members
        private APILevel _APILevel;
        private ThreadSafeObservableCollection<BackupViewModel> _Backups;
        private string _BinaryName;
        private string _CustomSignCert;
        private string _CustomSignKey;
        private FileFolderBase.FolderViewModel _DataFolderContents;
        private string _DisplayText;
        private string _ProjectName;
        private string _ProjectPath;
        private string _PushPath;
        private TenProjectSignType _SignType;
        private bool _UseSign;
        private bool _UseSmaliDebugOutput;
        private bool _UseZipalign;

        private readonly List<MarkedLineReference> MarkedLines;

        private readonly List<OpenDocumentReference> DocumentsToOpen;
        #endregion

        #region Properties

        /// <summary>
        ///     Bindable FileItems for DataFolder
        /// </summary>
        public FileFolderBase.FolderViewModel DataFolderContents
        {
            get { return _DataFolderContents; }
            private set
            {
                _DataFolderContents = value;
                PropertyChange("DataFolderContents");
            }
        }

        /// <summary>
        ///     Returns whether project has any files to display in FileManager. If not display text will be displayed. Used to
        ///     show information text in FileManager TreeView
        /// </summary>
        protected bool HasContents
        {
            get 
            { 
                return DataFolderContents != null && DataFolderContents.FileFolderContents.Count > 0; 
            }
        }

        /// <summary>
        ///     Gets / Sets Display Text. Do not use for any logic, this is only intended for Text Display in FileManager
        /// </summary>
        public string DisplayText
        {
            get { return _DisplayText; }
            private set
            {
                _DisplayText = value;
                PropertyChange("DisplayText");
            }
        }

        /// <summary>
        ///     Gets / Sets project path (Project file)
        /// </summary>
        public string ProjectPath
        {
            get { return _ProjectPath; }
            private set
            {
                _ProjectPath = value;
                PropertyChange("ProjectPath");
            }
        }

        /// <summary>
        ///     Project Name (Same as in Explorer)
        /// </summary>
        [Browsable(false)]
        public string ProjectName
        {
            get { return _ProjectName; }
            set
            {
                _ProjectName = value;
                PropertyChange("ProjectName");
            }
        }

        /// <summary>
        ///     Path to push Project to via ADB Push after successfully building
        /// </summary>
        public string PushPath
        {
            get { return _PushPath; }
            set
            {
                _PushPath = value;
                PropertyChange("PushPath");
            }
        }

        /// <summary>
        ///     The filename of compiled binary i.e. framework.jar
        /// </summary>
        public string BinaryName
        {
            get { return _BinaryName; }
            set
            {
                _BinaryName = value;
                PropertyChange("BinaryName");
            }
        }

        /// <summary>
        ///     List of project backups
        /// </summary>
        public ThreadSafeObservableCollection<BackupViewModel> Backups
        {
            get { return _Backups; }
            private set
            {
                _Backups = value;
                PropertyChange("Backups");
            }
        }

        /// <summary>
        ///     Whether to sign after compiling project or not
        /// </summary>
        public bool UseSign
        {
            get { return _UseSign; }
            set
            {
                _UseSign = value;
                PropertyChange("UseSign");
            }
        }

        /// <summary>
        /// Whether to zipalign apks after signing or not
        /// </summary>
        public bool UseZipalign
        {
            get { return _UseZipalign; }
            set
            {
                _UseZipalign = value;
                PropertyChange("UseZipalign");
            }
        }

        /// <summary>
        ///     Gets / Sets used sign type
        /// </summary>
        public TenProjectSignType SignType
        {
            get { return _SignType; }
            set
            {
                _SignType = value;
                PropertyChange("SignType");
            }
        }

        /// <summary>
        ///     Gets / Sets custom sign key
        /// </summary>
        public string CustomSignKey
        {
            get { return _CustomSignKey; }
            set
            {
                _CustomSignKey = value;
                PropertyChange("CustomSignKey");
            }
        }

        /// <summary>
        ///     Gets / Sets custom sign cert
        /// </summary>
        public string CustomSignCert
        {
            get { return _CustomSignCert; }
            set
            {
                _CustomSignCert = value;
                PropertyChange("CustomSignCert");
            }
        }

        /// <summary>
        ///     Gets / Sets which api level is used
        /// </summary>
        public APILevel APILevel
        {
            get { return _APILevel; }
            set
            {
                _APILevel = value;
                PropertyChange("APILevel");
            }
        }

        /// <summary>
        /// Gets / Sets whether DALSAFEN displays the smali debug output. If disabled the smali debug info is skipped.
        /// </summary>
        public bool UseSmaliDebugOutput
        {
            get { return _UseSmaliDebugOutput; }
            set
            {
                _UseSmaliDebugOutput = value;
                PropertyChange("UseSmaliDebugOutput");
            }
        }

        /// <summary>
        ///     Absolute path of Data folder
        /// </summary>
        public string DataPath { get; protected set; }

        /// <summary>
        ///     Absolute path of Bin folder
        /// </summary>
        public string BinaryPath { get; private set; }

        /// <summary>
        ///     Absolute path of Backup folder
        /// </summary>
        public string BackupPath { get; private set; }

        /// <summary>
        ///     Absolute path of misc folder. Used for tooling stuff like the Smali Debugger
        /// </summary>
        protected string MiscPath { get; private set; }

        /// <summary>
        ///     Which type this project is
        /// </summary>
        public TenProjectType ProjectType { get; private set; }

        /// <summary>
        ///     Whether project is loaded or not
        /// </summary>
        public bool IsProjectLoaded { get; protected set; }

        /// <summary>
        ///     Whether projects data folder has changed or not. This is used to recompile the project before pushing when unsaved
        ///     data is present
        /// </summary>
        private bool HasChangedContents { get; set; }

        /// <summary>
        ///     Used to keeo track of import events. It gets reset when new files are imported
        /// </summary>
        protected bool HasSuccessfulImport { get; private set; }

        /// <summary>
        ///     The SettingsPane used for project settings for the specific project type
        /// </summary>
        public BaseSettingsPane SettingsPane { get; protected set; }
        #endregion

        #region Constructor

        /// <summary>
        ///     Overloaded constructor
        /// </summary>
        /// <param name="mainViewModel">Reference to Main ViewModel</param>
        /// <param name="path">Path to project</param>
        /// <param name="type">Project type</param>
        protected TenProjectViewModel(MainViewModel mainViewModel, string path, TenProjectType type)
            : base(mainViewModel)
        {
            ProjectPath = path;
            ProjectType = type;

            Backups = new ThreadSafeObservableCollection<BackupViewModel>();
            MarkedLines = new List<MarkedLineReference>();

            DocumentsToOpen = new List<OpenDocumentReference>();

            string projectFolderPath = Path.GetDirectoryName(path);

            DataPath = Path.Combine(projectFolderPath, "Data");
            BackupPath = Path.Combine(projectFolderPath, "Backup");
            BinaryPath = Path.Combine(projectFolderPath, "Binary");
            MiscPath = Path.Combine(projectFolderPath, "Misc");

            Directory.CreateDirectory(DataPath);
            Directory.CreateDirectory(BackupPath);
            Directory.CreateDirectory(BinaryPath);
            Directory.CreateDirectory(MiscPath);

            IsProjectLoaded = false;
        }
        #endregion

        #region Abstract
        /// <summary>
        ///     Get default settings of a project. This can be overwritten by derived types
        /// </summary>
        /// <returns>XmlSettingsObject containing default settings</returns>
        protected abstract XmlSettingsObject GetDefaultSettings();

        /// <summary>
        ///     Checks project for needed settings and tries to fix that
        /// </summary>
        public abstract void CheckProjectSettings();

        /// <summary>
        ///     Build binary and return result
        /// </summary>
        /// <param name="binaryPath">Binary Path</param>
        /// <returns>Result</returns>
        protected abstract bool BuildBinary(string binaryPath);

        /// <summary>
        ///     Imports files for a project
        /// </summary>
        /// <param name="binaryPath">Path to file to import</param>
        /// <returns>Result</returns>
        protected abstract Task<bool> ImportFilesAsync(string binaryPath);
        #endregion

        ///<summary>
        ///     Loads projects data folder and calls DataFolder Initialize
        ///</summary> 
        protected async void LoadProjectFilesAsync()
        {
            //Close all documents of this project
            MainViewModel.Workspace.CloseAllDocumentsWithSpecificParent(this);

            //Dispose old data folder contents (When project gets reloaded)
            if (DataFolderContents != null)
            {
                DataFolderContents.DisposeObject();
                DataFolderContents = null;
            }

            //Run on other thread ...
            await Task.Run(delegate
            {
                //Register for UsingDocument events
                MainViewModel.Workspace.RegisterLoadingProject(this);

                //Load Backups
                LoadBackups();

                //Load Folder Contents. Exclude build folder from being displayed
                FolderViewModel viewModel = new FolderViewModel(MainViewModel, DataPath, this, new List<string> { "build" });
                viewModel.Initialize();

                //Java sources generated to Misc\JavaSrc are listed as a folder after the data
                string javaSourcePath = Path.Combine(MiscPath, "JavaSrc");
                if (Directory.Exists(javaSourcePath))
                {
                    FolderViewModel javaSources = new FolderViewModel(MainViewModel, javaSourcePath, this);
                    javaSources.Initialize();
                    viewModel.FileFolderContents.Add(javaSources);
                }

                //Assign to bindable Property
                DataFolderContents = viewModel;

                //Let project view model do additional analyzing. Can be overwritten for own tasks
                AnalyzeAdditionalData();

                //Reopen documents that were open when the project was saved
                LoadOpenDocuments();

                //Unregister from workspace event --> Loading done
                MainViewModel.Workspace.UnregisterLoadingProject(this);
            });

            //Reset flag that indicates whether data folder has pendingChanges that need to be recompiled before pushing
            HasChangedContents = false;
        }

        /// <summary>
        ///     Loads all open documents from project and opens them
        /// </summary>
        private async void LoadOpenDocuments()
        {
            foreach (OpenDocumentReference reference in DocumentsToOpen)
            {
                // Stored paths are relative to DataPath; files that are no longer there after a
                // reimport are skipped with a warning.
                var fileViewModel = DataFolderContents.GetFileViewModelFromPath(reference.Path);

                if (fileViewModel == null)
                {
                    Logger.LogWarning(string.Format("Project '{0}' does not contain file: '{1}'", ProjectName, reference.Path));
                    continue;
                }

                // Opening a document touches UI objects, so it is marshalled to the UI thread,
                // while this loop runs on the loading worker.
                await ThreadHelper.ExecuteInUIContext(async delegate
                {
                    //Load document in UI thread
                    BaseDocument document = await MainViewModel.Workspace.OpenSolutionItem(fileViewModel);

                    //Jump to correct position
                    if (document.HasTextEditor())
                    {
                        document.JumpToVerticalOffset(reference.VerticalOffset);
                    }
                });
            }

            // Cleared so a later reload does not reopen the documents restored from the project
            // file a second time.
            DocumentsToOpen.Clear();
        }

        /// <summary>
        ///     Deletes content of Data folder. Used to prepare for unpacking files
        /// </summary>
        private async Task DeleteOldFilesAsync()
        {
            Logger.LogDebug("Deleting old project files");

            //Run on other thread
            await Task.Run(delegate
            {
                // The task reports failure only if enumerating DataPath throws; a failed delete of
                // a single entry is logged and the cleanup continues.
                AsyncTask task = TaskManager.StartTask("Cleaning old files");
                task.Message = "Deleting old project files";

                try
                {
                    //Delete directories
                    var directories = Directory.EnumerateDirectories(DataPath);
                    foreach (var directory in directories)
                    {
                        try
                        {
                            // Recursive delete, because imported content is nested in folders.
                            Directory.Delete(directory, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(string.Format("Deleting folder failed, error: '{0}', path: '{1}'", ex.Message, directory));
                        }
                    }

                    //Delete files
                    var files = Directory.EnumerateFiles(DataPath);
                    foreach (var file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(string.Format("Deleting file failed, error: '{0}', path: '{1}'", ex.Message, file));
                        }
                    }

                    task.FinishTask();
                }
                catch (Exception exception)
                {
                    Logger.LogError("Deleting old files failed! Error: " + exception.Message);
                    task.FinishTask("Deleting old files failed!", TaskResult.Failed);
                }
            });
        }

        /// <summary>
        ///     Loads base project settings from the project file
        /// </summary>
        protected TenProjectValues LoadBaseSettings()
        {
            // Returns null on a failed load, so derived loaders must check the result before using
            // it.
            TenProjectValues loadedValues = TenProjectIOWrapper.LoadProjectFromFile(ProjectPath);

            if (loadedValues == null)
            {
                Logger.LogError("Can't load project settings, aborting loading. Path: " + ProjectPath);
                return null;
            }

            // The name always comes from the project file name, not from a stored setting, so
            // renaming the file renames the project.
            ProjectName = DisplayText = Path.GetFileNameWithoutExtension(ProjectPath);

            //Load base settings
            BinaryName = loadedValues.Settings.GetSettingString("binaryname");

            //Load derived project settings
            LoadXmlSettings(loadedValues.Settings);

            //Load import status
            HasSuccessfulImport = loadedValues.Settings.GetSettingBool("hassuccessfulimport", false);

            //Load Documents to open
            DocumentsToOpen.AddRange(loadedValues.OpenDocuments);

            //Load breakpoints
            MarkedLines.AddRange(loadedValues.MarkedLines);

            return loadedValues;
        }

        /// <summary>
        ///     Loads TenProjectViewModel derived settings from Xml setting
        /// </summary>
        /// <param name="settings">XmlSettings</param>
        public virtual void LoadXmlSettings(XmlSettingsObject settings)
        {
            PushPath = settings.GetSettingString("pushpath");
            // The default here (false) differs from the one in CreateNewProjectFile (true); this
            // one applies only when the key is missing from an existing file.
            UseZipalign = settings.GetSettingBool("usezipalign", false);
            UseSign = settings.GetSettingBool("usesign", true);
            SignType = settings.GetSettingEnum("signtype", TenProjectSignType.TestKeys);
            CustomSignCert = settings.GetSettingString("signcert");
            CustomSignKey = settings.GetSettingString("signkey");
            APILevel = settings.GetSettingEnum("apilevel", APILevel.IceCreamSandwichMR1);
            UseSmaliDebugOutput = settings.GetSettingBool("usesmalidebug", true);
        }

        /// <summary>
        ///     Creates XmlSettings object and returns for TenProjectViewModel specific settings
        /// </summary>
        /// <returns>XmlSettings Object with settings to be serialized</returns>
        public virtual XmlSettingsObject GetXmlSettings()
        {
            XmlSettingsObject settings = new XmlSettingsObject();

            settings.AddSetting("pushpath", PushPath);
            settings.AddSetting("usezipalign", UseZipalign);
            settings.AddSetting("usesign", UseSign);
            settings.AddSetting("signtype", SignType);
            settings.AddSetting("signcert", CustomSignCert);
            settings.AddSetting("signkey", CustomSignKey);
            settings.AddSetting("apilevel", APILevel);
            settings.AddSetting("usesmalidebug", UseSmaliDebugOutput);

            return settings;
        }

        /// <summary>
        ///     Saves project settings
        /// </summary>
        public override void SaveSettings()
        {
            //Get settings first
            XmlSettingsObject settings = GetXmlSettings();

            //Save base settings
            settings.AddSetting("binaryname", BinaryName);
            // Format marker written on every save.
            settings.AddSetting("version", TenProjectDefaultValues.DefaultVersionValue);
            settings.AddSetting("hassuccessfulimport", HasSuccessfulImport);

            // The two nulls are presumably for the open-document and marked-line lists, which are
            // filled below through values.OpenDocuments and values.MarkedLines, so the constructor
            // must create those lists.
            TenProjectValues values = new TenProjectValues(settings, null, null);

            //Add open documents
            var openDocs = MainViewModel.Workspace.OpenDocuments.Where(d => d.ParentProject == this);

            foreach (BaseDocument document in openDocs)
            {
                // Stored relative to DataPath so the references still resolve after the project
                // folder is moved or renamed.
                string relPath = FileSystem.GetRelativePath(DataPath, document.GetDocumentPath());
                OpenDocumentReference reference = new OpenDocumentReference(relPath, document.CurrentVerticalOffset);
                values.OpenDocuments.Add(reference);
            }

            values.MarkedLines.AddRange(MarkedLines);

            //Write project file
            TenProjectIOWrapper.SaveProjectToFile(values, ProjectPath);
        }

        /// <summary>
        ///     Imports a file into the project
        /// </summary>
        /// <param name="file">File to import</param>
        /// <param name="binaryName"> </param>
        public async void ImportFile(string file, string binaryName = "")
        {
            // Cleared before anything else so a failed or interrupted import is saved as
            // unsuccessful.
            HasSuccessfulImport = false;

            if (AppSettings.DALSAFENSettings.Instance.AutomaticBackupBeforeImport)
            {
                // This backup runs before DeleteOldFilesAsync, so it still captures the user's
                // edited Data folder.
                await BackupProjectFilesAsync("changed files (automatic backup before import)");
            }

            //Delete old stuff first
            await DeleteOldFilesAsync();

            bool result = await ImportFilesAsync(file);

            if (result)
            {
                if (AppSettings.DALSAFENSettings.Instance.AutomaticBackupAfterImport)
                {
                    //Backup again
                    await BackupProjectFilesAsync("stock files (automatic backup after import");
                }

                HasSuccessfulImport = true;
            }

            //Set Binaryname
            BinaryName = string.IsNullOrEmpty(binaryName) ? Path.GetFileName(file) : binaryName;

            //Reload project
            LoadProjectFilesAsync();

            //Save Properties
            SaveSettings();

            //Run cleanup
            await Task.Run(() => GC.Collect());
        }

        /// <summary>
        ///     Build project
        /// </summary>
        public async void BuildProject()
        {
            Logger.Log("Building project: " + ProjectName);

            //If documents of project are unsaved, ask user for cancel or proceed
            bool continueWithCompiling = MainViewModel.Workspace.CheckForUnsavedDocuments();
            if (!continueWithCompiling)
            {
                Logger.LogDebug("User cancelled compiling due to unsaved documents.");
                return;
            }

            // Without a binary name, Path.Combine would point at the Binary folder itself.
            if (string.IsNullOrEmpty(BinaryName))
            {
                Logger.LogError("No binary name specified, can't build project. Please specify a binary name in the project settings.");
                return;
            }

            if (!Directory.Exists(BinaryPath))
            {
                try
                {
                    Directory.CreateDirectory(BinaryPath);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Binary output directory is missing and creating it failed! Exception: " + ex.Message);
                    return;
                }
            }

            string binaryPath = Path.Combine(BinaryPath, BinaryName);

            bool built = await Task.Run(() => BuildBinary(binaryPath));

            //Clear flag only when the build succeeded
            if (built)
                HasChangedContents = false;

            await Task.Run(() => GC.Collect());
        }

        /// <summary>
        ///     Reloads the project files
        /// </summary>
        public void ReloadProject()
        {
            LoadProjectFilesAsync();
        }

        /// <summary>
        ///     Does reload etc. This gets called after the project is loaded. This may be overwritten by derived class to do
        ///     aditional stuff i.e. reanalyzing decompiled data
        /// </summary>
        public virtual void AnalyzeAdditionalData()
        {
            //Does nothing
        }

        /// <summary>
        /// Creates a new project file and fills it with default data
        /// </summary>
        protected void CreateNewProjectFile()
        {
            //Save base settings
            var settings = new XmlSettingsObject();
            // An empty binaryname makes BuildProject refuse to build until a name is set.
            settings.AddSetting("binaryname", "");
            settings.AddSetting("usezipalign", true);
            settings.AddSetting("usesign", true);
            settings.AddSetting("signtype", TenProjectSignType.TestKeys);
            settings.AddSetting("signcert", "");
            settings.AddSetting("signkey", "");
            settings.AddSetting("apilevel", APILevel.IceCreamSandwichMR1);
            settings.AddSetting("hassuccessfulimport", false);
            settings.AddSetting("usesmalidebug", true);

            //Get derived project defaults
            XmlSettingsObject derivedDefaultSettings = GetDefaultSettings();
            if (derivedDefaultSettings != null)
            {
                settings.AddRange(derivedDefaultSettings);
            }

            //Create new project file
            TenProjectIOWrapper.CreateNewProjectFile(ProjectPath, settings);
        }

        /// <summary>
        ///     Renames a Project. All Documents and Backups are copied to a new Directory with name newName
        /// </summary>
        /// <param name="newName">New Name</param>
        /// <returns>New Path</returns>
        public string RenameProject(string newName)
        {
            Logger.LogDebug(string.Format("Renaming project from '{0}' to '{1}'.", ProjectName, newName));

            //Rename folder and project file

            try
            {
                // Two levels up from the project file: the file sits in its own project folder,
                // and the renamed folder is created next to it in the same parent. For example,
                // Projects\Foo\Foo.ext gives Projects, and renaming to Bar gives
                // Projects\Bar\Bar.ext.
                string path = Path.GetDirectoryName(Path.GetDirectoryName(ProjectPath));

                string oldProjectFilePath = ProjectPath;
                string oldProjectFolderPath = Path.GetDirectoryName(oldProjectFilePath);
                string projectExtension = Path.GetExtension(ProjectPath);
                string oldProjectFileName = Path.GetFileName(oldProjectFilePath);

                string newProjectFolderPath = Path.Combine(path, newName);
                // The new file name takes the old project file's extension, so renaming keeps the
                // file type.
                string newProjectFilePath = Path.Combine(path, newName, newName + projectExtension);

                //Check whether directory exists already or not
                if (Directory.Exists(newProjectFolderPath))
                {
                    Logger.LogError("Target directory already exists. Can't rename project. Directory: " + newProjectFolderPath);
                    return null;
                }

                //Move directory containing project file to new location
                try
                {
                    // The whole project folder moves, including Data, Backup, Binary and Misc, and
                    // the old project file inside it keeps its old name until it is deleted below.
                    Directory.Move(oldProjectFolderPath, newProjectFolderPath);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Can't move project files to new location! Renaming project failed! Exception: " + ex.Message);
                    return null;
                }

                //Reassign vars
                ProjectName = newName;
                ProjectPath = newProjectFilePath;
                DataPath = Path.Combine(newProjectFolderPath, "Data");
                BackupPath = Path.Combine(newProjectFolderPath, "Backup");
                BinaryPath = Path.Combine(newProjectFolderPath, "Binary");
                MiscPath = Path.Combine(newProjectFolderPath, "Misc");

                //Save new settings this will also update .vtsv3proj
                SaveSettings();

                //Delete old project file that was moved to newProjectFolderPath\oldProjectFileName
                try
                {
                    string oldFilePath = Path.Combine(newProjectFolderPath, oldProjectFileName);
                    // When the new name equals the old one apart from case, this path can name the
                    // file that SaveSettings just wrote.
                    File.Delete(oldFilePath);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning("Can't delete old project file! Please delete it manually. Error: " + ex.Message);
                    Logger.LogWarning("Old project path: " + oldProjectFilePath);
                }

                Logger.LogDebug("Renaming successful!");
                return ProjectPath;
            }
            catch (Exception ex)
            {
                // Reached when an exception escapes after the move, for example from SaveSettings,
                // so the folder may already be moved while null is returned.
                Logger.LogError("Renaming project failed! Data might be corrupted. Exception: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Backup project files asynchronous
        /// </summary>
        /// <param name="name">Name of the backup</param>
        /// <returns>Backup that has been created</returns>
        public async Task<BackupViewModel> BackupProjectFilesAsync(string name)
        {
            // Returns null when creating the backup throws; the task is then marked as failed and
            // the list is not reloaded.
            BackupViewModel backup = await Task.Run<BackupViewModel>(delegate
            {
                AsyncTask task = TaskManager.StartTask("Backup");
                task.Message = "Backing up: " + name;

                try
                {
                    //Create new backup
                    var newBackup = BackupManager.CreateNewBackup(this, name);

                    task.FinishTask();

                    //Reload backups after successfully creating a new one
                    LoadBackups();

                    return newBackup;
                }
                catch (Exception ex)
                {
                    Logger.LogError("Can't backup project files, Exception: " + ex.Message);
                    task.FinishTask("Creating backup failed!", TaskResult.Failed);
                }

                return null;
            });

            return backup;
        }

        /// <summary>
        ///     Loads all backups of this project and displays them
        /// </summary>
        public void LoadBackups()
        {
            //Clear old backups
            Backups.Clear();

            //Scan backup directory for .meta files
            List<string> metaFiles = Directory.EnumerateFiles(BackupPath, "backup.meta", SearchOption.AllDirectories).ToList();
            Logger.LogDebug(string.Format("Found {0} backups for project '{1}'", metaFiles.Count, ProjectName));

            //Build bindable backups list
            List<BackupViewModel> backups = new List<BackupViewModel>();
            foreach (string metaFile in metaFiles)
            {
                BackupViewModel backup = BackupManager.LoadBackupFromMetaData(metaFile);
                // Meta files that cannot be read are left out, not reported as errors.
                if (backup != null)
                {
                    backups.Add(backup);
                }
            }

            //Order by creation date
            var orderedBackups = backups.OrderBy(b => b.Created);

            foreach (BackupViewModel backupViewModel in orderedBackups)
            {
                Backups.Add(backupViewModel);
            }
        }

        /// <summary>
        /// Deletes all backups for this project
        /// </summary>
        public void DeleteAllBackups()
        {
            Logger.LogDebug("Deleting all backups for project: " + ProjectName);

            // Goes through the bound list, not the disk, so folders the list did not load are
            // kept. LoadBackups below rebuilds the list after the loop, so the collection is not
            // changed while it is being enumerated.
            foreach (BackupViewModel backup in Backups)
            {
                try
                {
                    BackupManager.DeleteBackup(backup);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Can't delete backup: " + backup.Name + ", exception: " + ex.Message);
                }
            }

            //Reload backups
            LoadBackups();
        }

        /// <summary>
        ///     Pushes built framework into system via adb push
        /// </summary>
        /// <returns>Whether pushing succeeded</returns>
        public virtual bool PushApk()
        {
            // Checked before the unsaved-documents prompt so the user is not asked anything when a
            // push could never happen.
            if (string.IsNullOrEmpty(PushPath))
            {
                Logger.LogError(string.Format("Can't push project binary, pushpath is not specified. Projectname: {0}", ProjectName));                    
                return false;
            }

            //If documents of project are unsaved, ask user for cancel or proceed
            bool continueWithProcessing = MainViewModel.Workspace.CheckForUnsavedDocuments();
            if (!continueWithProcessing)
            {
                Logger.LogDebug("User cancelled compiling due to unsaved documents.");
                return false;
            }

            bool result = CheckForPendingChanges();
            if (!result)
            {
                return false;
            }

            Logger.Log(string.Format("Transferring '{0} to location: '{1}''", BinaryName, PushPath));
            // The task is started before the file-exists check, so that failure path must finish
            // it as failed rather than leave it running.
            AsyncTask task = TaskManager.StartTask("Transfer " + BinaryName);
            task.Message = "Transfering file to device...";

            string file = Path.Combine(BinaryPath, BinaryName);
            
            if (!File.Exists(file))
            {
                Logger.LogError("File to transfer does not exist! Please build the project before pushing.");
                task.FinishTask("File to transfer does not exist!", TaskResult.Failed);
                return false;
            }

            Logger.LogDebug("Pushing: " + file);

            // Only pushes into /system/ trigger the secure-boot check; this only warns and the
            // push is still attempted.
            if (PushPath.StartsWith("/system/"))
            {
                bool isInsecure = ADBTool.IsBootInsecure();
                if (!isInsecure)
                {
                    Logger.LogWarning("Your boot.img appears to be secure (ro.secure = 1). Pushing might not work correctly!");
                }
            }

            bool pushSuccessful = ADBTool.Push(file, PushPath);

            if (!pushSuccessful)
            {
                task.FinishTask("Pushing file failed!", TaskResult.Failed);
                return false;
            }

            task.FinishTask();
            return true;
        }

        /// <summary>
        ///     Checks whether project has unsaved changes and if it has, ask user to recompile before pushing
        /// </summary>
        /// <returns>Whether to push or abort</returns>
        protected bool CheckForPendingChanges()
        {
            // HasChangedContents is set by ContentsChanged and cleared after a build or a reload,
            // so with no edits since then the existing binary is pushed as is.
            if (!HasChangedContents)
            {
                return true;
            }

            TaskDialogButton answer = null;

            var buttonRecompileOnce = new TaskDialogButton
            {
                Default = true,
                Text = "Recompile once",
                CommandLinkNote = "Recompile the pending change once and ask next time again."
            };

            var buttonDontRecompile = new TaskDialogButton
            {
                Default = false,
                Text = "Don't recompile",
                CommandLinkNote = "Don't recompile pending changes now and push outdated binary. DALSAFEN will ask again next time."
            };

            var buttonAlwaysRecompile = new TaskDialogButton
            {
                Default = false,
                Text = "Always recompile",
                CommandLinkNote = "DALSAFEN will always recompile pending changes before pushing the binary file."
            };

            if (!AppSettings.UISettings.Instance.AlwaysRecompileUnsavedChanges)
            {
                answer = TaskDialogHelper.ShowNewTaskDialog("Pending changes",
                                                            "The project has pending changes.",
                                                            "Pushing the current file won't include these changes.\r\nDo you want to recompile the project prior to pushing the binary?",
                                                            "", buttonRecompileOnce, buttonDontRecompile, buttonAlwaysRecompile);
                if (answer == buttonDontRecompile)
                {
                    Logger.LogDebug("User wants to push outdated binary.");
                }

                // Whatever the user picks is stored, so choosing "Recompile once" or "Don't
                // recompile" also clears a previous "Always recompile"; the dialog is only shown
                // while the setting is false, so once true it stays until changed elsewhere.
                AppSettings.UISettings.Instance.AlwaysRecompileUnsavedChanges = answer == buttonAlwaysRecompile;
            }

            // answer stays null when the dialog was skipped, so in that case only the stored
            // setting decides whether to rebuild.
            if (AppSettings.UISettings.Instance.AlwaysRecompileUnsavedChanges || answer == buttonRecompileOnce)
            {
                // Recompiles synchronously on the caller's thread, unlike BuildProject which runs
                // BuildBinary on a worker; the push waits for the build result and is aborted when
                // it returns false.
                string file = Path.Combine(BinaryPath, BinaryName);
                return BuildBinary(file);
            }

            // Reached when the user declined a rebuild; the existing, outdated binary is pushed.
            return true;    //On no recompile
        }

        /// <summary>
        ///     Run cleanup method, removes stuff like bin and gen folders
        /// </summary>
        public virtual async void CleanUp()
        {
            // With no Binary folder there is nothing to clean, so the folder is only recreated for
            // later builds.
            if (!Directory.Exists(BinaryPath))
            {
                Logger.LogDebug("Binary directory is missing, nothing to cleanup!");
                try
                {
                    Directory.CreateDirectory(BinaryPath);
                }
                catch (Exception ex)
                {
                    Logger.LogDebug("Binary output directory is missing and creating it failed! Exception: " + ex.Message);
                }
                return;
            }

            await Task.Run(delegate
            {
                //Clear Binary Folder (files)
                var files = Directory.EnumerateFiles(BinaryPath);
                foreach (var file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(string.Format("Can't delete file: '{0}', Exception: '{1}'", Path.GetFileName(file), ex.Message));
                    }
                }

                //Clear Binary Folder (directories)
                var directories = Directory.EnumerateDirectories(BinaryPath);
                foreach (var directory in directories)
                {
                    try
                    {
                        Directory.Delete(directory, true);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(string.Format("Can't delete folder: '{0}', Exception: '{1}'", Path.GetFileName(directory), ex.Message));
                    }
                }
            });
        }

        /// <summary>
        /// Deletes a projectitem recursively and refreshes runtime project structure
        /// </summary>
        /// <param name="file">File to delete</param>
        public async void DeleteProjectItem(FileFolderViewModel file)
        {            
            // DataFolderContents is null before the first load and after disposal, so this must
            // not be called then.
            await Task.Run(() => DataFolderContents.DeleteFileFolderViewModel(file));
        }

        /// <summary>
        /// Indicates whether data folder has changed should be called every time a new file is added / deleted / changed
        /// </summary>
        public void ContentsChanged()
        {
            HasChangedContents = true;
        }
        #region Marked Lines

        /// <summary>
        ///     Remembers marked line of a file
        /// </summary>
        /// <param name="docPath">Path of the file to remember a line for</param>
        /// <param name="lineNumber">Number of line to remember</param>
        public void RegisterMarkedLine(string docPath, int lineNumber)
        {
            // Marked lines are keyed by the path relative to DataPath plus the line number; a
            // duplicate pair is rejected so each pair appears only once.
            string relPath = FileSystem.GetRelativePath(DataPath, docPath);

            if (MarkedLines.Any(l => l.Path == relPath && l.LineNumber == lineNumber))
            {
                //Line already registered, shouldnt happen
                Logger.LogFatalError("Trying to register a marked line that IS already registered!");
                return;
            }

            MarkedLines.Add(new MarkedLineReference(relPath, lineNumber));
        }

        /// <summary>
        ///     Unregister a marked line of a file. Needs both params to identify the given one
        /// </summary>
        /// <param name="docPath">Path of the file to unregister a line</param>
        /// <param name="lineNumber">Number of line to unregister</param>
        public void UnregisterMarkedLine(string docPath, int lineNumber)
        {
            string relPath = FileSystem.GetRelativePath(DataPath, docPath);
            MarkedLineReference markedLine = MarkedLines.FirstOrDefault(l => l.Path == relPath && l.LineNumber == lineNumber);

            if (markedLine == null)
            {
                Logger.LogFatalError("Trying to unregister non registered marked line! Path: " + relPath + " Line: " + lineNumber);
                return;
            }

            MarkedLines.Remove(markedLine);
        }

        /// <summary>
        ///     Removes all marked lines for a given file
        /// </summary>
        /// <param name="docPath">Path of file to remove marked lines for</param>
        public void ClearMarkedLines(string docPath)
        {
            string relPath = FileSystem.GetRelativePath(DataPath, docPath);
            // Removes every mark for the file; a file with no marks is not an error, unlike
            // UnregisterMarkedLine.
            MarkedLines.RemoveAll(m => m.Path == relPath);
        }

        /// <summary>
        ///     Returns all marked lines of a specific file
        /// </summary>
        /// <param name="docPath">Path of the file to return all lines for</param>
        /// <returns>List of ints, containing all marked line numbers</returns>
        public IEnumerable<int> GetMarkedLinesForDocument(string docPath)
        {
            string relPath = FileSystem.GetRelativePath(DataPath, docPath);
            
            List<int> lines = MarkedLines.Where(l => l.Path == relPath)
                                         .Select(l => l.LineNumber)
                                         .ToList();
            return lines;
        }
        #endregion
            
        #region Dispose

        /// <summary>
        ///     Disposes project. Unregister from events, clear and dispose backups and datafoldercontents and binaryfoldercontents
        /// </summary>
        public override void DisposeObject()
        {
            base.DisposeObject();

            if (DataFolderContents != null)
            {
                DataFolderContents.DisposeObject();
                DataFolderContents = null;
            }

            // Cleared before being set to null, so the UI bound to the list sees it empty; calling
            // LoadBackups afterwards would throw.
            Backups.Clear();
            Backups = null;
        }
        #endregion
    }
}
