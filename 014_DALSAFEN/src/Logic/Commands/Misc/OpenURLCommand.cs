/*
 * Passes a string parameter to the system shell, which opens it with whatever handler is
 * registered for it. Null, empty or non-string parameters are ignored. Failures are logged as
 * warnings and are not thrown.
 */
using System;
using System.Windows.Input;

using LogFramework;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.Misc
// ReSharper restore CheckNamespace
{

    /// <summary>
    /// RelayCommand for opening a URL
    /// </summary>
    public class OpenURLCommand : BaseCommand
    {

        #region Instance

        private static ICommand _Instance;

        // ReSharper disable once UnusedMember.Local
        private OpenURLCommand() : base(false) { }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new OpenURLCommand());
            }
        }

        #endregion

        #region Execute, CanExecute and/or EventHandlers

        public override void Execute(object parameter)
        {
            LogUsage();

            string url = parameter as string;
            // The "as" cast turns a non-string parameter into null, which this check rejects along
            // with the empty string.
            if (string.IsNullOrEmpty(url)) return;

            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                // The warning contains both the string that was tried and the exception message,
                // for example "Can't open URL: 'x', Exception: ...".
                Logger.LogWarning(string.Format("Can't open URL: '{0}', Exception: {1}",
                            url, ex.Message));
            }
        }

        #endregion

    }

}
