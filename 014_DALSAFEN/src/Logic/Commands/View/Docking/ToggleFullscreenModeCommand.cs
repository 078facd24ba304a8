/*
 * Toggles the main window between fullscreen and its normal mode through one shared command
 * instance that ignores its parameter.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.View.Docking
{
    public class ToggleFullscreenModeCommand : BaseCommand
    {
        private static ICommand _Instance;
        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public static ICommand Instance => _Instance ?? (_Instance = new ToggleFullscreenModeCommand());

        private ToggleFullscreenModeCommand() : base(false)
        {
        }

        public override void Execute(object parameter)
        {
            LogUsage();

            MainViewModel.Parent.ToggleFullscreenMode();
        }
    }
}
