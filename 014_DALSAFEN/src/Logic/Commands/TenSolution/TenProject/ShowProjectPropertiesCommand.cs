/*
 * Opens a new settings window and, when given a project, switches it to that project's settings
 * pane.
 */
using System.Windows;
using System.Windows.Input;
using LogFramework;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;

using DALSAFEN.Windows.GlobalSettings;

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class ShowProjectPropertiesCommand : BaseCommand
    {
        #region SINGLETON

        private static ICommand _Instance;

        private ShowProjectPropertiesCommand()
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new ShowProjectPropertiesCommand());
            }
        }
        #endregion

        public override void Execute(object parameter)
        {
            LogUsage();

            // A null or non-project parameter is allowed; the window still opens, only without a
            // project pane selected.
            var proj = parameter as TenProjectViewModel;

            var settingsWindow = new SettingsWindow(MainViewModel.Parent);
            settingsWindow.Show();

            if (proj != null)
            {
                // Runs after Show, so the window is already displayed when the pane is selected.
                settingsWindow.ShowProjectSettingsPane(proj.SettingsPane);
            }
        }
    }
}
