/*
 * Help browser window. On construction it groups the topics already loaded by GlobalHelpManager
 * under one tree node per group. Picking a topic in the tree sets SelectedResource, which raises
 * PropertyChanged for the XAML bindings. Closing the window clears the selection.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using Utilities;

namespace DALSAFEN.Windows.GlobalHelp
{
    /// <summary>
    /// Interaction logic for GlobalHelpWindow.xaml
    /// </summary>
    public partial class GlobalHelpWindow : Window, INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Holds only the group nodes; the topics are items of those nodes.
        /// </summary>
        private ThreadSafeObservableCollection<TreeViewItem> _HelpFiles;
        private GlobalHelpResource _SelectedResource;

        #endregion

        #region Constructor

        public GlobalHelpWindow()
        {
            InitializeComponent();
            // Assigned through the property after InitializeComponent, so bindings already created
            // by the XAML are notified.
            HelpFiles = new ThreadSafeObservableCollection<TreeViewItem>();

            LoadHelpFiles();
            // GlobalHelpManager keeps each topic's document; releasing it from this window's
            // viewer lets the next help window show it again.
            Closed += (s, e) => SelectedResource = null;
        }

        #endregion

        #region Public

        public ThreadSafeObservableCollection<TreeViewItem> HelpFiles
        {
            get { return _HelpFiles; }
            set
            {
                _HelpFiles = value;
                PropertyChange("HelpFiles");
            }
        }

        public GlobalHelpResource SelectedResource
        {
            get { return _SelectedResource; }
            set
            {
                // There is no equality check, so assigning the current value still raises
                // PropertyChanged.
                _SelectedResource = value;
                PropertyChange("SelectedResource");
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Private

        private void LoadHelpFiles()
        {
            foreach (GlobalHelpResource helpResource in GlobalHelpManager.HelpFiles)
            {
                // The group lookup scans the nodes linearly and compares header text exactly, with
                // case, so "Editor" and "editor" become two groups.
                TreeViewItem existingCategory = HelpFiles.FirstOrDefault(i => (string)i.Header == helpResource.Group);

                if (existingCategory == null)
                {
                    existingCategory = new TreeViewItem { Header = helpResource.Group };
                    HelpFiles.Add(existingCategory);
                }

                // Topics keep the order in which GlobalHelpManager loaded them, under their
                // group's node.
                existingCategory.Items.Add(helpResource);
            }
        }

        private void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Group nodes are TreeViewItems; only a topic changes the shown document.
            var resource = e.NewValue as GlobalHelpResource;
            if (resource != null)
                SelectedResource = resource;
        }

        /// <summary>
        /// Does nothing when no listener is attached; otherwise it notifies on the calling thread.
        /// </summary>
        private void PropertyChange(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
