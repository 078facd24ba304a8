using System.IO;
using System.Linq;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject;
using DALSAFEN.Windows.Backup;
using Xunit;

namespace DALSAFEN.Tests.DALSAFEN
{
    /// <summary>
    /// Backups of a project's Data folder. The project's BackupProjectFilesAsync runs them as a
    /// TaskManager task, which needs WPF's taskbar item, so the test calls the BackupManager and
    /// the project's backup list the way that task does.
    /// </summary>
    public class BackupTests
    {
        [Fact]
        public void BackupsAreCreatedListedFromTheirMetaFilesAndDeleted()
        {
            var project = new ApkProjectViewModel(null, Path.Combine(TestFolders.Create(), "App", "App.apkproject"));
            File.WriteAllText(Path.Combine(project.DataPath, "AndroidManifest.xml"), "<manifest />");

            BackupViewModel first = BackupManager.CreateNewBackup(project, "stock files");
            BackupViewModel second = BackupManager.CreateNewBackup(project, "changed files");
            Directory.CreateDirectory(Path.Combine(project.BackupPath, "broken"));
            File.WriteAllText(Path.Combine(project.BackupPath, "broken", "backup.meta"), "no xml");
            project.LoadBackups();

            Assert.NotEqual(first.BackupFolder, second.BackupFolder);
            Assert.Equal(new[] { "stock files", "changed files" }, project.Backups.Select(b => b.Name));
            Assert.Equal(first.Created, project.Backups[0].Created);
            Assert.Equal("<manifest />", File.ReadAllText(Path.Combine(project.Backups[0].DataPath, "AndroidManifest.xml")));

            BackupManager.DeleteBackup(project.Backups[0]);
            project.LoadBackups();
            Assert.Equal(new[] { "changed files" }, project.Backups.Select(b => b.Name));

            project.DeleteAllBackups();
            Assert.Empty(project.Backups);
            Assert.False(Directory.Exists(second.BackupFolder));
        }
    }
}
