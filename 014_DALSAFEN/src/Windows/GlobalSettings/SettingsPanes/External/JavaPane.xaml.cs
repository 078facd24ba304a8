/*
 * Settings pane that sets the Java executable path either from a file dialog or from an automatic
 * lookup.
 */
using System.Windows;
using System.Windows.Controls;
using AppSettings;
using Utilities;

namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.External
{
    public partial class JavaPane : UserControl
    {
        #region Constructors

        public JavaPane()
        {
            InitializeComponent();
        }

        #endregion

        #region Button Event Handler

        private void ButtonJava_Click(object sender, RoutedEventArgs e)
        {
            // No starting folder is passed here, unlike the adb picker, and no recent folder is
            // stored afterwards.
            var result = FileSystem.ShowOpenFileDialog("*.exe", "Executables", "java.exe");
            if (result.Result)
            {
                PathSettings.Instance.Java = result.Path;
            }
        }

        private void ButtonAutoDetect_Click(object sender, RoutedEventArgs e)
        {
            // Overwrites the stored path with whatever the lookup returns; there is no confirm or
            // cancel step as with the dialog.
            PathSettings.Instance.Java = FileSystem.GetJavaInstallationPath();
        }

        #endregion
    }
}
