/*
 * Settings pane that lets the user choose the adb executable through a file dialog and stores the
 * chosen path in the shared path settings.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using AppSettings;
using Utilities;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.External
{
    public partial class AdbPane : UserControl
    {
        #region Constructors

        public AdbPane()
        {
            InitializeComponent();
        }

        #endregion

        #region Button Event Handler

        private void ButtonADB_Click(object sender, RoutedEventArgs e)
        {
            var initialDirectory = MainViewModel.Instance.Paths.GetRecentlyUsedPath(RecentPaths.ADB);
            var result = FileSystem.ShowOpenFileDialog("*.exe", "Executables", "adb.exe", initialDirectory);
            if (result.Result)
            {
                PathSettings.Instance.ADB = result.Path;
                // Only the containing folder is remembered, so the next dialog opens where this
                // file was picked; a cancelled dialog changes neither setting.
                MainViewModel.Instance.Paths.SetRecentlyUsedPath(RecentPaths.ADB, Path.GetDirectoryName(result.Path));
            }
        }

        #endregion
    }
}
