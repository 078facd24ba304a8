/*
 * Stores the settings of the project passed as the parameter as a new preset, named by the user
 * through an input box. A parameter that is not a project is logged as a fatal error and ends the
 * command.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.Presets;
using DALSAFEN.Windows.Misc;

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class SaveProjectSettingsAsPresetCommand : BaseCommand
    {
        private static ICommand _Instance;
        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new SaveProjectSettingsAsPresetCommand()); }
        }

        private SaveProjectSettingsAsPresetCommand()
            : base(false)
        {
        }

        public override void Execute(object parameter)
        {
            LogUsage();

            TenProjectViewModel vm = parameter as TenProjectViewModel;

            if (vm == null)
            {
                LogFramework.Logger.LogFatalError("Parameter is not a project!!!", "SaveProjectSettingsAsPresetCommand.cs", "Execute");
                return;
            }

            LogFramework.Logger.LogDebug("Creating preset from existing project settings. Project name: " + vm.ProjectName, "", "SaveProjectSettingsAsPresetCommand.cs", "Execute");
            // The input box starts empty. Whatever it returns, including an empty string, becomes
            // the preset name, and handling that value is left to CreatePresetFromProject.
            string presetname = InputBoxWindow.RequestInput("Please enter a name for the preset.", "");
            TenProjectPresetManager.CreatePresetFromProject(presetname, vm);
        }
    }
}
