/*
 * Imports and builds an Android framework binary, which is a zip archive. Import extracts the
 * archive into DataPath and turns classes.dex into smali with BakSmali. When the archive has no
 * classes.dex, import instead deodexes a matching .odex beside the binary, using a framework
 * folder the user picks. A second copy of the archive goes to MiscPath for the keep-old-signature
 * option. Build copies DataPath to a temp folder, assembles smali back into classes.dex, zips the
 * result to the output path, and then may sign and zipalign it. The keys generatejavasource,
 * additionalsmaliargs and additionalbaksmaliargs must match across GetStaticDefaultSettings,
 * LoadXmlSettings and GetXmlSettings.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using AppSettings;
using Ionic.Zip;
using LogFramework;
using TaskFramework;
using Utilities;
using DALSAFEN.Logic.Misc;
using DALSAFEN.Logic.TenSolution.TenProject.BuildErrors;
using DALSAFEN.Windows.Documents.Java;
using DALSAFEN.Windows.MainWindow.ViewModel;
using System.Threading.Tasks;

namespace DALSAFEN.Logic.TenSolution.TenProject.FrameworkProject
{
    /// <summary>
    /// Passes TenProjectType.Framework to the base and adds three persisted options that steer the
    /// Smali and BakSmali calls and Java source generation; ProjectPath, DataPath, MiscPath,
    /// APILevel and the signing options come from the base.
    /// </summary>
    public sealed class FrameworkProjectViewModel : TenProjectViewModel
    {
        #region Properties

        private bool _CreateJavaCode;
        /// <summary>
        /// Checked after import, after build and in GenerateJavaSources; when false, no Java
        /// sources are generated and GenerateJavaSources returns at once.
        /// </summary>
        public bool CreateJavaCode
        {
            get { return _CreateJavaCode; }
            set
            {
                _CreateJavaCode = value;
                PropertyChange("CreateJavaCode");
            }
        }

        private string _AdditionalSmaliArgs;
        /// <summary>
        /// Passed as is to SmaliTool.Smali, both by BuildBinary and by GenerateJavaSources.
        /// </summary>
        public string AdditionalSmaliArgs
        {
            get { return _AdditionalSmaliArgs; }
            set
            {
                _AdditionalSmaliArgs = value;
                PropertyChange("AdditionalSmaliArgs");
            }
        }

        private string _AdditionalBakSmaliArgs;
        /// <summary>
        /// Passed only to SmaliTool.BakSmali during import; the deodex path does not use it.
        /// </summary>
        public string AdditionalBakSmaliArgs
        {
            get { return _AdditionalBakSmaliArgs; }
            set
            {
                _AdditionalBakSmaliArgs = value;
                PropertyChange("AdditionalBakSmaliArgs");
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Loads nothing; Initialize must run afterwards, because BuildBinary refuses to build
        /// until IsProjectLoaded is set.
        /// </summary>
        public FrameworkProjectViewModel(MainViewModel mainViewModel, string path)
            : base(mainViewModel, path, TenProjectType.Framework)
        {
        }

        #endregion

        public override void Initialize()
        {
            // Creates the project file first so that LoadBaseSettings has a file to read.
            if (!File.Exists(ProjectPath))
            {
                CreateNewProjectFile();
            }

            var baseSettings = LoadBaseSettings();
            // On null this method returns before creating the settings pane or setting
            // IsProjectLoaded.
            if (baseSettings == null)
            {
                Logger.LogError("Can't load project settings! Project: " + ProjectPath, "");
                return;
            }

            SettingsPane = new FrameworkProjectSettingsPaneViewModel(ProjectName, this);
            // Not awaited here, so IsProjectLoaded is set as soon as this call returns rather than
            // when the files are loaded.
            LoadProjectFilesAsync();
            IsProjectLoaded = true;
        }

        /// <summary>
        /// Static so that defaults can be read without a project instance: push path
        /// /system/framework/, Java generation off, and argument strings taken from
        /// ExternalSettings.
        /// </summary>
        public static XmlSettingsObject GetStaticDefaultSettings()
        {
            XmlSettingsObject settings = new XmlSettingsObject();
            settings.AddSetting("pushpath", "/system/framework/");
            settings.AddSetting("generatejavasource", false);
            settings.AddSetting("additionalsmaliargs", ExternalSettings.Instance.DefaultAdditionalSmaliArgs);
            settings.AddSetting("additionalbaksmaliargs", ExternalSettings.Instance.DefaultAdditionalBaksmaliArgs);

            return settings;
        }

        protected override XmlSettingsObject GetDefaultSettings()
        {
            return GetStaticDefaultSettings();
        }

        /// <summary>
        /// Base settings are read first, then the three keys written by GetXmlSettings; a missing
        /// generatejavasource falls back to false.
        /// </summary>
        public override void LoadXmlSettings(XmlSettingsObject settings)
        {
            base.LoadXmlSettings(settings);

            CreateJavaCode = settings.GetSettingBool("generatejavasource", false);
            AdditionalSmaliArgs = settings.GetSettingString("additionalsmaliargs");
            AdditionalBakSmaliArgs = settings.GetSettingString("additionalbaksmaliargs");
        }

        /// <summary>
        /// No framework-specific checks are made.
        /// </summary>
        public override void CheckProjectSettings()
        {
        }

        /// <summary>
        /// Runs on the thread pool. Each fatal step finishes the task as Failed, drops the
        /// performance token so no timing is logged, and returns false.
        /// </summary>
        protected override async Task<bool> ImportFilesAsync(string binaryPath)
        {
            return await Task.Run(() =>
            {
                Logger.LogDebug("Decompiling: " + binaryPath, "");

                var performanceToken = Logger.StartPerformanceLogger();
                AsyncTask task = TaskManager.StartTask("Decompiling binary");
                task.Message = "Unzipping binary";

                // Declared outside the try because the same archive is extracted a second time,
                // into the original-files folder, further down.
                ZipFile zip;
                try
                {
                    //Unzip the file to the Data directory
                    zip = new ZipFile(binaryPath);
                    //Extract files and overwrite existing ones
                    ExtractAllWithin(zip, DataPath);
                }
                catch (Exception ex)
                {
                    task.FinishTask("Unzipping binary failed", TaskResult.Failed);
                    Logger.LogError(ProjectName + ": Unzipping binary failed! Exception: " + ex.Message, "");
                    Logger.DeletePerformanceToken(performanceToken);
                    return false;
                }

                var dexPath = Path.Combine(DataPath, "classes.dex");
                var smaliDataPath = Path.Combine(DataPath, "smali");
                bool succeeded; //True if smali succeeded

                //Check for '/system/framework/core.jar'
                if (File.Exists(dexPath))
                {
                    task.Message = "Decompiling classes.dex";
                    task.Status = TaskFramework.TaskStatus.RunningIndeterminate;

                    // Writes smali into DataPath/smali, which is the folder that BuildBinary and
                    // GenerateJavaSources later assemble; the fifth argument is the inverse of
                    // UseSmaliDebugOutput.
                    succeeded = ToolWrapper.SmaliTool.BakSmali(dexPath, (int)APILevel, smaliDataPath,
                        AdditionalBakSmaliArgs, !UseSmaliDebugOutput, true);
                    if (!succeeded)
                    {
                        task.FinishTask("Decompiling classes.dex failed", TaskResult.Failed);
                        Logger.LogError(ProjectName + ": Decompiling classes.dex failed! Project: " + ProjectName, "");
                        Logger.DeletePerformanceToken(performanceToken);
                        return false;
                    }

                    //Delete classes.dex as it's not needed any longer
                    if (File.Exists(dexPath))
                    {
                        try
                        {
                            File.Delete(dexPath);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogWarning(ProjectName + ": Can't delete classes.dex, exception: " + ex.Message, "");
                        }
                    }
                }
                else
                {
                    // The odex file is expected beside the binary with the same base name, for
                    // example C:\fw\services.jar becomes C:\fw\services.odex.
                    var odexPath = System.IO.Path.ChangeExtension(binaryPath, ".odex");
                    if (File.Exists(odexPath))
                    {
                        //Deodex the binary
                        task.Message = "Deodexing binary";
                        task.Status = TaskFramework.TaskStatus.RunningIndeterminate;

                        Logger.LogDebug(ProjectName + ": Deodexing binary");

                        // The modal prompt blocks this background task until the user dismisses
                        // it.
                        MessageBox.Show("You have selected an odexed binary file.\r\n" +
                                        "In order to deodex it DALSAFEN needs to know where the matching framework folder is.\r\n" +
                                        "Please browse to that folder in the next dialog.", "Framework folder required",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        var result = FileSystem.ShowFolderBrowserDialog(
                            "Please select the framework folder for the odexed binary file!"
                            , "");

                        // A false Result means no folder was chosen, which ends the import.
                        if (!result.Result)
                        {
                            task.FinishTask("Deodexing binary failed! User didn't specify the framework folder!",
                                            TaskResult.Failed);
                            Logger.LogError(ProjectName + ": Deodexing binary failed! User didn't specify the framework folder!", "");
                            Logger.DeletePerformanceToken(performanceToken);
                            return false;
                        }

                        // Deodex writes into the same smali folder as BakSmali, so later builds
                        // work the same way for both kinds of input.
                        succeeded = ToolWrapper.SmaliTool.Deodex(odexPath, result.Path, (int)APILevel, smaliDataPath);
                        if (!succeeded)
                        {
                            task.FinishTask("Deodexing binary failed", TaskResult.Failed);
                            Logger.LogError(ProjectName + ": Deodexing binary failed", "");
                            Logger.DeletePerformanceToken(performanceToken);
                            return false;
                        }
                    }
                    else
                    {
                        // Reached when the archive has no classes.dex and no .odex sits beside the
                        // binary.
                        Logger.LogError(ProjectName + ": Can't find extracted classes.dex! Path: " + dexPath, "");
                        task.FinishTask("Decompiling binary failed, can't find extracted classes.dex!", TaskResult.Failed);
                        Logger.DeletePerformanceToken(performanceToken);
                        return false;
                    }
                }

                //Remove the META-INF folder from the data folder as the original signature isn't valid and can't be used to build the apk
                var metainf = Path.Combine(DataPath, "META-INF");
                if (Directory.Exists(metainf))
                {
                    try
                    {
                        Directory.Delete(metainf, true);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(
                            "Can't delete old signature from the data dir, 'Keep old signature' might not work properly. Exception: " +
                            ex.Message, "");
                    }
                }

                //Extract the original files to the misc folder if the user wants to use the old signature
                string origPath = Path.Combine(MiscPath, "Original files");
                // The KeepOldSignature case in BuildBinary reads META-INF from this folder and
                // fails the build if it is missing.
                Directory.CreateDirectory(origPath);

                try
                {
                    // Extracts the whole archive again, so this folder keeps META-INF even though
                    // it was removed from DataPath.
                    ExtractAllWithin(zip, origPath);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ProjectName + ": Error while extracting original binary files. Exception: " +
                                      ex.Message, "");
                    Logger.LogWarning(ProjectName + ": You won't be able to use the 'keep old signature' option!", "");
                }

                if (CreateJavaCode)
                {
                    task.Message = "Generating Java sources";
                    // Sources are generated from the imported binary itself into MiscPath/JavaSrc;
                    // open Java documents are then reloaded so they show the new files.
                    ToolWrapper.JavaSource.JavaGenerator.GenerateJavaSources(binaryPath,
                                                                             Path.Combine(MiscPath, "JavaSrc"));
                    ReloadJavaDocuments();
                }

                task.FinishTask("", TaskResult.Success);
                Logger.LogPerformance(performanceToken, "FileImport");
                return true;
            });
        }

        /// <summary>
        /// Every failure finishes buildTask as Failed and returns false; success logs the output
        /// path and refreshes workspace commands.
        /// </summary>
        protected override bool BuildBinary(string binaryPath)
        {
            // Saves settings before any check, so the current options are stored even when the
            // build fails.
            SaveSettings();

            var buildTask = TaskManager.StartTask("Building " + ProjectName);

            if (!IsProjectLoaded)
            {
                Logger.LogError(ProjectName + ": Can't build binary as project is not loaded!", "");
                buildTask.FinishTask("Building binary failed, project is not loaded!", TaskResult.Failed);
                return false;
            }

            // Only a warning: the build still goes ahead without a recorded successful import.
            if (!HasSuccessfulImport)
            {
                Logger.LogWarning(ProjectName + ": Can't detect a successful import, building the project might fail!",
                                  "");
            }

            //First delete existing binaries
            string exportDir = Path.GetDirectoryName(binaryPath);
            // The old output is removed so that zip.Save writes a fresh file; failing to delete it
            // only logs a warning.
            if (!Directory.Exists(exportDir))
                Directory.CreateDirectory(exportDir);

            try
            {
                if (File.Exists(binaryPath))
                {
                    Logger.LogDebug(ProjectName + ": Deleting old binary file");
                    File.Delete(binaryPath);
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ProjectName + ": Error while deleting old file: " + ex.Message, "");
            }

            //First copy all files to a tmp folder
            buildTask.Message = "Preparing build process";
            // The temp folder has a random six-character name under the system temp path, so the
            // build never changes DataPath itself.
            var tmpPath = Path.Combine(Path.GetTempPath(), FileSystem.GetRandomName(6));
            try
            {
                FileSystem.CopyDirectory(DataPath, tmpPath);
            }
            catch (Exception ex)
            {
                Logger.LogError(ProjectName + ": Error while preparing build process. Exception: " + ex.Message, "");
                buildTask.FinishTask("Preparing build process failed!", TaskResult.Failed);
                return false;
            }

            //Start
            buildTask.Message = "Compiling sourcecode";

            //Compile into classes.dex
            string dexPath = Path.Combine(tmpPath, "classes.dex");
            string smaliPath = Path.Combine(tmpPath, "smali");

            // Assembles tmp/smali into tmp/classes.dex with the project's API level and extra
            // Smali arguments.
            var smaliResult = ToolWrapper.SmaliTool.Smali(smaliPath, (int)APILevel, dexPath, AdditionalSmaliArgs);
            if (!smaliResult.Succeeded)
            {
                // Parses the Smali messages and registers them with the workspace as build errors,
                // so they are listed for the user.
                MainViewModel.Workspace.RegisterBuildErrors(BuildErrorParser.ParseBuildErrors(BuildErrorSource.Smali, ProjectName, smaliResult.Messages));
                Logger.LogError(ProjectName + ": Compiling sourcecode failed!", "");
                buildTask.FinishTask("Compiling sourcecode failed!", TaskResult.Failed);
                return false;
            }

            try
            {
                // Removes the smali sources so they are not packed into the archive; a failure
                // only logs a warning.
                Directory.Delete(smaliPath, true);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(
                    ProjectName + ": Error while deleting smali files, they might get included in the apk! Exception: " +
                    ex.Message, "");
            }

            //Zip the files to apk
            var zip = new ZipFile();
            // An empty directory name places the temp folder's contents at the archive root, so
            // tmp/classes.dex becomes classes.dex.
            zip.AddDirectory(tmpPath, "");
            zip.Save(binaryPath);

            try
            {
                // Runs after the archive is saved; a failure leaves the temp folder behind and
                // only logs a warning.
                Directory.Delete(tmpPath, true);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ProjectName + ": Can't delete temporary files, exception: " + ex.Message, "");
            }

            if (UseSign)
            {
                //Sign the binary
                buildTask.Message = "Signing binary";
                bool signSucceeded = false;

                switch (SignType)
                {
                    case TenProjectSignType.TestKeys:
                        Logger.LogDebug("Signing with test keys");
                        // Test keys are read from External\Sign under the application's main
                        // directory: key.pk8 and certificate.pem.
                        string stdKey = Path.Combine(MainViewModel.MainDirectory, "External\\Sign", "key.pk8");
                        string stdCert = Path.Combine(MainViewModel.MainDirectory, "External\\Sign", "certificate.pem");
                        signSucceeded = ToolWrapper.SignTool.Sign(binaryPath, stdCert, stdKey);
                        break;

                    case TenProjectSignType.OwnKeys:
                        Logger.LogDebug("Signing with custom keys");
                        // Both a custom certificate and a custom key are required; if either is
                        // empty the build stops before calling SignTool.
                        if (string.IsNullOrEmpty(CustomSignCert) || string.IsNullOrEmpty(CustomSignKey))
                        {
                            Logger.LogError(ProjectName + ": Please select a custom key and certificate!", "");
                            buildTask.FinishTask("Signing binary failed!", TaskResult.Failed);
                            return false;
                        }
                        Logger.LogDebug("Custom cert: " + CustomSignCert);
                        Logger.LogDebug("Custom key: " + CustomSignKey);
                        signSucceeded = ToolWrapper.SignTool.Sign(binaryPath, CustomSignCert, CustomSignKey);
                        break;

                    // No signing tool is run here: the built archive is reopened and the META-INF
                    // folder saved at import is added back under META-INF.
                    case TenProjectSignType.KeepOldSignature:
                        Logger.Log("Signing with old signature");

                        var metaInf = Path.Combine(MiscPath, "Original files", "META-INF");
                        if (!Directory.Exists(metaInf))
                        {
                            Logger.LogError(
                                ProjectName +
                                ": Can't find old signature, please re-import the binary or select a different sign option!",
                                "");
                            buildTask.FinishTask("Signing binary failed!", TaskResult.Failed);
                            return false;
                        }

                        // Reopens the file just written and saves it to the same path with the old
                        // signature folder added.
                        var ownzip = new ZipFile(binaryPath);
                        ownzip.AddDirectory(metaInf, "META-INF");
                        ownzip.Save(binaryPath);

                        signSucceeded = true;
                        break;

                    // signSucceeded stays false, so the check below fails the build.
                    default:
                        Logger.LogFatalError("Non existing sign method selected!");
                        break;
                }

                if (!signSucceeded)
                {
                    Logger.LogError(ProjectName + ": Signing binary failed!", "");
                    buildTask.FinishTask("Signing binary failed!", TaskResult.Failed);
                    return false;
                }
            }

            // Zipalign runs after signing and works on the file at binaryPath.
            if (UseZipalign)
            {
                //Zipalign the binary
                buildTask.Message = "Zipaligning binary";

                if (!ToolWrapper.ZipalignTool.Zipalign(binaryPath))
                {
                    Logger.LogError(ProjectName + ": Zipaligning binary failed!", "");
                    buildTask.FinishTask("Zipaligning binary failed!", TaskResult.Failed);
                    return false;
                }
            }

            if (CreateJavaCode)
            {
                //Create java source
                buildTask.Message = "Generating Java sources (This might take very long)";
                // Here the sources come from the newly built binary rather than from the imported
                // one.
                ToolWrapper.JavaSource.JavaGenerator.GenerateJavaSources(binaryPath,
                                                                         Path.Combine(MiscPath, "JavaSrc"));
                ReloadJavaDocuments();
            }

            buildTask.FinishTask("", TaskResult.Success);
            Logger.LogSuccess(ProjectName + ": Binary successfully built! Path: " + binaryPath);

            // Refreshes the workspace commands after a successful build.
            MainViewModel.Workspace.UpdateCommands();
            return true;
        }

        /// <summary>
        /// Works in two passes. The first pass checks every entry and throws an IOException before
        /// any file is written. For example, with base C:\data\ the base path is C:\data and the
        /// prefix is C:\data\; entry a/b.txt resolves to C:\data\a\b.txt and passes, while ../x
        /// resolves to C:\x and throws. An entry that resolves to the base folder itself also
        /// passes.
        /// </summary>
        private static void ExtractAllWithin(ZipFile zip, string baseFolder)
        {
            // A null or empty folder means the current directory; trailing separators are trimmed
            // so the prefix always ends in exactly one separator.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var basePrefix = basePath + Path.DirectorySeparatorChar;

            foreach (var entry in zip.Entries)
            {
                var target = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
                // Paths are compared case-insensitively.
                if (!target.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(target.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                                   basePath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new IOException("Archive entry '" + entry.FileName + "' points outside the extraction folder.");
                }
            }

            foreach (var entry in zip.Entries)
            {
                // Existing files are overwritten without prompting, so a re-import replaces
                // earlier contents with the same names.
                entry.Extract(baseFolder, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        /// <summary>
        /// Reloads only the open documents that are JavaDocument instances; other open documents
        /// are left untouched.
        /// </summary>
        private void ReloadJavaDocuments()
        {
            foreach (var doc in MainViewModel.Workspace.OpenDocuments)
            {
                if (doc is JavaDocument)
                {
                    doc.ReloadContent();
                }
            }
        }

        /// <summary>
        /// Does nothing unless Java generation is enabled and DataPath/smali exists. Otherwise it
        /// starts a background task that assembles the current smali into a dex file in a random
        /// temp folder. Java sources are generated from that dex file, so edited smali shows up
        /// without a full build. Exceptions are caught, logged and reported as a failed task.
        /// </summary>
        public void GenerateJavaSources()
        {
            if (!CreateJavaCode)
                return;

            var smaliDataPath = Path.Combine(DataPath, "smali");
            if (!Directory.Exists(smaliDataPath))
                return;

            Logger.Log("Generating java sources");

            TaskManager.StartTask(
                "Generate Java sources",
                (task) =>
                    {
                        try
                        {
                            var path = FileSystem.GetRandomTmpFolder(6);
                            Directory.CreateDirectory(path);

                            task.Message = "Generating dex file";
                            var dexPath = Path.Combine(path, "classes.dex");

                            var smaliResult = ToolWrapper.SmaliTool.Smali(smaliDataPath, (int)APILevel, dexPath, AdditionalSmaliArgs);
                            if (!smaliResult.Succeeded)
                            {
                                MainViewModel.Workspace.RegisterBuildErrors(BuildErrorParser.ParseBuildErrors(BuildErrorSource.Smali, ProjectName, smaliResult.Messages));
                                Logger.LogError(ProjectName + ": Compiling sourcecode failed!", "");
                                task.FinishTask("Generating dex file failed!", TaskResult.Failed);
                                return;
                            }

                            task.Message = "Generating java sources";
                            ToolWrapper.JavaSource.JavaGenerator.GenerateJavaSources(dexPath,
                                                                                     Path.Combine(MiscPath, "JavaSrc"));
                            ReloadJavaDocuments();

                            Logger.LogSuccess("Successfully generated java sources!");
                            task.FinishTask("", TaskResult.Success);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ProjectName + ": Generating java sources failed! Exception: " + ex.Message, "");
                            task.FinishTask("Generating java sources failed!", TaskResult.Failed);
                        }
                    });
        }

        /// <summary>
        /// Recursively removes DataPath/build; a failure only logs a warning.
        /// </summary>
        private void Delete()
        {
            var buildPath = Path.Combine(DataPath, "build");
            if (Directory.Exists(buildPath))
            {
                try
                {
                    Directory.Delete(buildPath, true);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(
                        string.Format("Can't delete folder: '{0}', Exception: '{1}'",
                                      Path.GetDirectoryName(buildPath), ex.Message));
                }
            }
        }

        /// <summary>
        /// Runs the base class cleanup.
        /// </summary>
        private void DeleteLight()
        {
            base.CleanUp();
        }

        /// <summary>
        /// The base cleanup runs synchronously; deleting the build folder then moves to the thread
        /// pool. Because the method is async void, it returns at the await and the build folder may
        /// still exist at that point.
        /// </summary>
        public async override void CleanUp()
        {
            DeleteLight();
            await Task.Run(() => Delete());
        }

        public override XmlSettingsObject GetXmlSettings()
        {
            // The keys written here must match those read in LoadXmlSettings so that settings
            // survive a save and reload.
            XmlSettingsObject settings = base.GetXmlSettings();
            settings.AddSetting("generatejavasource", CreateJavaCode);
            settings.AddSetting("additionalsmaliargs", AdditionalSmaliArgs);
            settings.AddSetting("additionalbaksmaliargs", AdditionalBakSmaliArgs);
            return settings;
        }
    }
}
