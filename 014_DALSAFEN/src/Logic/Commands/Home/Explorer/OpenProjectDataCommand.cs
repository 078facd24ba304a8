/*
 * Opens the data folder of the project passed as parameter with the shell's default handler.
 * Anything other than a TenProjectViewModel is ignored. A failure to start the process is caught
 * and logged as an error.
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
    /// RelayCommand for opening the data folder of the currently selected project
    /// </summary>
    public class OpenProjectDataCommand : Misc.BaseCommand
    {

        #region Instance

        private static ICommand _Instance;
        // ReSharper disable once UnusedMember.Local
        private OpenProjectDataCommand() : base(false) { }
        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new OpenProjectDataCommand());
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
                // DataPath is the same root that search results and the image tracker reset work
                // under.
                System.Diagnostics.Process.Start(targetProject.DataPath);
            }
            catch (Exception ex)
            {
                // The message names the data directory but does not include its path.
                Logger.LogError("Can't open data directory, exception: " + ex.Message);
            }
        }

        #endregion
		
    }
}
