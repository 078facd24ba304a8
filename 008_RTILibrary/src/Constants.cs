/*
 * Holds the fixed strings for a meta.xml settings file: its element and attribute names, the
 * setting keys, tool and signing file names, and the names read from an Android manifest. Because
 * these are const, each value is compiled into any assembly that uses it, so changing one means
 * rebuilding those assemblies.
 */
namespace RTILibrary
{
    public static class Constants
    {
        public const string MetaFileName = "meta.xml";
        public const string SettingsParentElement = "Settings";
        public const string SettingsElement = "Setting";
        public const string SettingsNameElement = "Name";
        public const string ValueElement = "Value";
        public const string ApkToolPathSetting = "ApkToolPath";
        public const string SignMethodSetting = "SignMethod";
        public const string TargetVersionSetting = "TargetVersion";
        public const string PackageNameSetting = "PackageName";
        public const string UseZipalignSetting = "UseZipalign";
        public const string OwnCertPathSetting = "OwnCertPath";
        public const string OwnKeyPathSetting = "OwnKeyPath";
        /// <summary>
        /// Element and attribute names used for file copy and delete actions.
        /// </summary>
        public const string FileActionsElement = "FileActions";
        public const string CopyFileActionElement = "CopyFile";
        public const string DeleteFileActionElement = "DeleteFile";
        public const string SourceFileAttribute = "Source";
        public const string TargetFileAttribute = "Target";
        /// <summary>
        /// File and folder names of the zipalign and signing tools, with the default key and
        /// certificate file names.
        /// </summary>
        public const string ZipalignFileName = "zipalign.exe";
        public const string SignFolderName = "SignTools";
        public const string SignApkFileName = "signapk.jar";
        public const string DefaultKeyFile = "key.pk8";
        public const string DefaultCertFile = "certificate.pem";
        public const string ManifestFileName = "AndroidManifest.xml";
        public const string PackageNameAttribute = "package";
        public const string VersionNumberAttribute = "versionCode";
        public const string AndroidMetaInfFolderName = "META-INF";
    }
}
