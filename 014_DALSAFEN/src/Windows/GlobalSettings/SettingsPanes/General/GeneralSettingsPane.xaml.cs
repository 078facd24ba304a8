/*
 * General settings pane whose buttons search for updates, open the usage data file, change the
 * theme base color and set or clear the custom projects folder. Color changes are written to the
 * UI settings and applied to the main window through a shared, debounced refresh. Folder changes
 * reload the custom file list of the main view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AppSettings;
using SatisfactionTracker;
using Utilities;
using DALSAFEN.Logic.Misc;
using DALSAFEN.Windows.Misc;

namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.General
{
    public partial class GeneralSettingsPane : UserControl
    {
        public GeneralSettingsPane()
        {
            InitializeComponent();
        }

        private void btnSearchForUpdates_Click(object sender, RoutedEventArgs e)
        {
            UpdateChecker.SearchForUpdates();
        }

        private void ShowUsageData_click(object sender, RoutedEventArgs e)
        {
            SatisfactionLogger.OpenUsageDataFile();
        }

        private void btnRestoreDefaultColor_Click(object sender, RoutedEventArgs e)
        {
            UISettings.Instance.BaseColor = UISettings.Instance.DefaultBaseColor;
            RefreshThemeColor(UISettings.Instance.DefaultBaseColor);
        }

        /// <summary>
        /// Debounces theme updates: the first call registers a timeout of 300 and keeps its id,
        /// later calls while it is pending restart that timeout instead of adding another, and the
        /// action clears the id so the next call registers afresh.
        /// </summary>
        private void RefreshThemeColor(Color baseColor)
        {
            Action timerAction = () =>
            {
                DALSAFEN.Windows.MainWindow.ViewModel.MainViewModel.Instance.Parent.ChangeBaseColor(baseColor);
                ThemeColorTimeout = null;
            };

            if (string.IsNullOrEmpty(ThemeColorTimeout))
            {
                ThemeColorTimeout = TimeoutHelper.RegisterTimeOut(300, timerAction);
            }
            else
            {
                TimeoutHelper.ResetTimeOut(ThemeColorTimeout);
            }
        }

        /// <summary>
        /// Id of the pending theme refresh timeout, or null when none is pending.
        /// </summary>
        private string ThemeColorTimeout;

        private void ButtonCustomPath_Click(object sender, RoutedEventArgs e)
        {
            var result = FileSystem.ShowFolderBrowserDialog("Please select your custom projects folder.");
            if (result.Result)
            {
                PathSettings.Instance.CustomProjectPath = result.Path;
                // Shows a wait cursor while the custom file list reloads, then drops the override.
                MouseHelper.SetCursor(Cursors.Wait, true);
                DALSAFEN.Windows.MainWindow.ViewModel.MainViewModel.Instance.RecentFiles.ReloadCustomFiles();
                MouseHelper.ResetCursorOverride();
            }
        }

        private void ButtonClearCustomPath_Click(object sender, RoutedEventArgs e)
        {
            PathSettings.Instance.CustomProjectPath = "";
            DALSAFEN.Windows.MainWindow.ViewModel.MainViewModel.Instance.RecentFiles.ReloadCustomFiles();
        }

        private void btnBaseColor_Click(object sender, RoutedEventArgs e)
        {
            var colorPicker = new ColorPickerDialog(AppSettings.UISettings.Instance.BaseColor);
            // A cancelled or closed picker leaves both the color setting and the theme untouched.
            if(colorPicker.ShowDialog() != true)
                return;

            RefreshThemeColor(colorPicker.SelectedColor);
            AppSettings.UISettings.Instance.BaseColor = colorPicker.SelectedColor;
        }
    }
}
