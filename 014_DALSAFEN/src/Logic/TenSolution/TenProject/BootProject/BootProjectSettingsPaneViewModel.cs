/*
 * Wraps a boot project in a settings pane. The view-model subclass names the pane and builds the
 * XAML user control around the project. That control's Advanced button opens a modal
 * advanced-settings window for the same project.
 */
using System.Windows;
using DALSAFEN.Windows.GlobalSettings.SettingsPanes;

namespace DALSAFEN.Logic.TenSolution.TenProject.BootProject
{
    public class BootProjectSettingsPaneViewModel : BaseSettingsPane
    {
        public BootProjectSettingsPaneViewModel( string name, BootProjectViewModel proj )
        {
            Name = name;
            Content = new BootProjectSettingsPane( proj );
        }
    }


    /// <summary>
    /// Interaction logic for BootProjectSettingsPane.xaml
    /// </summary>
    public partial class BootProjectSettingsPane
    {
        public BootProjectViewModel Project { get; private set; }
        public BootProjectSettingsPane( BootProjectViewModel proj )
        {
            Project = proj;
            InitializeComponent();
        }
        private void btnAdvanced_Click( object sender, RoutedEventArgs e )
        {
            var newForm = new DALSAFEN.Windows.GlobalSettings.Advanced.AdvancedProjectSettingsWindow( Project );
            // ShowDialog blocks here until the advanced window is closed.
            newForm.ShowDialog();
        }
    }
}
