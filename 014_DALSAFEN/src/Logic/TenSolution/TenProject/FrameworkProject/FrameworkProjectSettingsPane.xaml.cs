/*
 * Settings pane for one framework project, working on the FrameworkProjectViewModel it is given.
 * The key and certificate buttons open a file dialog that starts in the remembered signing folder.
 * A chosen path goes into the view model, and its folder becomes the new start folder. The
 * advanced button opens a modal window on the same project.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using DALSAFEN.Windows.MainWindow.ViewModel;
using Utilities;
using DALSAFEN.Windows.GlobalSettings.Advanced;

namespace DALSAFEN.Logic.TenSolution.TenProject.FrameworkProject
{
    /// <summary>
    /// Interaction logic for FrameworkProjectSettingsPane.xaml
    /// </summary>
    public partial class FrameworkProjectSettingsPane : UserControl
    {
        public FrameworkProjectSettingsPane(FrameworkProjectViewModel proj)
        {
            // Assigned before InitializeComponent, so the property is already set while the markup
            // loads.
            Project = proj;
            InitializeComponent();
        }

        public FrameworkProjectViewModel Project { get; private set; }

        private void btnOwnKey_Click(object sender, RoutedEventArgs e)
        {
            string path = MainViewModel.Instance.Paths.GetRecentlyUsedPath(RecentPaths.SignApk);
            var res = FileSystem.ShowOpenFileDialog("*.pk8", "Key files", "", path, false);
            // If the dialog is cancelled, nothing changes: the key and the remembered folder stay
            // as they were.
            if (res.Result)
            {
                this.Project.CustomSignKey = res.Path;
                // The key and the certificate share the SignApk entry, so picking one sets the
                // start folder for the other.
                MainViewModel.Instance.Paths.SetRecentlyUsedPath(RecentPaths.SignApk, System.IO.Path.GetDirectoryName(res.Path));
            }
        }

        private void btnOwnCert_Click(object sender, RoutedEventArgs e)
        {
            string path = MainViewModel.Instance.Paths.GetRecentlyUsedPath(RecentPaths.SignApk);
            var res = FileSystem.ShowOpenFileDialog("*.pem", "Certificate files", "", path, false);
            if (res.Result)
            {
                this.Project.CustomSignCert = res.Path;
                MainViewModel.Instance.Paths.SetRecentlyUsedPath(RecentPaths.SignApk, System.IO.Path.GetDirectoryName(res.Path));
            }
        }

        private void btnAdvanced_Click(object sender, RoutedEventArgs e)
        {
            var win = new AdvancedProjectSettingsWindow(this.Project);
            // ShowDialog blocks until the window closes; the window receives this pane's own
            // Project instance.
            win.ShowDialog();
        }
    }
}
