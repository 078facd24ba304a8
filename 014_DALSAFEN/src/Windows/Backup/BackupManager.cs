using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using LogFramework;
using ToolWrapper;
using Utilities;
using DALSAFEN.Logic.TenSolution.TenProject;

namespace DALSAFEN.Windows.Backup
{
    /// <summary>
    /// A backup is a folder under the project's Backup folder holding a copy of the Data folder and
    /// a backup.meta file with its name and creation time.
    /// </summary>
    public static class BackupManager
    {
        private const string MetaFileName = "backup.meta";

        /// <summary>
        /// Copies the project's Data folder into a new backup folder; throws when copying fails.
        /// </summary>
        public static BackupViewModel CreateNewBackup(TenProjectViewModel project, string name)
        {
            DateTime created = DateTime.Now;
            string folder = Path.Combine(project.BackupPath, created.ToString("yyyy-MM-dd_HH-mm-ss"));
            // Two backups within one second get distinct folders.
            for (int i = 2; Directory.Exists(folder); i++)
            {
                folder = Path.Combine(project.BackupPath, created.ToString("yyyy-MM-dd_HH-mm-ss") + "_" + i);
            }

            Logger.LogDebug(string.Format("Creating backup '{0}' of project '{1}' in: {2}", name, project.ProjectName, folder));

            var backup = new BackupViewModel(name, created, folder);
            FileSystem.CopyDirectory(project.DataPath, backup.DataPath);

            var xMeta = new XElement("Backup",
                new XAttribute("Name", name ?? ""),
                new XAttribute("Created", created.ToString("o", CultureInfo.InvariantCulture)),
                new XAttribute("Project", project.ProjectName ?? ""));
            new XDocument(xMeta).Save(Path.Combine(folder, MetaFileName));

            return backup;
        }

        /// <summary>
        /// Returns null when the meta file can't be read.
        /// </summary>
        public static BackupViewModel LoadBackupFromMetaData(string metaFilePath)
        {
            try
            {
                XElement xMeta = XDocument.Load(metaFilePath).Root;
                string name = xMeta.Attribute("Name").Value;
                DateTime created = DateTime.Parse(xMeta.Attribute("Created").Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return new BackupViewModel(name, created, Path.GetDirectoryName(metaFilePath));
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Can't read backup meta file: " + metaFilePath + ", exception: " + ex.Message);
                return null;
            }
        }

        public static void DeleteBackup(BackupViewModel backup)
        {
            Logger.LogDebug("Deleting backup: " + backup.BackupFolder);
            Directory.Delete(backup.BackupFolder, true);
        }

        /// <summary>
        /// Opens the diff tool on the backup's Data folder and the project's current one.
        /// </summary>
        public static void CompareBackupToCurrentData(BackupViewModel backup, TenProjectViewModel project)
        {
            Logger.Log(string.Format("Comparing backup '{0}' with the current data of project '{1}'", backup.Name, project.ProjectName));
            WinMergeTool.OpenWinMerge(backup.DataPath, project.DataPath);
        }
    }
}
