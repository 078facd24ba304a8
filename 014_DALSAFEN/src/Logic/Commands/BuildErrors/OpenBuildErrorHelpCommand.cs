/*
 * Opens a build error's help link, passed as the command parameter, with the system's default
 * handler.
 */
using System.Diagnostics;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.BuildErrors 
{
    public class OpenBuildErrorHelpCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        public static ICommand Instance { get { return _Instance ?? (_Instance = new OpenBuildErrorHelpCommand()); } }

        private OpenBuildErrorHelpCommand() : base(true)
        {
        }

        #endregion

        #region Overrides of BaseCommand

        public override void Execute(object parameter)
        {
            LogUsage();
            var url = parameter as string;
            if (string.IsNullOrEmpty(url)) return;
            Process.Start(url);
        }

        /// <summary>
        /// Mirrors the guard in Execute. A null, empty or non-string parameter disables the
        /// command, because the as cast gives null for anything that is not a string.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            var url = parameter as string;
            return !string.IsNullOrEmpty(url);
        }

        #endregion
    }
}
