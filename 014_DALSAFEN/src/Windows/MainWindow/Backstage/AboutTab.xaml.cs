/*
 * Code-behind for the backstage About tab. The license buttons pass registration and deletion to
 * LicenseManager, and deletion runs only after a Yes confirmation. One button opens a fixed
 * license page. Hyperlinks in the tab open through Process.Start, and any exception is logged
 * instead of being raised.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using DevComponents.WpfRibbon;
using LogFramework;
using DALSAFEN.Logic.Misc;

namespace DALSAFEN.Windows.MainWindow.Backstage
{
    /// <summary>
    /// Interaction logic for AboutTab.xaml
    /// </summary>
    public partial class AboutTab : BackstageTab
    {
        public AboutTab()
        {
            InitializeComponent();
        }

        private void btnRegisterLicense_Click(object sender, RoutedEventArgs e) {
            LicenseManager.RegisterLicense();
        }

        private void btnGetLicense_Click(object sender, RoutedEventArgs e) {
            // Process.Start is given a URL string, so the system's default handler opens the page
            // instead of an executable being run.
            Process.Start("http://license.example/get");
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e) {
            var hyperlink = sender as Hyperlink;
            if(hyperlink != null) {
                try {
                    // Uses the hyperlink's NavigateUri, which means each link in the XAML must set
                    // it.
                    Process.Start(hyperlink.NavigateUri.ToString());
                }
                catch(System.Exception ex) {
                    string msg = string.Format("Can't open link: '{0}', exception: '{1}'", hyperlink.NavigateUri, ex.Message);
                    Logger.LogError(msg);
                }
                // Marked handled whether or not the launch succeeded, which stops further handling
                // of the click.
                e.Handled = true;
            }

        }

        private void btnDeleteLicense_Click(object sender, RoutedEventArgs e) {
            // No is the default result, so pressing Enter or dismissing the box does not delete
            // the license.
            var res = MessageBox.Show("Do you really want to delete your license file?", "Delete license?", MessageBoxButton.YesNo,
                                      MessageBoxImage.Exclamation, MessageBoxResult.No);
            if(res == MessageBoxResult.Yes) {
                LicenseManager.DeleteLicense();
            }
        }
    }
}
