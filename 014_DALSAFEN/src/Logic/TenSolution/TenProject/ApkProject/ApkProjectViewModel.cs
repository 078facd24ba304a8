using AppSettings;
using Ionic.Zip;
using LogFramework;
using M10Framework;
using M10Structure2.Images;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TaskFramework;
using ToolWrapper;
using ToolWrapper.ApkTool;
using ToolWrapper.JavaSource;
using Utilities;
using DALSAFEN.Logic.Misc;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject.Manifest;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject.Resources;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject.Resources.Values;
using DALSAFEN.Logic.TenSolution.TenProject.BuildErrors;
using DALSAFEN.Logic.TenSolution.TenProject.BuildEvents;
using DALSAFEN.Logic.TenSolution.TenProject.Source;
using DALSAFEN.Windows.Documents.Base;
using DALSAFEN.Windows.Documents.Images;
using DALSAFEN.Windows.Documents.Java;
using DALSAFEN.Windows.Documents.Resources;
using DALSAFEN.Windows.Documents.Source;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Logic.TenSolution.TenProject.ApkProject
{
    public sealed class ApkProjectViewModel : TenProjectViewModel
    {
        #region Variables

        private ApkToolType _ApkToolType;
        /// <summary>
        /// Gets or sets the used apktool version
        /// </summary>
        public ApkToolType ApkToolType
        {
            get { return _ApkToolType; }
            set
            {
                _ApkToolType = value;
                base.PropertyChange("ApkToolType");
            }
        }

        private string _CustomApkToolVersion;
        /// <summary>
        /// Gets or sets the custom apktool version, if requested.
        /// </summary>
        public string CustomApkToolVersion
        {
            get { return _CustomApkToolVersion; }
            set
            {
                _CustomApkToolVersion = value;
                base.PropertyChange("CustomApkToolVersion");
            }
        }

        private bool _UseDedicatedAapt;
        /// <summary>
        /// Gets or sets whether to use a dedicated aapt
        /// </summary>
        public bool UseDedicatedAapt
        {
            get { return _UseDedicatedAapt; }
            set
            {
                _UseDedicatedAapt = value;
                base.PropertyChange("UseDedicatedAapt");
            }
        }

        private bool _DecompileResources;
        /// <summary>
        /// Gets or sets whether the resources will be decompiled
        /// </summary>
        public bool DecompileResources
        {
            get { return _DecompileResources; }
            set
            {
                _DecompileResources = value;
                base.PropertyChange("DecompileResources");
            }
        }

        private bool _CreateJavaCode;
        /// <summary>
        /// Gets or sets whether to create java code for the files of the decompiled binary
        /// </summary>
        public bool CreateJavaCode
        {
            get { return _CreateJavaCode; }
            set
            {
                _CreateJavaCode = value;
                base.PropertyChange("CreateJavaCode");
            }
        }

        private string _FrameworkTag;
        /// <summary>
        /// Gets or sets the framework tag which should be used
        /// </summary>
        public string FrameworkTag
        {
            get { return _FrameworkTag; }
            set
            {
                _FrameworkTag = value;
                base.PropertyChange("FrameworkTag");
            }
        }

        private bool _UseAdbInstall;
        /// <summary>
        /// Gets or sets whether to use 'adb install'
        /// </summary>
        public bool UseAdbInstall
        {
            get { return _UseAdbInstall; }
            set
            {
                _UseAdbInstall = value;
                base.PropertyChange("UseAdbInstall");
            }
        }

        private bool _UseM10Tools;
        /// <summary>
        /// Gets or sets whether to use m10 tools
        /// </summary>
        public bool UseM10Tools
        {
            get { return _UseM10Tools; }
            set
            {
                _UseM10Tools = value;
                base.PropertyChange("UseM10Tools");
            }
        }

        private bool _UseOptiPng;
        /// <summary>
        /// Gets or sets whether to use optipng
        /// </summary>
        public bool UseOptiPng
        {
            get { return _UseOptiPng; }
            set
            {
                _UseOptiPng = value;
                base.PropertyChange("UseOptiPng");
            }
        }

        private bool _IsDebugTarget;
        /// <summary>
        /// Gets or sets whether the project is the debug target
        /// </summary>
        public bool IsDebugTarget
        {
            get { return _IsDebugTarget; }
            set
            {
                _IsDebugTarget = value;
                base.PropertyChange("IsDebugTarget");
            }
        }

        private string _AdditionalSmaliArgs;
        /// <summary>
        /// Gets or sets the additional smali arguments
        /// </summary>
        public string AdditionalSmaliArgs
        {
            get { return _AdditionalSmaliArgs; }
            set
            {
                _AdditionalSmaliArgs = value;
                base.PropertyChange("AdditionalSmaliArgs");
            }
        }

        private string _AdditionalBakSmaliArgs;
        /// <summary>
        /// Gets or sets the additional baksmali arguments
        /// </summary>
        public string AdditionalBakSmaliArgs
        {
            get { return _AdditionalBakSmaliArgs; }
            set
            {
                _AdditionalBakSmaliArgs = value;
                base.PropertyChange("AdditionalBakSmaliArgs");
            }
        }

        private string _AdditionalApkToolDecompileArgs;
        /// <summary>
        /// Gets or sets the additional apktool decompile arguments
        /// </summary>
        public string AdditionalApkToolDecompileArgs
        {
            get { return _AdditionalApkToolDecompileArgs; }
            set
            {
                _AdditionalApkToolDecompileArgs = value;
                base.PropertyChange("AdditionalApkToolDecompileArgs");
            }
        }

        private string _AdditionalApkToolCompileArgs;
        /// <summary>
        /// Gets or sets the additional apktool compile arguments
        /// </summary>
        public string AdditionalApkToolCompileArgs
        {
            get { return _AdditionalApkToolCompileArgs; }
            set
            {
                _AdditionalApkToolCompileArgs = value;
                base.PropertyChange("AdditionalApkToolCompileArgs");
            }
        }

        public ResourceManager ResourceManager { get; private set; }
        public ManifestInformation ManifestInformation { get; private set; }

        #endregion

        #region Public Methods

        public ApkProjectViewModel(MainViewModel mainViewModel, string path)
            : base(mainViewModel, path, TenProjectType.Apk)
        {
        }

        /// <summary>
        /// If the settings fail to load, this returns before SettingsPane is created and
        /// IsProjectLoaded stays false, so BuildBinary refuses to build.
        /// </summary>
        public override void Initialize()
        {
            //Create new project file if required
            if (!File.Exists(ProjectPath))
            {
                CreateNewProjectFile();
            }

            //Load settings
            TenProjectValues baseSettings = LoadBaseSettings();
            if (baseSettings == null)
            {
                Logger.LogError("Can't load project settings! Project: " + ProjectPath);
                return; //cancel
            }

            #region Register rest of settings

            //Init settings
            this.SettingsPane = new ApkProjectSettingsPaneViewModel(this.ProjectName, this);

            #endregion

            // The file load is started without being awaited, so IsProjectLoaded becomes true
            // before loading finishes.
            LoadProjectFilesAsync();

            //Finish
            IsProjectLoaded = true;
        }

        /// <summary>
        /// Gets the default settings for an APK project.
        /// </summary>
        /// <returns></returns>
        public static XmlSettingsObject GetStaticDefaultSettings()
        {
            XmlSettingsObject obj = new XmlSettingsObject();

            obj.AddSetting("apktooltype", ApkToolType.UseNewest);
            obj.AddSetting("customapktoolversion", "");
            obj.AddSetting("dedicatedaapt", true);
            obj.AddSetting("frameworktag", "");
            obj.AddSetting("usem10tools", false);

            // pushpath is a base-class setting, but its default for APK projects is supplied here.
            obj.AddSetting("pushpath", "/system/app/"); //Inherited setting overgiven!
            obj.AddSetting("decompileresources", true);
            obj.AddSetting("generatejavasource", false);
            obj.AddSetting("useadbinstall", false);
            obj.AddSetting("useoptipng", false);
            obj.AddSetting("isdebugtarget", false);

            #region Extra arguments

            obj.AddSetting("additionalsmaliargs", ExternalSettings.Instance.DefaultAdditionalSmaliArgs);
            obj.AddSetting("additionalbaksmaliargs", ExternalSettings.Instance.DefaultAdditionalBaksmaliArgs);
            obj.AddSetting("additionalapktooldecompileargs", ExternalSettings.Instance.DefaultAdditionalApktoolDecompileArgs);
            obj.AddSetting("additionalapktoolcompileargs", ExternalSettings.Instance.DefaultAdditionalApktoolCompileArgs);

            #endregion

            return obj;
        }

        protected override XmlSettingsObject GetDefaultSettings()
        {
            return ApkProjectViewModel.GetStaticDefaultSettings();
        }

        public override void LoadXmlSettings(XmlSettingsObject settings)
        {
            base.LoadXmlSettings(settings);

            this.UseM10Tools = settings.GetSettingBool("usem10tools", false);
            this.ApkToolType = settings.GetSettingEnum<ApkToolType>("apktooltype", ApkToolType.UseNewest);
            this.CustomApkToolVersion = settings.GetSettingString("customapktoolversion");
            this.FrameworkTag = settings.GetSettingString("frameworktag");
            this.UseDedicatedAapt = settings.GetSettingBool("dedicatedaapt", false);
            this.DecompileResources = settings.GetSettingBool("decompileresources", false);
            this.CreateJavaCode = settings.GetSettingBool("generatejavasource", false);
            this.UseAdbInstall = settings.GetSettingBool("useadbinstall", false);
            this.UseOptiPng = settings.GetSettingBool("useoptipng", false);
            this.IsDebugTarget = settings.GetSettingBool("isdebugtarget", false);
            this.AdditionalSmaliArgs = settings.GetSettingString("additionalsmaliargs");
            this.AdditionalBakSmaliArgs = settings.GetSettingString("additionalbaksmaliargs");
            this.AdditionalApkToolDecompileArgs = settings.GetSettingString("additionalapktooldecompileargs");
            this.AdditionalApkToolCompileArgs = settings.GetSettingString("additionalapktoolcompileargs");
        }

        public override void CheckProjectSettings()
        {
            //Custom Apktool version
            if (this.ApkToolType == ApkToolType.UseCustom && !ApkTool.HasApkToolVersion(this.CustomApkToolVersion))
            {
                if (string.IsNullOrEmpty(this.CustomApkToolVersion))
                {
                    Logger.LogError("You want to use a custom ApkTool version, but didn't specify which version to use!");
                    Logger.LogError("Please select the proper version in the project settings.");
                }
                else
                {
                    Logger.LogError(string.Format("Custom ApkTool version not found. Project: '{0}', version: '{1}'", this.ProjectName, this.CustomApkToolVersion));
                }
            }
            
            //Not force framework tag
            if (string.IsNullOrEmpty(this.FrameworkTag))
            {
                Logger.Log(string.Format("Project '{0}' does not use a framework tag. It's recommended to use framework tags when working with /system apks.", this.ProjectName));
            }

            if (this.IsDebugTarget)
            {
                Logger.LogDebug("Project is set as debug target: " + this.ProjectName);
                this.MainViewModel.Workspace.SetDebugTargetProject(this);
            }
        }

        /// <summary>
        /// ResourceManager and ManifestInformation are only set when resources were decoded and
        /// imported successfully, so both may stay null.
        /// </summary>
        public override void AnalyzeAdditionalData()
        {
            //Check if we decompiled resources
            if (!this.DecompileResources)
            {
                Logger.LogDebug(string.Format("Project '{0}' doesn't decode resources, aborting load of additional data.", this.ProjectName));
                return;
            }

            if (!this.HasContents)
            {
                Logger.LogDebug(string.Format("Project '{0}' doesn't have any contents, aborting load of additional data.", this.ProjectName));
                return;
            }

            if (!this.HasSuccessfulImport)
            {
                Logger.LogDebug(string.Format("Project '{0}' doesn't have a successful import, aborting load of additional data.", this.ProjectName));
                return;
            }

            //--
            //Load resource manager
            //--

            this.ResourceManager = new ResourceManager(this, this.MainViewModel);
            this.ResourceManager.Initialize();

            //--
            //Load AndroidManifest.xml
            //--

            string manifestPath = Path.Combine(this.DataPath, "AndroidManifest.xml");

            if (File.Exists(manifestPath))
            {
                ManifestInformation info = new ManifestInformation();
                if (info.LoadFromFile(manifestPath))
                {
                    this.ManifestInformation = info;
                }
                else
                {
                    Logger.LogError("Loading manifest information failed!");
                }
            }
            else
            {
                Logger.LogDebug("No manifest file found!");
            }
        }

        protected override async Task<bool> ImportFilesAsync(string binaryPath)
        {
            // The whole import runs on a worker thread, so the message box and folder dialog in
            // the odex branch are shown from a non-UI thread.
            var importResult = await Task.Run(() =>
            {
                Logger.LogDebug("Decompiling: " + binaryPath);
                string perfToken = Logger.StartPerformanceLogger();
                AsyncTask task = TaskFramework.TaskManager.StartTask("Decompiling binary");
                task.Message = "Decompiling resource files";
                task.Status = TaskFramework.TaskStatus.RunningIndeterminate;
                Logger.LogDebug(this.ProjectName + ": Decompiling resource files");
                ApkToolResult buildResult = ApkTool.DecompileApk(binaryPath, this.DataPath, (this.ApkToolType == ApkToolType.UseCustom), this.CustomApkToolVersion, this.FrameworkTag, this.DecompileResources, this.AdditionalApkToolDecompileArgs);
                if (!buildResult.Succeeded)
                {
                    this.MainViewModel.Workspace.RegisterBuildErrors(BuildErrorParser.ParseBuildErrors(BuildErrorSource.ApkTool, this.ProjectName, buildResult.Messages));
                    task.FinishTask("Decompiling resource files failed!", TaskResult.Failed);
                    Logger.LogError(this.ProjectName + ": Decompiling resource files failed!");
                    Logger.DeletePerformanceToken(perfToken);
                    return false;
                }
                // apktool can leave classes.dex in DataPath, which happens when sources aren't
                // decoded by it. It is disassembled to smali and then deleted so that the build
                // regenerates it from smali. If the delete fails, the stale dex stays beside the
                // new one.
                string dexPath = Path.Combine(this.DataPath, "classes.dex");
                if (File.Exists(dexPath))
                {
                    task.Message = "Decompiling classes.dex";
                    task.Status = TaskFramework.TaskStatus.RunningIndeterminate;
                    Logger.LogDebug(this.ProjectName + ": Decompiling classes.dex");
                    string outSmali = Path.Combine(this.DataPath, "smali");
                    bool result = ToolWrapper.SmaliTool.BakSmali(dexPath, (int)this.APILevel, outSmali, this.AdditionalBakSmaliArgs, !this.UseSmaliDebugOutput, true);
                    if (!result)
                    {
                        task.FinishTask("Decompiling classes.dex failed", TaskResult.Failed);
                        Logger.LogError(this.ProjectName + ": Decompiling classes.dex failed!");
                        Logger.DeletePerformanceToken(perfToken);
                        return false;
                    }
                    try
                    {
                        Logger.LogDebug(this.ProjectName + ": Deleting classes.dex");
                        File.Delete(dexPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(this.ProjectName + ": Can't delete classes.dex, exception: " + ex.Message);
                    }
                }
                else
                {
                    // If there is no classes.dex, a .odex file with the same base name next to the
                    // package is deodexed instead. This needs a framework folder chosen by the
                    // user, and cancelling aborts the import.
                    string odex = Path.ChangeExtension(binaryPath, ".odex");
                    if (File.Exists(odex))
                    {
                        task.Message = "Deodexing binary";
                        task.Status = TaskFramework.TaskStatus.RunningIndeterminate;
                        Logger.LogDebug(this.ProjectName + ": Deodexing binary");
                        string outSmali = Path.Combine(this.DataPath, "smali");
                        MessageBox.Show("You have selected an odexed binary file.\r\nIn order to deodex it DALSAFEN needs to know where the matching framework folder is.\r\nPlease browse to that folder in the next dialog.", "Framework folder required", MessageBoxButton.OK, MessageBoxImage.Information);
                        ShowDialogResult FrameworkResult = Utilities.FileSystem.ShowFolderBrowserDialog("Please select the framework folder for the odexed binary file!", "");
                        if (!FrameworkResult.Result)
                        {
                            task.FinishTask("Deodexing binary failed! User didn't specify the framework folder!", TaskResult.Failed);
                            Logger.LogError(this.ProjectName + ": Deodexing binary failed! User didn't specify the framework folder!");
                            Logger.DeletePerformanceToken(perfToken);
                            return false;
                        }
                        bool result = ToolWrapper.SmaliTool.Deodex(odex, FrameworkResult.Path, (int)this.APILevel, outSmali);
                        if (!result)
                        {
                            task.FinishTask("Deodexing binary failed", TaskResult.Failed);
                            Logger.LogError(this.ProjectName + ": Deodexing binary failed");
                            Logger.DeletePerformanceToken(perfToken);
                            return false;
                        }
                    }
                    else
                    {
                        Logger.LogDebug("No classes.dex or odex file found for importing binary.");
                    }
                }
                if (this.UseM10Tools)
                {
                    task.Message = "Decompiling M10 files";
                    task.Status = TaskFramework.TaskStatus.RunningProgress;
                    // EnumerateFiles with "*.m10" can also match longer extensions, so the loop
                    // below checks the extension exactly. Only files that decode successfully are
                    // deleted.
                    List<string> m10Paths = Directory.EnumerateFiles(this.DataPath, "*.m10", SearchOption.AllDirectories).ToList<string>();
                    int total = m10Paths.Count<string>();
                    int x = 0;
                    Logger.LogDebug(this.ProjectName + string.Format(": Found {0} M10 files", total));
                    foreach (string m10Path in m10Paths)
                    {
                        if (Path.GetExtension(m10Path) == ".m10")
                        {
                            Logger.LogDebug(this.ProjectName + ": Decoding M10 file: " + m10Path);
                            if (M10Transformer.Decode(m10Path, ExternalSettings.Instance.ForceM10Decompile, this.MainViewModel.Workspace.IsDevModeEnabled))
                            {
                                File.Delete(m10Path);
                                Logger.LogDebug(this.ProjectName + ": M10 file successfully decompiled");
                            }
                            else
                            {
                                Logger.LogError(this.ProjectName + ": Decompiling M10 file  failed!");
                            }
                            x++;
                            task.Progress = (float)x / (float)total;
                        }
                    }
                    task.Status = TaskFramework.TaskStatus.RunningIndeterminate;
                    task.Message = "Decompiling M10 images";
                    Logger.LogDebug(this.ProjectName + ": Decompiling M10 images");
                    IEnumerable<string> M10FilePaths = Directory.EnumerateFiles(this.DataPath, "*.x10", SearchOption.AllDirectories);
                    foreach (string M10ImagePath in M10FilePaths)
                    {
                        M10ImageCompressor.DecompressImages(M10ImagePath);
                    }
                }
                // JPEGs that the Sense tool converts are replaced by PNGs. A pre-build event is
                // registered for each one, and those events are run on the temporary copy during
                // the build.
                task.Message = "Fixing Sense jpg images";
                task.Status = TaskFramework.TaskStatus.RunningIndeterminate;
                BuildEventManager preBuildManager = new BuildEventManager(this.DataPath);
                List<string> jpegs = Directory.EnumerateFiles(this.DataPath, "*.jpg", SearchOption.AllDirectories).ToList<string>();
                Logger.LogDebug(string.Format("Found {0} jpg images", jpegs.Count<string>()));
                foreach (string jpegFile in jpegs)
                {
                    try
                    {
                        Logger.LogDebug("Trying to fix jpg: " + jpegFile);
                        byte[] input = File.ReadAllBytes(jpegFile);
                        byte[] pngData = ToolWrapper.SenseImagesTool.DecompileJGIF(input);
                        if (pngData != null)
                        {
                            Logger.LogDebug("Found Sense jpg: " + jpegFile);
                            string newPictureFile = Path.ChangeExtension(jpegFile, ".png");
                            File.WriteAllBytes(newPictureFile, pngData);
                            File.Delete(jpegFile);
                            JGIFPreBuildEvent evt = new JGIFPreBuildEvent(newPictureFile, this.DataPath);
                            preBuildManager.RegisterEvent(evt);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(string.Format("Error while fixing Sense jpg: '{0}', Path: '{1}'", ex.Message, jpegFile));
                    }
                }
                preBuildManager.SaveEventsToFile();
                // The original package contents are kept under MiscPath so that the "keep old
                // signature" option can restore META-INF and the manifest later. If extraction
                // fails, only that option is lost.
                string OriginalFilesPath = Path.Combine(this.MiscPath, "Original files");
                Directory.CreateDirectory(OriginalFilesPath);
                try
                {
                    using (var archive = new ZipFile(binaryPath))
                    {
                        archive.ExtractAll(OriginalFilesPath, ExtractExistingFileAction.OverwriteSilently);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(this.ProjectName + ": Error while extracting original binary files. Exception: " + ex.Message);
                    Logger.LogWarning(this.ProjectName + ": You won't be able to use the 'keep old signature' option!");
                }
                // Java sources are generated only when the original package actually contains
                // classes.dex.
                if (this.CreateJavaCode)
                {
                    using (var archive = new ZipFile(binaryPath))
                    {
                        if (archive.ContainsEntry("classes.dex"))
                        {
                            task.Message = "Generating Java sources";
                            JavaGenerator.GenerateJavaSources(binaryPath, Path.Combine(this.MiscPath, "JavaSrc"));
                            this.ReloadJavaDocuments();
                        }
                    }
                }
                task.FinishTask("", TaskResult.Success);
                Logger.LogSuccess(this.ProjectName + ": File import succeeded!");
                Logger.LogPerformance(perfToken, "FileImport");
                return true;
            });
            return importResult;
        }

        protected override bool BuildBinary(string binaryPath)
        {
            //Ensure to save current settings
            this.SaveSettings();

            AsyncTask task = TaskFramework.TaskManager.StartTask("Building " + this.ProjectName);

            if (!this.IsProjectLoaded)
            {
                Logger.LogError(this.ProjectName + ": Can't build binary as project is not loaded!");
                task.FinishTask("Building binary failed, project is not loaded!", TaskResult.Failed);
                return false;
            }
            if (!this.HasSuccessfulImport)
            {
                Logger.LogWarning(this.ProjectName + ": Can't detect a successful import, building the project might fail!");
            }

            #region Delete possible old binary

            // Any previous binary is deleted first, so a failed build cannot leave a stale file
            // that looks like fresh output. A failed delete is only a warning.
            string directoryPath = Path.GetDirectoryName(binaryPath);
            if (!Directory.Exists(directoryPath)) { Directory.CreateDirectory(directoryPath); }
            try
            {
                if (File.Exists(binaryPath))
                {
                    Logger.LogDebug(this.ProjectName + ": Deleting old binary file");
                    File.Delete(binaryPath);
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(this.ProjectName + ": Error while deleting old file: " + ex.Message);
            }
            #endregion

            #region M10 images

            task.Message = "Compiling changed M10 pictures";
            Logger.LogDebug(this.ProjectName + ": Compiling changed M10 pictures");
            // Changed M10 images are recompressed in DataPath itself, not in the copy, before the
            // copy is made, so the copy picks up the recompressed images.
            IEnumerable<string> M10ImagePaths = Directory.EnumerateFiles(this.DataPath, "*.x10", SearchOption.AllDirectories);
            foreach (string M10ImagePath in M10ImagePaths)
            {
                M10ImageCompressor.CompressChangedImages(M10ImagePath, !LicenseManager.IsLicensed());
            }

            #endregion

            #region Copy

            task.Message = "Preparing build process";
            // The build works on a copy in the temp folder so that M10 encoding, pre-build events,
            // optipng and smali removal never change the project's DataPath. A random name with
            // six characters keeps concurrent builds apart.
            string tmpFolder = Path.Combine(Path.GetTempPath(), Utilities.FileSystem.GetRandomName(6));
            try
            {
                Logger.LogDebug(string.Format("{0}: Copying '{1}' to '{2}'", this.ProjectName, this.DataPath, tmpFolder));
                Utilities.FileSystem.CopyDirectory(this.DataPath, tmpFolder);
            }
            catch (Exception ex)
            {
                Logger.LogError(this.ProjectName + ": Error while preparing build process. Exception: " + ex.Message);
                task.FinishTask("Preparing build process failed!", TaskResult.Failed);
                return false;
            }
            #endregion

            #region Compile M10 files

            if (this.UseM10Tools)
            {
                task.Message = "Compiling M10 files";
                task.Status = TaskFramework.TaskStatus.RunningProgress;

                List<string> m10Paths = Directory.EnumerateFiles(tmpFolder, "*.x10", SearchOption.AllDirectories).ToList<string>();
                // total is at least 1 whenever the loop body runs, so the progress division never
                // divides by zero. For example, with 4 files the progress steps through 0.25, 0.5,
                // 0.75 and 1.
                int total = m10Paths.Count<string>();
                int x = 0;
                foreach (string m10Path in m10Paths)
                {
                    bool success = M10Transformer.Encode(m10Path, ExternalSettings.Instance.IgnoreM10SyntaxErrors, this.MainViewModel.Workspace.IsDevModeEnabled);
                    if (!success)
                    {
                        Logger.LogError(this.ProjectName + ": Compiling M10 files failed!");
                        task.FinishTask("Compiling M10 files failed", TaskResult.Failed);
                        return false;
                    }

                    #region Remove M10 folders

                    try
                    {
                        // Each encoded .x10 file's whole containing folder is deleted from the
                        // temporary copy, on the assumption that the folder is the M10 working
                        // folder. A failed delete is only logged.
                        Directory.Delete(Path.GetDirectoryName(m10Path), true);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogDebug(this.ProjectName + ": Can't delete M10 working folder, exception: " + ex.Message);
                    }

                    #endregion

                    x++;
                    task.Progress = (float)x / (float)total;
                }
            }

            #endregion

            #region PRE build events

            // The events file is read from the copy because it was saved into DataPath during
            // import. Deleting it after execution keeps it out of the built apk, while the
            // project's own file is kept for the next build.
            BuildEventManager preBuildManager = new BuildEventManager(tmpFolder);

            if (preBuildManager.HasEvents)
            {
                Logger.LogDebug("Executing pre build events");
                task.Message = "Executing pre build events";
                task.Status = TaskFramework.TaskStatus.RunningIndeterminate;
                preBuildManager.ExecuteAllEvents();
                preBuildManager.DeleteEventsFile();
            }

            #endregion

            #region OptiPng

            if (this.UseOptiPng)
            {
                Logger.LogDebug("Optimizing pngs");
                task.Message = "Optimizing png files";
                task.Status = TaskFramework.TaskStatus.RunningIndeterminate;
                string resDir = Path.Combine(tmpFolder, "res");
                if (Directory.Exists(resDir))
                {
                    var pngs = Directory.EnumerateFiles(resDir, "*.png", SearchOption.AllDirectories).ToList<string>();
                    if (pngs.Any<string>())
                    {
                        if (!OptiPngTool.OptimizePngs(pngs))
                        {
                            Logger.LogWarning("Error while optimizing png files!");
                        }
                    }
                }
            }

            #endregion

            #region Smali

            task.Message = "Compiling sourcecode";
            task.Status = TaskFramework.TaskStatus.RunningIndeterminate;

            // The smali folder is assembled into classes.dex inside the temporary copy and then
            // deleted. If the delete fails, the smali files can end up inside the apk built from
            // tmpFolder.
            string smaliPath = Path.Combine(tmpFolder, "smali");
            if (Directory.Exists(smaliPath))
            {
                string dexPath = Path.Combine(tmpFolder, "classes.dex");

                SmaliResult smaliResult = ToolWrapper.SmaliTool.Smali(smaliPath, (int)this.APILevel, dexPath, this.AdditionalSmaliArgs);

                if (!smaliResult.Succeeded)
                {
                    this.MainViewModel.Workspace.RegisterBuildErrors(BuildErrorParser.ParseBuildErrors(BuildErrorSource.Smali, this.ProjectName, smaliResult.Messages));
                    Logger.LogError(this.ProjectName + ": Compiling sourcecode failed!");
                    task.FinishTask("Compiling sourcecode failed!", TaskResult.Failed);
                    return false;
                }

                #region Remove old smali folder
                try
                {
                    Directory.Delete(smaliPath, true);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(this.ProjectName + ": Error while deleting smali files, they might get included in the apk! Exception: " + ex.Message);
                }

                #endregion
            }

            #endregion

            #region Compile

            task.Message = "Compiling resource files";
            ApkToolResult result = ApkTool.CompileApk(tmpFolder, binaryPath, (this.ApkToolType == ApkToolType.UseCustom), this.CustomApkToolVersion, this.UseDedicatedAapt, this.AdditionalApkToolCompileArgs);
            if (!result.Succeeded)
            {
                this.MainViewModel.Workspace.RegisterBuildErrors(BuildErrorParser.ParseBuildErrors(BuildErrorSource.ApkTool, this.ProjectName, result.Messages));
                Logger.LogError(this.ProjectName + ": Compiling resource files failed!");
                task.FinishTask("Compiling resource files failed!", TaskResult.Failed);
                return false;
            }

            #endregion

            #region Delete tmp files

            try
            {
                Directory.Delete(tmpFolder, true);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(this.ProjectName + ": Can't delete temporary files, exception: " + ex.Message);
            }

            #endregion

            #region Sign

            // Signing comes after apktool writes binaryPath and before zipalign. Each branch
            // either sets success or returns early, and the default branch leaves success false so
            // the build fails.
            if (this.UseSign)
            {
                task.Message = "Signing binary";

                bool success = false;

                switch (this.SignType)
                {
                    case TenProjectSignType.TestKeys:
                        Logger.LogDebug("Signing with test keys");
                        string key = Path.Combine(this.MainViewModel.MainDirectory, "External\\Sign", "key.pk8");
                        string cert = Path.Combine(this.MainViewModel.MainDirectory, "External\\Sign", "certificate.pem");
                        success = SignTool.Sign(binaryPath, cert, key);
                        break;
                    case TenProjectSignType.OwnKeys:
                        Logger.LogDebug("Signing with custom keys");

                        if (string.IsNullOrEmpty(this.CustomSignCert) || string.IsNullOrEmpty(this.CustomSignKey))
                        {
                            Logger.LogError(this.ProjectName + ": Signing binary failed, please select a custom key and certificate!");
                            task.FinishTask("Signing binary failed!", TaskResult.Failed);
                            return false;
                        }

                        Logger.LogDebug("Custom cert: " + this.CustomSignCert);
                        Logger.LogDebug("Custom key: " + this.CustomSignKey);

                        success = SignTool.Sign(binaryPath, this.CustomSignCert, this.CustomSignKey);
                        break;
                    case TenProjectSignType.KeepOldSignature:
                        Logger.Log("Signing with old signature");
                        Logger.Log("Changes to AndroidManifest.xml will be discarded!");

                        string checkPath = Path.Combine(this.MiscPath, "Original files", "META-INF");
                        if (!Directory.Exists(checkPath))
                        {
                            Logger.LogError(this.ProjectName + ": Can't find old signature, please re-import the binary or select a different sign option!");
                            task.FinishTask("Signing binary failed!", TaskResult.Failed);
                            return false;
                        }
                        string originalManifestPath = Path.Combine(this.MiscPath, "Original files", "AndroidManifest.xml");
                        if (!File.Exists(originalManifestPath))
                        {
                            Logger.LogError("Can't find old 'AndroidManifest.xml', please re-import the binary or select a different sign option!");
                            task.FinishTask("Signing binary failed!", TaskResult.Failed);
                            return false;
                        }

                        // Keeping the old signature works by putting the original META-INF entries
                        // and the original AndroidManifest.xml into the freshly built archive, so
                        // any edits to the manifest are lost. This has to run before zipalign,
                        // because it rewrites the archive and would undo the alignment.
                        ZipFile archive = new ZipFile(binaryPath);
                        archive.AddDirectory(checkPath, "META-INF");
                        archive.RemoveEntry("AndroidManifest.xml");
                        archive.AddFile(originalManifestPath, "");
                        archive.Save(binaryPath);

                        success = true;
                        break;
                    default:
                        Logger.LogFatalError("Non existing sign method selected!");
                        break;
                }
                if (!success)
                {
                    Logger.LogError(this.ProjectName + ": Signing binary failed!");
                    task.FinishTask("Signing binary failed!", TaskResult.Failed);
                    return false;
                }
            }

            #endregion

            #region Zipalign

            // Zipalign runs last on the binary so that no later archive rewrite can change the
            // alignment.
            if (this.UseZipalign)
            {
                task.Message = "Zipaligning apk";
                if (!ZipalignTool.Zipalign(binaryPath))
                {
                    Logger.LogError(this.ProjectName + ": Zipaligning binary failed!");
                    task.FinishTask("Zipaligning binary failed!", TaskResult.Failed);
                    return false;
                }
            }
            #endregion

            #region Generate source

            if (this.CreateJavaCode)
            {
                using (var archive = new ZipFile(binaryPath))
                {
                    if (archive.ContainsEntry("classes.dex"))
                    {
                        task.Message = "Generating Java sources (This might take very long)";
                        JavaGenerator.GenerateJavaSources(binaryPath, Path.Combine(this.MiscPath, "JavaSrc"));
                        this.ReloadJavaDocuments();
                    }
                }
            }

            #endregion

            task.FinishTask("", TaskResult.Success);
            Logger.LogSuccess(this.ProjectName + ": Binary successfully built! Path: " + binaryPath);
            this.MainViewModel.Workspace.UpdateCommands();
            return true;
        }

        private void ReloadJavaDocuments()
        {
            foreach (BaseDocument doc in this.MainViewModel.Workspace.OpenDocuments)
            {
                if (doc is JavaDocument)
                {
                    doc.ReloadContent();
                }
            }
        }

        /// <summary>
        /// This regenerates Java from the current smali rather than from a built package. It does
        /// nothing unless CreateJavaCode is on and a smali folder exists.
        /// </summary>
        public void GenerateJavaSources()
        {
            if (!this.CreateJavaCode)
            {
                return;
            }

            string smaliDataPath = Path.Combine(this.DataPath, "smali");
            if (!Directory.Exists(smaliDataPath))
            {
                return;
            }

            Logger.Log("Generating java sources");
            TaskManager.StartTask("Generate Java sources", (t) =>
            {
                try
                {
                    // The dex is assembled into a random temporary folder so that DataPath is not
                    // changed. That folder is not deleted here.
                    string outFolder = Utilities.FileSystem.GetRandomTmpFolder(6);
                    Directory.CreateDirectory(outFolder);

                    t.Message = "Generating dex file";
                    string outDex = Path.Combine(outFolder, "classes.dex");
                    ToolWrapper.SmaliResult smaliResult = ToolWrapper.SmaliTool.Smali(smaliDataPath, (int)this.APILevel, outDex, this.AdditionalSmaliArgs);

                    if (!smaliResult.Succeeded)
                    {
                        this.MainViewModel.Workspace.RegisterBuildErrors(BuildErrorParser.ParseBuildErrors(BuildErrorSource.Smali, this.ProjectName, smaliResult.Messages));
                        Logger.LogError(this.ProjectName + ": Compiling sourcecode failed!");
                        t.FinishTask("Generating dex file failed!", TaskResult.Failed);
                        return;
                    }

                    t.Message = "Generating java sources";
                    JavaGenerator.GenerateJavaSources(outDex, Path.Combine(this.MiscPath, "JavaSrc"));
                    this.ReloadJavaDocuments();
                    Logger.LogSuccess("Successfully generated java sources!");
                    t.FinishTask("", TaskResult.Success);
                }
                catch (Exception ex)
                {
                    Logger.LogError(this.ProjectName + ": Generating java sources failed! Exception: " + ex.Message);
                    t.FinishTask("Generating java sources failed!", TaskResult.Failed);
                }
            });
        }

        public override bool PushApk()
        {
            if (string.IsNullOrEmpty(this.PushPath) && !this.UseAdbInstall)
            {
                Logger.LogError("Can't push project binary, pushpath is not specified. Projectname: " + string.Format("{0}", this.ProjectName));
                return false;
            }
            // CheckForUnsavedDocuments returns false when the user cancels, and the transfer is
            // then aborted.
            bool forceCompile = MainViewModel.Workspace.CheckForUnsavedDocuments();

            if (!forceCompile)
            {
                Logger.LogDebug("User cancelled compiling due to unsaved documents.");
                return false;
            }

            CheckForPendingChanges();

            Logger.Log(string.Format("Transferring '{0} to location: '{1}''", this.BinaryName, this.PushPath));
            AsyncTask task = TaskFramework.TaskManager.StartTask("Transfer " + this.BinaryName);
            task.Message = "Transfering file to device...";
            string fileToTransfer = Path.Combine(this.BinaryPath, this.BinaryName);
            if (!File.Exists(fileToTransfer))
            {
                Logger.LogError("File to transfer does not exist! Please build the project before transfering.");
                task.FinishTask("File to transfer does not exist!", TaskResult.Failed);
                return false;
            }

            Logger.Log("Pushing: " + fileToTransfer);
            // The check on a secure boot image only matters for pushes into /system/. When it
            // fails, the push still goes ahead and only a warning is logged.
            if (!this.UseAdbInstall && this.PushPath.StartsWith("/system/"))
            {
                bool isInsecure = ADBTool.IsBootInsecure();
                if (!isInsecure)
                {
                    Logger.LogWarning("Your boot.img appears to be secure (ro.secure = 1). Pushing might not work correctly!");
                }
            }

            // Installing with adb ignores PushPath, which is why an empty PushPath is allowed when
            // UseAdbInstall is set.
            bool result = this.UseAdbInstall ? ADBTool.Install(fileToTransfer) : ADBTool.Push(fileToTransfer, this.PushPath);
            if (!result)
            {
                task.FinishTask("Transfering file failed!", TaskResult.Failed);
                return false;
            }
            task.FinishTask("", TaskResult.Success);
            return true;
        }

        /// <summary>
        /// async void means callers cannot await the folder deletion or observe its exceptions.
        /// Base cleanup runs synchronously first.
        /// </summary>
        public async override void CleanUp()
        {
            base.CleanUp();
            await Task.Run(() => { CleanUpInternal(); });
        }

        #endregion

        #region XML Stuff

        /// <summary>
        /// The keys here must match the ones read in LoadXmlSettings and defaulted in
        /// GetStaticDefaultSettings. A renamed key falls back to its default.
        /// </summary>
        public override XmlSettingsObject GetXmlSettings()
        {
            var result = base.GetXmlSettings();

            result.AddSetting("apktooltype", this.ApkToolType);
            result.AddSetting("customapktoolversion", this.CustomApkToolVersion);
            result.AddSetting("dedicatedaapt", this.UseDedicatedAapt);
            result.AddSetting("frameworktag", this.FrameworkTag);
            result.AddSetting("usem10tools", this.UseM10Tools);
            result.AddSetting("decompileresources", this.DecompileResources);
            result.AddSetting("generatejavasource", this.CreateJavaCode);
            result.AddSetting("useadbinstall", this.UseAdbInstall);
            result.AddSetting("useoptipng", this.UseOptiPng);
            result.AddSetting("isdebugtarget", this.IsDebugTarget);

            result.AddSetting("additionalsmaliargs", this.AdditionalSmaliArgs);
            result.AddSetting("additionalbaksmaliargs", this.AdditionalBakSmaliArgs);
            result.AddSetting("additionalapktooldecompileargs", this.AdditionalApkToolDecompileArgs);
            result.AddSetting("additionalapktoolcompileargs", this.AdditionalApkToolCompileArgs);

            return result;
        }
        #endregion

        #region Other

        /// <summary>
        /// Gets the ApkTool path for the specified settings
        /// </summary>
        /// <returns></returns>
        public string GetApkToolPath()
        {
            // Any type other than UseCustom resolves to the newest apktool.
            if (this.ApkToolType == ApkToolType.UseCustom)
            {
                return ApkTool.GetApkToolPath(this.CustomApkToolVersion);
            }
            else
            {
                return ApkTool.GetNewestApkTool();
            }
        }

        private void CleanUpInternal()
        {
            // Deleting the build folder under DataPath is best effort, and a failure is only
            // logged.
            string buildFolder = Path.Combine(this.DataPath, "build");
            if (Directory.Exists(buildFolder))
            {
                try
                {
                    Directory.Delete(buildFolder, true);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(string.Format("Can't delete folder: '{0}', Exception: '{1}'", Path.GetDirectoryName(buildFolder), ex.Message));
                }
            }
        }
        #endregion
    }
}
