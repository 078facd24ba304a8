/*
 * Shows an APK project's public resource IDs and the resources without one. All state lives in the
 * resource manager passed in: the window reads the selection, calls the manager, then reloads both
 * lists.
 */
using System.Linq;
using System.Windows;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject.Resources;

namespace DALSAFEN.Windows.ResourceManagement
{
    /// <summary>
    /// Lists an APK project's public resource IDs and the resources that have none; adds and
    /// removes IDs and writes public.xml through the project's resource manager.
    /// </summary>
    public partial class ResourceManagerWindow : Window
    {
        private readonly ResourceManager _Manager;

        public ResourceManagerWindow(ResourceManager manager)
        {
            _Manager = manager;
            InitializeComponent();
            RefreshLists();
        }

        private void RefreshLists()
        {
            // ToList hands each list control a fresh copy, so reassigning ItemsSource redraws it
            // even when the manager returns the same collection.
            publicList.ItemsSource = _Manager.PublicIDs.ToList();
            nonPublicList.ItemsSource = _Manager.GetNonPublicResources().ToList();
        }

        private void btnDeleteId_Click(object sender, RoutedEventArgs e)
        {
            var id = publicList.SelectedItem as PublicResourceID;
            // If nothing is selected, the click does nothing.
            if (id == null) return;
            _Manager.DeletePublicID(id);
            RefreshLists();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var resource = nonPublicList.SelectedItem as ResourceObject;
            if (resource == null) return;
            _Manager.AddResourceToPublicXml(resource);
            RefreshLists();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Only a false result is reported; a successful save shows no message.
            if (!_Manager.GeneratePublicXmlAndSave())
                MessageBox.Show("Saving public.xml failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }
}
