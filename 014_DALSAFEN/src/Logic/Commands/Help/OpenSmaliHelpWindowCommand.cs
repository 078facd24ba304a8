using System.Windows.Input;

using LogFramework;

using DALSAFEN.Windows.SmaliHelp;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.Help
// ReSharper restore CheckNamespace
{

    /// <summary>
    /// RelayCommand for opening the smali help window
    /// </summary>
    public class OpenSmaliHelpWindowCommand : Misc.BaseCommand
    {

        #region Instance

        private static ICommand _Instance;

        // ReSharper disable once UnusedMember.Local
        private OpenSmaliHelpWindowCommand() : base(false) { }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new OpenSmaliHelpWindowCommand());
            }
        }

        #endregion

        #region Execute, CanExecute and/or EventHandlers

        public override void Execute(object parameter)
        {
            LogUsage();

            // Each run builds its own smali help window, so several can be open at once.
            SmaliHelpWindow helpWindow = new SmaliHelpWindow();
            // Wired before Show, so when this window closes the main window is brought forward
            // again.
            helpWindow.Closed += (s, e) => MainViewModel.Parent.BringMainWindowToFront();
            helpWindow.Show();
        }

        #endregion

    }

}
