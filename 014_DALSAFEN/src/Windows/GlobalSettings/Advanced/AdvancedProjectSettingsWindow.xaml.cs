using System.Windows;
using DALSAFEN.Logic.TenSolution.TenProject;

namespace DALSAFEN.Windows.GlobalSettings.Advanced
{
    /// <summary>
    /// Shows all settings of one project in the advanced settings control.
    /// </summary>
    public partial class AdvancedProjectSettingsWindow : Window
    {
        public AdvancedProjectSettingsWindow(TenProjectViewModel project)
        {
            InitializeComponent();
            Title = "Advanced settings: " + project.ProjectName;
            settingsControl.SelectedObject = project;
        }
    }
}
