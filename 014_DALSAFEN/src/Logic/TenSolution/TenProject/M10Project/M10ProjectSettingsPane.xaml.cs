/*
 * Code-behind for the M10 project settings pane. It keeps the project view model it was built
 * with. Two buttons let the user pick a custom signing key and certificate through open-file
 * dialogs; each chosen path is written into that project and its folder is remembered. A third
 * button opens the advanced settings window for the same project.
 */
using System.Windows;
using System.Windows.Controls;
using Utilities;
using DALSAFEN.Windows.GlobalSettings.Advanced;
using DALSAFEN.Windows.MainWindow;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Logic.TenSolution.TenProject.M10Project
{
    /// <summary>
    /// Interaction logic for M10ProjectSettingsPane.xaml
    /// </summary>
    public partial class M10ProjectSettingsPane
    {
        public M10ProjectSettingsPane(M10ProjectViewModel proj)
        {
            // Project is set before InitializeComponent, so it already holds the view model while
            // the XAML content is being built.
            Project = proj;

            InitializeComponent();
        }

        public M10ProjectViewModel Project { get; private set; }

        #region Events

        private void btnOwnKey_Click(object sender, RoutedEventArgs e)
        {
            string lastPath =
                MainViewModel.Instance.Paths.GetRecentlyUsedPath(RecentPaths.SignApk);

            ShowDialogResult dialog = FileSystem.ShowOpenFileDialog("*.pk8", "Key files", "", lastPath, false);
            // If the dialog is cancelled, nothing changes: the key path and the remembered folder
            // keep their old values.
            if (dialog.Result)
            {
                Project.CustomSignKey = dialog.Path;
                // The key and certificate buttons share the SignApk recent-path slot. Picking
                // C:\keys\my.pk8 stores C:\keys, so the next dialog for either file opens there.
                MainViewModel.Instance.Paths.SetRecentlyUsedPath(RecentPaths.SignApk,
                                                                 System.IO.Path.GetDirectoryName(
                                                                     dialog.Path));
            }
        }

        private void btnOwnCert_Click(object sender, RoutedEventArgs e)
        {
            string lastPath =
                MainViewModel.Instance.Paths.GetRecentlyUsedPath(RecentPaths.SignApk);

            ShowDialogResult dialog = FileSystem.ShowOpenFileDialog("*.pem", "Certificate files", "", lastPath, false);
            if (dialog.Result)
            {
                Project.CustomSignCert = dialog.Path;
                MainViewModel.Instance.Paths.SetRecentlyUsedPath(RecentPaths.SignApk, System.IO.Path.GetDirectoryName(
                    dialog.Path));
            }
        }

        /// <summary>
        /// The window is modal and edits the same project instance as this pane.
        /// </summary>
        private void btnAdvanced_Click(object sender, RoutedEventArgs e)
        {
            // Bring up the dialog
            new AdvancedProjectSettingsWindow(Project).ShowDialog();
        }

        #endregion
    }
}
