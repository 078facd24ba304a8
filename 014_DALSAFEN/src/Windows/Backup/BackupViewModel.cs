using System;

namespace DALSAFEN.Windows.Backup
{
    /// <summary>
    /// One backup of a project's Data folder, read from the backup.meta file in its folder.
    /// </summary>
    public class BackupViewModel
    {
        public string Name { get; private set; }
        public DateTime Created { get; private set; }

        /// <summary>
        /// Folder holding backup.meta and the copied Data folder.
        /// </summary>
        public string BackupFolder { get; private set; }

        public string DataPath
        {
            get { return System.IO.Path.Combine(BackupFolder, "Data"); }
        }

        public BackupViewModel(string name, DateTime created, string backupFolder)
        {
            Name = name;
            Created = created;
            BackupFolder = backupFolder;
        }
    }
}
