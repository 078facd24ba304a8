/*
 * Manages an M10-type project: it creates or loads the project file, imports a binary into
 * editable files and builds a binary back from them. Import unzips the binary into DataPath and
 * decodes each .m10 file. It also decompresses the images of the .x10 files, deletes the unpacked
 * META-INF and extracts the original archive under MiscPath. Build recompresses changed images in
 * DataPath, copies DataPath to a temporary folder and encodes every .x10 file there. It then
 * rezips, optionally signs and zipaligns the result. The keep-old-signature option relies on the
 * archive extracted at import, and builds are refused until Initialize has set IsProjectLoaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppSettings;
using LogFramework;
using M10Framework;
using M10Structure2.Images;
using TaskFramework;
using ToolWrapper;
using DALSAFEN.Logic.Misc;
using DALSAFEN.Windows.MainWindow;
using DALSAFEN.Windows.MainWindow.ViewModel;
using Utilities;
using TaskStatus = TaskFramework.TaskStatus;

namespace DALSAFEN.Logic.TenSolution.TenProject.M10Project
{
    public sealed class M10ProjectViewModel : TenProjectViewModel
    {
        public M10ProjectViewModel(MainViewModel mainViewModel, string path)
            : base(mainViewModel, path, TenProjectType.M10)
        {
        }

        #region Public methods

        public override void Initialize()
        {
            // A missing project file is created first, so LoadBaseSettings always has a file to
            // read.
            if (!File.Exists(ProjectPath))
            {
                CreateNewProjectFile();
            }

            TenProjectValues settings = LoadBaseSettings();

            // On failure IsProjectLoaded stays false and SettingsPane is not created, so
            // BuildBinary will later refuse with "project is not loaded".
            if (settings == null)
            {
                Logger.LogError("Can't load project settings! Project: " + ProjectPath);
                return;
            }

            SettingsPane = new M10ProjectSettingsPaneViewModel(ProjectName, this);

            // This call is not awaited, so IsProjectLoaded becomes true without waiting for the
            // project files to finish loading.
            LoadProjectFilesAsync();

            IsProjectLoaded = true;
        }

        /// <summary>
        /// Static, so the defaults are available without an instance; the only default is the push
        /// path "/system/app/".
        /// </summary>
        public static XmlSettingsObject GetStaticDefaultSettings()
        {
            XmlSettingsObject settings = new XmlSettingsObject();

            settings.AddSetting("pushpath", "/system/app/");

            return settings;
        }

        protected override XmlSettingsObject GetDefaultSettings()
        {
            return GetStaticDefaultSettings();
        }

        public override void LoadXmlSettings(XmlSettingsObject settings)
        {
            base.LoadXmlSettings(settings);
        }

        public override void CheckProjectSettings()
        {
            // nothing to do
        }

        /// <summary>
        /// The whole import runs on a thread-pool thread via Task.Run. It returns false only when
        /// unzipping fails; failed .m10 decodes and failed extraction of the original archive are
        /// logged but still end in true.
        /// </summary>
        protected override async Task<bool> ImportFilesAsync(string binaryPath)
        {
            return await Task.Run(() =>
                {
                    Logger.LogDebug("Decompiling: " + binaryPath);

                    string perfId = Logger.StartPerformanceLogger();
                    // The task is finished with Failed on the unzip error path and with success at
                    // the end; it is the user-visible progress for the import.
                    AsyncTask importTask = TaskManager.StartTask("Decompiling binary");

                    // Unzip the binary
                    importTask.Message = "Unzipping binary";
                    bool unzipStatus = ZipTool.UnzipAPK(binaryPath, DataPath);

                    if(!unzipStatus)
                    {
                        Logger.LogError(ProjectName + ": Error while unzipping binary! Please check the log for further information.");
                        importTask.FinishTask("Unzipping binary failed!", TaskResult.Failed);
                        return false;
                    }

                    // Decompile the M10 files
                    importTask.Message = "Decompiling M10 files";
                    importTask.Status = TaskStatus.RunningProgress;

                    // The list is materialised so its count can drive the progress fraction;
                    // subfolders are searched too.
                    List<string> files = Directory.EnumerateFiles(DataPath, "*.m10", SearchOption.AllDirectories)
                                                  .ToList();
                    // With no .m10 files the loop below never runs, so the division in the
                    // progress update is never reached with a zero count.
                    int fileCount = files.Count();
                    int iterations = 0;
                    Logger.LogDebug(ProjectName + string.Format(": Found {0} M10 files", fileCount));

                    // Go through the M10 files
                    foreach(string file in files)
                    {
                        // A search pattern with a three-letter extension also matches longer
                        // extensions that begin with it, such as ".m10x". This exact,
                        // case-sensitive comparison keeps only ".m10" files.
                        if(Path.GetExtension(file) != ".m10")
                        {
                            continue;
                        }

                        bool m10DecodeStatus = M10Transformer.Decode(file, ExternalSettings.Instance.ForceM10Decompile, MainViewModel.Workspace.IsDevModeEnabled);

                        if(m10DecodeStatus)
                        {
                            // The source .m10 file is removed only when decoding succeeds, so
                            // files that failed to decode stay in DataPath.
                            File.Delete(file);
                            Logger.LogDebug(ProjectName + ": M10 file successfully decompiled");
                        }else
                        {
                            Logger.LogError(ProjectName + ": Decompiling M10 file  failed!");
                        }

                        ++iterations;
                        // Failed files are counted too. With 3 files, progress becomes 1/3, 2/3
                        // and then 1.0.
                        importTask.Progress = iterations/(float) fileCount;
                    }

                    importTask.Status = TaskStatus.RunningIndeterminate;
                    importTask.Message = "Decompiling M10 images";

                    Logger.LogDebug(ProjectName + ": Decompiling M10 images");

                    // Decompress all M10 images
                    IEnumerable<string> m10Files = Directory.EnumerateFiles(DataPath, "*.x10",
                                                                              SearchOption.AllDirectories);
                    // Every .x10 file found under DataPath after the decode loop has its images
                    // decompressed; no status is checked here.
                    foreach(string file in m10Files)
                    {
                        M10ImageCompressor.DecompressImages(file);
                    }

                    // This prevents us from getting unpacked META-INF
                    string oldSignatureFolder = Path.Combine(DataPath, "META-INF");
                    // Deleting this folder keeps the unpacked signature out of DataPath, and so
                    // out of later builds. If deletion fails, only a warning is logged and the
                    // import continues.
                    if(Directory.Exists(oldSignatureFolder))
                    {
                        try
                        {
                            Directory.Delete(oldSignatureFolder, true);
                        }
                        catch(Exception ex)
                        {
                            Logger.LogWarning("Can't delete old signature from the data dir, 'Keep old signature' might not work properly. Exception: " + ex.Message);
                        }
                    }

                    // Extract the original APK into the misc folder
                    string miscFolder = Path.Combine(MiscPath, "Original files");
                    // CreateDirectory does nothing if the folder exists, and OverwriteSilently
                    // lets a re-import replace the earlier copy.
                    Directory.CreateDirectory(miscFolder);

                    try
                    {
                        Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(binaryPath);
                        // The build's KeepOldSignature case reads META-INF and AndroidManifest.xml
                        // from this copy. If extraction fails, that option later fails with "Can't
                        // find old signature".
                        zip.ExtractAll(miscFolder, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ProjectName + ": Error while extracting original binary files. Exception: " + ex.Message);
                        Logger.LogWarning(ProjectName + ": You won't be able to use the 'keep old signature' option!");
                    }

                    // Done
                    importTask.FinishTask();
                    Logger.LogSuccess(ProjectName + ": File import succeeded!");

                    Logger.LogPerformance(perfId, "FileImport");

                    return true;
                });

        }

        protected override bool BuildBinary(string binaryPath)
        {
            // Settings are saved before any check, so they are written even when the build is then
            // refused.
            SaveSettings();

            AsyncTask buildTask = TaskManager.StartTask("Building " + ProjectName);

            // The task is started before this check, so even this refusal shows up as a failed
            // task.
            if(!IsProjectLoaded)
            {
                Logger.LogError(ProjectName + ": Can't build binary as project is not loaded!");
                buildTask.FinishTask("Building binary failed, project is not loaded!", TaskResult.Failed);
                return false;
            }

            // A missing successful import only produces a warning; the build continues.
            if(!HasSuccessfulImport)
            {
                Logger.LogWarning(ProjectName + ": Can't detect a successful import, building the project might fail!");
            }

            // Create folder if it doesn't exist
            string folder = Path.GetDirectoryName(binaryPath);
            if(!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // Delete old APK if exists
            try
            {
                // If the old binary can't be deleted, only a warning is logged and the build
                // continues toward writing the same path.
                if (File.Exists(binaryPath))
                {
                    Logger.LogDebug(ProjectName + ": Deleting old binary file");
                    File.Delete(binaryPath);
                }
            }
            catch(Exception ex)
            {
                Logger.LogWarning(ProjectName + ": Error while deleting old file: " + ex.Message);
            }

            buildTask.Message = "Compiling changed M10 pictures";

            Logger.LogDebug(ProjectName + ": Compiling changed M10 pictures");
            IEnumerable<string> m10Files = Directory.EnumerateFiles(DataPath, "*.x10", SearchOption.AllDirectories);
            foreach (string file in m10Files)
            {
                // Images are recompressed in DataPath itself, before the copy below, so the
                // temporary copy picks up the new data. The second argument is true for unlicensed
                // users.
                M10ImageCompressor.CompressChangedImages(file, !LicenseManager.IsLicensed()); // Force M10 version 1 for unlicensed users
            }

            // Create a temporary pack directory
            buildTask.Message = "Preparing build process";
            // Encoding works on a copy in a randomly named temp folder (six-character name), so
            // the editable files in DataPath are not touched by the build.
            string packPath = Path.Combine(Path.GetTempPath(), Utilities.FileSystem.GetRandomName(6));

            try
            {
                Logger.LogDebug(string.Format("{0}: Copying '{1}' to '{2}'", ProjectName, DataPath, packPath));
                Utilities.FileSystem.CopyDirectory(DataPath, packPath);
            }
            catch (Exception ex)
            {
                Logger.LogError(ProjectName + ": Error while preparing build process. Exception: " + ex.Message);
                buildTask.FinishTask("Preparing build process failed!", TaskResult.Failed);
                return false;
            }

            buildTask.Message = "Compiling M10 files";
            buildTask.Status = TaskStatus.RunningProgress;

            // Compile M10 files
            List<string> m10EncodeFiles = Directory.EnumerateFiles(packPath, "*.x10", SearchOption.AllDirectories).ToList();
            // With zero .x10 files the loop is skipped and no progress division happens.
            int count = m10EncodeFiles.Count();
            int iterations = 0;
            foreach (string file in m10EncodeFiles)
            {
                // The first failed encode aborts the whole build and leaves the temporary folder
                // in place.
                bool status = M10Transformer.Encode(file, ExternalSettings.Instance.IgnoreM10SyntaxErrors, MainViewModel.Workspace.IsDevModeEnabled);

                if (!status)
                {
                    Logger.LogError(ProjectName + ": Compiling M10 files failed!");
                    buildTask.FinishTask("Compiling M10 files failed", TaskResult.Failed);
                    return false;
                }

                try
                {
                    // After a successful encode, the whole folder containing the .x10 file is
                    // removed from the temporary copy. A failure here is logged only at debug
                    // level.
                    Directory.Delete(Path.GetDirectoryName(file), true);
                }
                catch (Exception ex)
                {
                    Logger.LogDebug(ProjectName + ": Can't delete M10 working folder, exception: " + ex.Message);
                }

                ++iterations;
                // With 4 files, progress goes 0.25, 0.5, 0.75, 1.0.
                buildTask.Progress = (float)iterations / (float)count;
            }

            buildTask.Message = "Creating binary file";
            buildTask.Status = TaskStatus.RunningIndeterminate;
            // Zip everything
            ZipTool.RezipAPK(packPath, binaryPath);

            // remove temporary packing directories
            try
            {
                Directory.Delete(packPath, true);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ProjectName + ": Can't delete temporary files, exception: " + ex.Message);
            }

            // Sign apk
            if (UseSign)
            {
                buildTask.Message = "Signing binary";

                // Status starts false, so the default case, which only logs, makes the check after
                // the switch fail the build.
                bool status = false;

                // Test key
                switch (SignType)
                {
                    case TenProjectSignType.TestKeys:
                        Logger.LogDebug("Signing with test keys");
                        // Test keys are read from External\Sign under the application's main
                        // directory.
                        string keyPath = Path.Combine(MainViewModel.MainDirectory, @"External\Sign", "key.pk8");
                        string certPath = Path.Combine(MainViewModel.MainDirectory, @"External\Sign", "certificate.pem");
                        status = SignTool.Sign(binaryPath, certPath, keyPath);
                        break;
                    case TenProjectSignType.OwnKeys:
                        Logger.LogDebug("Signing with custom keys");
                        // Both a certificate and a key path must be set; they come from the
                        // settings pane buttons.
                        if (string.IsNullOrEmpty(CustomSignCert) || string.IsNullOrEmpty(CustomSignKey))
                        {
                            Logger.LogError(ProjectName + ": Please select a custom key and certificate!");
                            buildTask.FinishTask("Signing binary failed!", TaskResult.Failed);
                            return false;
                        }
                        Logger.LogDebug("Custom cert: " + CustomSignCert);
                        Logger.LogDebug("Custom key: " + CustomSignKey);
                        status = SignTool.Sign(binaryPath, CustomSignCert, CustomSignKey);
                        break;
                    // No signing tool runs here: the original signature files from import are put
                    // back into the new archive, which is why the new manifest is discarded.
                    case TenProjectSignType.KeepOldSignature:
                        Logger.Log("Signing with old signature");
                        Logger.Log("Changes to AndroidManifest.xml will be discarded!");

                        // set status true because we will not actually sign the binary
                        status = true;

                        // Copy old META-INF and AndroidManifest.xml to apk

                        string oldSignatureDirectory = Path.Combine(MiscPath, "Original files", "META-INF");
                        if (!Directory.Exists(oldSignatureDirectory))
                        {
                            Logger.LogError(ProjectName + ": Can't find old signature, please re-import the binary or select a different sign option!");
                            buildTask.FinishTask("Signing binary failed!", TaskResult.Failed);
                            return false;
                        }

                        // manifest files have to be at the apk root, all the rest in the meta-inf directory
                        string oldManifestPath = Path.Combine(MiscPath, "Original files", "AndroidManifest.xml");
                        if (!File.Exists(oldManifestPath))
                        {
                            Logger.LogError("Can't find old 'AndroidManifest.xml', please re-import the binary or select a different sign option!");
                            buildTask.FinishTask("Signing binary failed!", TaskResult.Failed);
                            return false;
                        }

                        // The freshly zipped binary is reopened. The old META-INF folder is added,
                        // the new manifest entry is replaced by the original one at the archive
                        // root, and the archive is saved over itself.
                        Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(binaryPath);
                        zip.AddDirectory(oldSignatureDirectory, "META-INF");
                        zip.RemoveEntry("AndroidManifest.xml"); // remove the binary (new) manifest
                        zip.AddFile(oldManifestPath, "");
                        zip.Save(binaryPath);
                        break;
                    default:
                        Logger.LogFatalError("Non existing sign method selected!");
                        break;
                }

                if (!status)
                {
                    Logger.LogError(ProjectName + ": Signing binary failed!");
                    buildTask.FinishTask("Signing binary failed!", TaskResult.Failed);
                    return false;
                }
            }

            // Zipalign binary
            buildTask.Message = "Zipaligning binary";
            // Zipalign runs after signing on every path that reaches this point, including
            // unsigned builds; its failure fails the build.
            if (!ZipalignTool.Zipalign(binaryPath))
            {
                Logger.LogError(ProjectName + ": Zipaligning binary failed!");
                buildTask.FinishTask("Zipaligning binary failed!", TaskResult.Failed);
                return false;
            }

            buildTask.FinishTask();
            Logger.LogSuccess("Binary successfully built! Path: " + binaryPath);
            // Commands are refreshed only after a successful build.
            MainViewModel.Workspace.UpdateCommands();
            return true;
        }

        #endregion


        #region XML Save/Load

        public override XmlSettingsObject GetXmlSettings()
        {
            return base.GetXmlSettings();
        }

#endregion
    }
}
