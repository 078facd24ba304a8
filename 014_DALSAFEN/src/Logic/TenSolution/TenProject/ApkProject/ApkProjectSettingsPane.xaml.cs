/*
 * Settings pane for an APK project. The view-model pairs a display name with the pane, and the
 * pane edits the project it was given. Its buttons pick a custom signing key (.pk8) or certificate
 * (.pem) in file dialogs that open in a recently used folder. The chosen path is written onto the
 * project, and its folder is remembered for next time. A further button opens the advanced
 * settings window.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DALSAFEN.Windows.GlobalSettings.Advanced;
using DALSAFEN.Windows.GlobalSettings.SettingsPanes;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Logic.TenSolution.TenProject.ApkProject
{

    /// <summary>
    ///     ViewModel class for APK project files.
    /// </summary>
    public class ApkProjectSettingsPaneViewModel : BaseSettingsPane
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        public ApkProjectSettingsPaneViewModel(string name, ApkProjectViewModel proj)
        {
            Name = name;
            Content = new ApkProjectSettingsPane(proj);
        }
    }

    /// <summary>
    /// Interaction logic for ApkProjectSettingsPane.xaml
    /// </summary>
    public partial class ApkProjectSettingsPane : UserControl
    {
        public ApkProjectSettingsPane(ApkProjectViewModel proj)
        {
            // Project is assigned before InitializeComponent, so it is already set when the XAML
            // content loads.
            Project = proj;
            InitializeComponent();
        }

        public ApkProjectViewModel Project
        {
            // The private setter fixes the project at construction.
            get; private set;
        }

        private void btnOwnKey_Click(object sender, RoutedEventArgs e)
        {
            string lastApkDir = MainViewModel.Instance.Paths.GetRecentlyUsedPath(RecentPaths.SignApk);
            Utilities.ShowDialogResult res = Utilities.FileSystem.ShowOpenFileDialog("*.pk8","Key files",  "", lastApkDir, false);
            // Only a confirmed dialog changes anything. Cancelling leaves the key path and the
            // recent folder as they were.
            if (res.Result)
            {
                Project.CustomSignKey = res.Path;
                // Stores the folder, not the file: picking keys\release.pk8 records keys.
                MainViewModel.Instance.Paths.SetRecentlyUsedPath(RecentPaths.SignApk, Path.GetDirectoryName(res.Path));
            }
        }

        private void btnOwnCert_Click(object sender, RoutedEventArgs e)
        {
            string lastApkDir = MainViewModel.Instance.Paths.GetRecentlyUsedPath(RecentPaths.SignApk);
            Utilities.ShowDialogResult res = Utilities.FileSystem.ShowOpenFileDialog("*.pem", "Certificate files", "", lastApkDir,false);
            if (res.Result)
            {
                Project.CustomSignCert = res.Path;
                // Key and certificate share the SignApk slot, so picking a certificate also moves
                // where the key dialog opens next.
                MainViewModel.Instance.Paths.SetRecentlyUsedPath(RecentPaths.SignApk, Path.GetDirectoryName(res.Path));
            }
        }

        private void btnAdvanced_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks this handler until the advanced window closes.
            new AdvancedProjectSettingsWindow(Project).ShowDialog();
        }
    }
}
