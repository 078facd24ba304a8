using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DALSAFEN.Windows.GlobalSettings.Advanced;
using DALSAFEN.Windows.GlobalSettings.SettingsPanes;
using DALSAFEN.Windows.GlobalSettings.SettingsPanes.Editor;
using DALSAFEN.Windows.GlobalSettings.SettingsPanes.External;
using DALSAFEN.Windows.GlobalSettings.SettingsPanes.General;
using DALSAFEN.Windows.MainWindow;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.GlobalSettings
{
    /// <summary>
    /// Hosts the application settings panes as a tree and the settings panes of the loaded
    /// solution's projects as a list; the selected pane's content is shown on the right.
    /// </summary>
    public partial class SettingsWindow : Window, INotifyPropertyChanged
    {
        #region Variables

        private BaseSettingsPane _SelectedPane;

        #endregion

        #region Constructor

        public SettingsWindow(MainRibbonWindow parent)
        {
            Owner = parent;
            var general = new GeneralSettingsPaneViewModel();
            foreach (BaseSettingsPane pane in new BaseSettingsPane[] { new DesignSettingsPaneViewModel(), new BackupSettingsPaneViewModel(),
                new BuildProcessPaneViewModel(), new IntegrationSettingsPaneViewModel(), new M10ToolsPaneViewModel() })
                general.Children.Add(pane);
            Panes = new List<BaseSettingsPane>
            {
                general,
                new SettingsPaneGroup("Editor", null,
                    new SettingsPaneGroup("Smali", new SmaliEditorSettingsPane()),
                    new SettingsPaneGroup("XML", new XmlEditorSettingsPane()),
                    new SettingsPaneGroup("M10", new M10EditorSettingsPane())),
                new SettingsPaneGroup("External", null,
                    new JavaPaneViewModel(),
                    new SettingsPaneGroup("ADB", new AdbPane()),
                    new SettingsPaneGroup("Frameworks", new FrameworksPane()))
            };
            InitializeComponent();
            SelectedPane = Panes[0];
            // A project's pane is kept by its project; releasing it lets the next settings window
            // show it again.
            Closed += (s, e) => SelectedPane = null;
        }

        #endregion

        #region Public

        public MainViewModel MainViewModel { get { return MainViewModel.Instance; } }

        public List<BaseSettingsPane> Panes { get; private set; }

        public BaseSettingsPane SelectedPane
        {
            get { return _SelectedPane; }
            set
            {
                _SelectedPane = value;
                PropertyChange("SelectedPane");
            }
        }

        /// <summary>
        /// Shows the given project pane, as if it was selected in the project list.
        /// </summary>
        public void ShowProjectSettingsPane(BaseSettingsPane pane)
        {
            projectList.SelectedItem = pane;
            SelectedPane = pane;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private

        private void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var pane = e.NewValue as BaseSettingsPane;
            if (pane == null) return;
            projectList.SelectedItem = null;
            SelectedPane = pane;
        }

        private void projectList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var pane = projectList.SelectedItem as BaseSettingsPane;
            if (pane != null)
                SelectedPane = pane;
        }

        private void btnAdvanced_Click(object sender, RoutedEventArgs e)
        {
            new AdvancedAppSettingsWindow { Owner = this }.ShowDialog();
        }

        private void PropertyChange(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// A tree node for panes that have no view model of their own and for the pane groups.
        /// </summary>
        private class SettingsPaneGroup : BaseSettingsPane
        {
            public SettingsPaneGroup(string name, UserControl content, params BaseSettingsPane[] children)
            {
                Name = name;
                Content = content;
                foreach (BaseSettingsPane child in children)
                    Children.Add(child);
            }
        }

        #endregion
    }
}
