using System.Windows;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Windows.Backup;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Compare
{
    /// <summary>
    /// Lets the user pick a project of the loaded solution and one of its backups, and compares
    /// the two through the backup manager.
    /// </summary>
    public partial class CompareWindow : Window
    {
        public CompareWindow()
        {
            InitializeComponent();
            projectBox.ItemsSource = MainViewModel.Instance.Workspace.Solution.SolutionProjects;
            projectBox.SelectedIndex = 0;
        }

        private void btnCompare_Click(object sender, RoutedEventArgs e)
        {
            var project = projectBox.SelectedItem as TenProjectViewModel;
            var backup = backupList.SelectedItem as BackupViewModel;
            if (project == null || backup == null)
                return;

            BackupManager.CompareBackupToCurrentData(backup, project);
        }
    }
}
