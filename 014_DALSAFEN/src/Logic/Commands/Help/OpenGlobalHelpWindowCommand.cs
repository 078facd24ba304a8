/*
 * Opens a new global help window non-modally each time it runs. When that window closes, the main
 * window is brought back to the front. Repeated runs create separate windows and never reuse an
 * earlier one.
 */
using System.Windows.Input;

using DALSAFEN.Windows.GlobalHelp;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.Help
// ReSharper restore CheckNamespace
{

    /// <summary>
    /// RelayCommand for opening the global help window
    /// </summary>
    public class OpenGlobalHelpWindowCommand : Misc.BaseCommand
    {

        #region Instance

        private static ICommand _Instance;

        // ReSharper disable once UnusedMember.Local
        private OpenGlobalHelpWindowCommand() : base(false) { }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new OpenGlobalHelpWindowCommand());
            }
        }

        #endregion

        #region Execute, CanExecute and/or EventHandlers

        public override void Execute(object parameter)
        {
            LogUsage();

            GlobalHelpWindow helpWindow = new GlobalHelpWindow();
            // The handler is attached before Show, so closing this particular window always brings
            // the main window forward again.
            helpWindow.Closed += (s, e) => MainViewModel.Parent.BringMainWindowToFront();
            helpWindow.Show();
        }

        #endregion

    }

}
