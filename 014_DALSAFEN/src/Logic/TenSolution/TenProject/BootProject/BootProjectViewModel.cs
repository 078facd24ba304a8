/*
 * Manages a boot-image project. Initialize creates the project file if it is missing, loads the
 * base settings and attaches a settings pane. Import unpacks a boot image into DataPath, and build
 * repacks that folder into a binary. Before a build, the ramdisk listing in DataPath's config.xml
 * is checked against the ramdisk-extracted folder: every listed entry must be well formed and must
 * exist, while files on disk that the listing omits only produce warnings. CheckProjectSettings
 * converts a config.xml that fails to parse by wrapping its content in one root element, and the
 * ramdisk check runs it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using LogFramework;
using Microsoft.Win32;
using TaskFramework;
using Utilities;
using DALSAFEN.Logic.Misc;
using DALSAFEN.Windows.MainWindow.ViewModel;
using ToolWrapper;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using TaskStatus = TaskFramework.TaskStatus;


namespace DALSAFEN.Logic.TenSolution.TenProject.BootProject
{
    public sealed class BootProjectViewModel : TenProjectViewModel
    {
        /// <summary>
        /// Passes TenProjectType.Boot to the base, which fixes the project kind for this class.
        /// </summary>
        public BootProjectViewModel( MainViewModel mainViewModel, string path ) : base( mainViewModel, path, TenProjectType.Boot )
        {
        }

        /// <inheritdoc />
        public override void Initialize()
        {
            // A missing project file is created first so that LoadBaseSettings has something to
            // read.
            if (!File.Exists( ProjectPath ))
            {
                CreateNewProjectFile();
            }
            TenProjectValues values = LoadBaseSettings();
            // On a null result the method returns before the pane is created and before
            // IsProjectLoaded is set, so BuildBinary will later refuse to build this project.
            if (values == null)
            {
                Logger.LogError( "Can't load project settings! Project: " + ProjectPath );
                return;
            }
            SettingsPane = new BootProjectSettingsPaneViewModel( ProjectName, this );

            LoadProjectFilesAsync();

            // This is set last, only once settings and the pane exist; BuildBinary checks this
            // flag.
            IsProjectLoaded = true;
        }

        public static XmlSettingsObject GetStaticDefaultSettings()
        {
            // Returns a new, empty object on every call, so callers never share one default
            // instance.
            return new XmlSettingsObject();
        }

        /// <inheritdoc />
        protected override XmlSettingsObject GetDefaultSettings()
        {
            return GetStaticDefaultSettings();
        }

        /// <inheritdoc />
        public override void LoadXmlSettings( XmlSettingsObject settings )
        {
            // Adds nothing to the base implementation.
            base.LoadXmlSettings( settings );
        }

        /// <inheritdoc />
        public override void CheckProjectSettings()
        {
            // config.xml is read directly from DataPath, the same folder that import unpacks into.
            string path = Path.Combine( DataPath, "config.xml" );
            // A missing file is logged only at debug level and is not treated as an error here.
            if (!File.Exists( path ))
            {
                Logger.LogDebug( "Can't find config.xml of boot image, probably no data imported!" );
                return;
            }

            try
            {
                // The file is loaded only to test whether it parses; the result is discarded.
                XDocument.Load( path );
            }
            catch (XmlException e)
            {
                string data = File.ReadAllText( path );
                // Strips every single-line declaration of the form <?xml ...?>, because the text
                // is about to be nested inside a new document that writes its own declaration.
                data = Regex.Replace( data, @"\<\?xml .+?\?\>", "" ).Trim();
                string tmpFile = FileSystem.GetRandomTmpFile();
                Directory.CreateDirectory( Path.GetDirectoryName( tmpFile ) );
                // The old content is written raw under one Bootimg root. For example, a file whose
                // top level holds two sibling elements fails to parse because it has several
                // roots, but it parses once both sit under Bootimg.
                XmlWriter writer = XmlWriter.Create( tmpFile );
                writer.WriteStartDocument();
                writer.WriteStartElement( "Bootimg" );
                writer.WriteRaw( data );
                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
                try
                {
                    // Reparsing the temporary file confirms the wrapped text is well formed before
                    // it overwrites config.xml. If it still fails, config.xml is left as it was
                    // and only an error is logged.
                    XDocument xDoc = XDocument.Load( tmpFile );
                    xDoc.Save( path );
                }
                catch (Exception ex)
                {
                    Logger.LogError( "Converting old config.xml file failed, Exception: " + ex.Message );
                }
            }
        }

        /// <inheritdoc />
        protected override async Task<bool> ImportFilesAsync( string binaryPath )
        {
            // The unpacking runs on a thread-pool thread through Task.Run, and the awaited bool
            // from that work is returned.
            return await Task.Run( () =>
            {
                Logger.LogDebug( "Decompiling: " + binaryPath );
                string start = Logger.StartPerformanceLogger();

                // A progress task is registered. Both outcomes finish it, and the failure outcome
                // uses TaskResult.Failed.
                AsyncTask task = TaskManager.StartTask( "Decompiling binary" );
                task.Message = "Unpacking boot image";
                task.Status = TaskStatus.RunningIndeterminate;
                // The boot image is unpacked into DataPath, the folder that CheckProjectSettings
                // and CheckBootFiles read from.
                bool success = BootImgTools.UnpackBootImg( binaryPath, DataPath );
                if (!success)
                {
                    Logger.LogError( ProjectName + ": Unpacking boot image failed!" );
                    task.FinishTask( "Unpacking boot image failed!", TaskResult.Failed );
                    return false;
                }
                task.FinishTask();

                Logger.LogSuccess( ProjectName + ": File import succeeded!" );
                // Performance is logged only for a successful import, measured from the marker
                // taken at the start.
                Logger.LogPerformance( start, "FileImport" );
                return true;
            } );
        }

        /// <inheritdoc />
        protected override bool BuildBinary( string binaryPath )
        {
            // Settings are saved before any check, so they are written even when the build is
            // refused below.
            SaveSettings();


            // The task is started before the checks so that each refusal below can finish it as
            // Failed.
            AsyncTask task = TaskManager.StartTask( "Building " + ProjectName );
            if (!IsProjectLoaded)
            {
                Logger.LogError( ProjectName + ": Can't build binary as project is not loaded!" );
                task.FinishTask( "Building binary failed, project is not loaded!", TaskResult.Failed );
                return false;
            }
            // A missing successful import only produces a warning; the ramdisk check below decides
            // whether building goes on.
            if (!HasSuccessfulImport)
            {
                Logger.LogWarning( ProjectName + ": Can't detect a successful import, building the project might fail!" );
            }
            // A malformed or missing ramdisk entry stops the build here, before the old binary is
            // touched.
            if (!CheckBootFiles())
            {
                Logger.LogError( "Error while validating ramdisk!" );
                task.FinishTask( "Error while validating ramdisk!", TaskResult.Failed );
                return false;
            }

            string binDir = Path.GetDirectoryName( binaryPath );
            if (!Directory.Exists( binDir ))
            {
                Directory.CreateDirectory( binDir );
            }
            // If the old binary cannot be deleted, only a warning is logged and repacking is still
            // attempted.
            try
            {
                if (File.Exists( binaryPath ))
                {
                    Logger.LogDebug( ProjectName + ": Deleting old binary file" );
                    File.Delete( binaryPath );
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning( ProjectName + ": Error while deleting old file: " + e.Message );
            }

            task.Message = "Repacking boot image";
            task.Status = TaskStatus.RunningIndeterminate;
            Logger.LogDebug( ProjectName + ": Repacking boot image" );
            // Repacks the contents of DataPath into binaryPath.
            bool success = BootImgTools.RePackBootImg( DataPath, binaryPath );
            if (!success)
            {
                Logger.LogError( ProjectName + ": Repacking boot image failed!" );
                task.FinishTask( "Repacking boot image failed!", TaskResult.Failed );
                return false;
            }

            task.FinishTask();
            Logger.LogSuccess( "Binary successfully built! Path: " + binaryPath );

            // Lets the workspace refresh its commands after a successful build.
            MainViewModel.Workspace.UpdateCommands();
            return true;
        }

        /// <summary>
        /// Returns false if config.xml is missing or unparseable, if it lacks a root or a Files
        /// element, or if any entry is malformed or points to something missing. Files or folders
        /// on disk that the config does not list only produce warnings, and the method still
        /// returns true.
        /// </summary>
        private bool CheckBootFiles()
        {
            // Runs the old-format conversion first, so a config that only needs wrapping will
            // parse below.
            CheckProjectSettings();
            string configPath = Path.Combine( DataPath, "config.xml" );
            if (!File.Exists( configPath ))
            {
                Logger.LogError( "Can't find boot image config file!" );
                return false;
            }
            XDocument config;
            try
            {
                // SetLineInfo gives GetLineNumber real positions for the error messages below;
                // without it they would report 0.
                config = XDocument.Load( configPath, LoadOptions.SetLineInfo );
            }
            catch (XmlException e)
            {
                Logger.LogError( "Can't load config.xml. Did you re-import your boot image after upgrading DALSAFEN?" );
                Logger.LogDebug( "Exception: " + e.Message );
                return false;
            }
            XElement root = config.Root;
            if (root == null)
            {
                Logger.LogError( "Boot image config file has no root element" );
                return false;
            }
            XElement files = root.Element( "Files" );
            if (files == null)
            {
                Logger.LogError( "Boot image config file has no 'Files' element" );
                return false;
            }
            string directory = Path.Combine( DataPath, "ramdisk-extracted" );
            // Each child's element name (File, Folder or Symlink) picks the check below. Children
            // with other names still go through the attribute checks and are then ignored.
            var elements = files.Elements();
            List<string> referencedFiles = new List<string>();
            List<string> referencedFolders = new List<string>();

            // Errors set this flag and continue instead of returning, so every bad entry is
            // reported in one run.
            bool fail = false;
            foreach (var element in elements)
            {
                string type = element.Name.ToString();
                var nameAttr = element.Attribute( "Name" );
                if (nameAttr == null)
                {
                    Logger.LogError( "Missing 'Name' attribute! Line: " + element.GetLineNumber() );
                    fail = true;
                    continue;
                }
                string name = nameAttr.Value;
                if (string.IsNullOrEmpty( name ))
                {
                    Logger.LogError( "Empty 'Name' attribute! Line: " + element.GetLineNumber() );
                    fail = true;
                    continue;
                }
                var modeAttr = element.Attribute( "Mode" );
                if (modeAttr == null)
                {
                    Logger.LogError( string.Format( "Missing 'Mode' attribute! Name: '{0}', line: {1}", name, element.GetLineNumber() ) );
                    fail = true;
                    continue;
                }
                // Mode must be present and non-empty, but its value is not otherwise used here.
                string mode = modeAttr.Value;
                if (string.IsNullOrEmpty( mode ))
                {
                    Logger.LogError( string.Format( "Empty 'Mode' attribute! Name: '{0}', line: {1}", name, element.GetLineNumber() ) );
                    fail = true;
                    continue;
                }

                string filePath;
                string folderPath;
                switch (type)
                {
                    case "File":
                        // Names are resolved against ramdisk-extracted and normalized by
                        // GetFullPath, which collapses '.' and '..' segments, so they can be
                        // compared with the enumerated paths below.
                        filePath = Path.GetFullPath( Path.Combine( directory, name ) );
                        if (!File.Exists( filePath ))
                        {
                            Logger.LogError( string.Format( "Can't find referenced ramdisk file: '{0}', line: {1}", filePath, element.GetLineNumber() ) );
                            fail = true;
                            // Inside the switch, continue moves on to the next element of the
                            // foreach.
                            continue;
                        }
                        referencedFiles.Add( filePath );
                        break;
                    case "Folder":
                        folderPath = Path.GetFullPath( Path.Combine( directory, name ) );
                        if (!Directory.Exists( folderPath ))
                        {
                            Logger.LogError( string.Format( "Can't find referenced ramdisk folder: '{0}', line: {1}", folderPath, element.GetLineNumber() ) );
                            fail = true;
                            continue;
                        }
                        // '.' names the ramdisk root itself, which EnumerateDirectories never
                        // returns. The root is therefore checked for existence but not counted.
                        if (name == ".")
                            continue;
                        referencedFolders.Add( folderPath );
                        break;
                    case "Symlink":
                        var targetAttr = element.Attribute( "Target" );
                        if (targetAttr == null)
                        {
                            Logger.LogError( string.Format( "Missing 'Target' attribute on symlink! Name: '{0}', line: {1}", name, element.GetLineNumber() ) );
                            fail = true;
                            continue;
                        }
                        string target = targetAttr.Value;
                        if (string.IsNullOrEmpty( target ))
                        {
                            Logger.LogError( string.Format( "Empty 'Target' attribute on symlink! Name: '{0}', line: {1}", name, element.GetLineNumber() ) );
                            fail = true;
                        }
                        else
                        {
                            string srcPath = Path.GetFullPath( Path.Combine( directory, name ) );
                            // A missing symlink source is only logged at debug level and does not
                            // fail the check; its path is still counted as a referenced file.
                            if (!File.Exists( srcPath ))
                            {
                                Logger.LogDebug( string.Format( "Can't find referenced symlink source file: '{0}', line: {1}", srcPath, element.GetLineNumber() ) );
                            }
                            referencedFiles.Add( srcPath );
                        }
                        break;
                }
            }
            // The method stops only after the loop, once the errors of every entry have been
            // logged.
            if (fail)
                return false;

            // These are recursive listings of everything actually present in ramdisk-extracted.
            var existingFiles = Directory.EnumerateFiles( directory, "*", SearchOption.AllDirectories ).ToList();
            var existingFolders = Directory.EnumerateDirectories( directory, "*", SearchOption.AllDirectories ).ToList();
            // The detailed comparison runs only when the counts differ; equal counts are accepted
            // without comparing paths. Each referenced path is removed from the disk list, so
            // whatever remains is on disk but not in the config. Paths are compared as exact
            // strings.
            if (referencedFiles.Count != existingFiles.Count)
            {
                foreach (string file in referencedFiles)
                {
                    if (!existingFiles.Contains( file ))
                    {
                        Logger.LogFatalError( "Referenced file not found on disk, can't happen in theory..." );
                    }
                    else
                    {
                        existingFiles.Remove( file );
                    }
                }
                // Leftover files produce warnings but do not fail validation.
                if (existingFiles.Count > 0)
                {
                    foreach (string file in existingFiles)
                    {
                        Logger.LogWarning( string.Format( "Found unreferenced ramdisk file! Path: '{0}'", file ) );
                    }
                }
            }
            // Folders use the same count-then-subtract comparison. The '.' root was left out of
            // referencedFolders so that it matches the enumeration.
            if (referencedFolders.Count != existingFolders.Count)
            {
                foreach (string folder in referencedFolders)
                {
                    if (!existingFolders.Contains( folder ))
                    {
                        Logger.LogFatalError( "Referenced folder not found on disk, can't happen in theory..." );
                    }
                    else
                    {
                        existingFolders.Remove( folder );
                    }
                }
                if (existingFolders.Count > 0)
                {
                    foreach (string folder in existingFolders)
                    {
                        Logger.LogWarning( string.Format( "Found unreferenced ramdisk folder! Path: '{0}'", folder ) );
                    }
                }
            }

            Logger.LogDebug( "Ramdisk successfully validated" );
            return true;
        }

        /// <inheritdoc />
        public override bool PushApk()
        {
            // Only logs a warning and returns true; nothing is sent to a device for this project
            // type.
            Logger.LogWarning( "Boot projects do not support the 'Push to device' feature!" );
            return true;
        }

        /// <inheritdoc />
        public override XmlSettingsObject GetXmlSettings()
        {
            // Adds nothing to the base implementation.
            return base.GetXmlSettings();
        }
    }
}
