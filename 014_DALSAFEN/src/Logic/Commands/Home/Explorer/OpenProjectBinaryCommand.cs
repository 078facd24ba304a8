/*
 * Opens the binary path of the project passed as parameter through the system shell. Non-project
 * parameters are ignored. A failure to start is logged as an error and does not propagate to the
 * caller.
 */
using System;
using System.Windows.Input;
using LogFramework;
using DALSAFEN.Logic.TenSolution.TenProject;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.Home.Explorer
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// RelayCommand for opening the binary directory of a project
    /// </summary>
    public class OpenProjectBinaryCommand : Misc.BaseCommand
    {

        #region Instance

        private static ICommand _Instance;
        // ReSharper disable once UnusedMember.Local
        private OpenProjectBinaryCommand() : base(false) { }
        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new OpenProjectBinaryCommand());
            }
        }

        #endregion

        #region Execute, CanExecute and/or EventHandlers

        public override void Execute(object parameter)
        {
            LogUsage();

            TenProjectViewModel targetProject = parameter as TenProjectViewModel;
            if (targetProject == null) return;

            try
            {
                // BinaryPath is used as given; if it is empty or missing on disk, the exception
                // lands in the catch below.
                System.Diagnostics.Process.Start(targetProject.BinaryPath);
            }
            catch (Exception ex)
            {
                // Only the exception message is recorded, without the path that failed.
                Logger.LogError("Can't open binary directory, exception: " + ex.Message);
            }
        }
        #endregion

    }
}
