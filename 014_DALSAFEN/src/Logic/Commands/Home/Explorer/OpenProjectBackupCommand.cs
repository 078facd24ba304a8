/*
 * Hands the backup path of the project passed as parameter to the system shell, which opens it
 * with its default handler. Parameters that are not a TenProjectViewModel are ignored. Exceptions
 * raised while starting the process, for example for a missing path, are caught and logged.
 */
using System;
using System.Windows.Input;
using LogFramework;
using M10Structure2;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.Home.Explorer
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// RelayCommand for opening the backup folder of selected project
    /// </summary>
    public class OpenProjectBackupCommand : Misc.BaseCommand
    {

        #region Instance

        private static ICommand _Instance;
        // ReSharper disable once UnusedMember.Local
        private OpenProjectBackupCommand() : base(false) { }
        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new OpenProjectBackupCommand());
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
                // Process.Start with a bare path lets the shell decide how to open it, for a
                // folder usually a file browser window.
                System.Diagnostics.Process.Start(targetProject.BackupPath);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the path itself is not part of the text.
                Logger.LogError("Can't open backup directory, exception: " + ex.Message);
            }
        }

        #endregion
        
    }
}
