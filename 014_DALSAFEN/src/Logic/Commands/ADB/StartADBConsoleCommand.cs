/*
 * Opens a command prompt whose working directory is the folder holding the ADB executable set in
 * the path settings. Any failure to start it is logged instead of thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using AppSettings;
using LogFramework;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.ADB 
{
    public class StartADBConsoleCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        private StartADBConsoleCommand() : base(false)
        {
        }

        public static ICommand Instance { get { return _Instance ?? (_Instance = new StartADBConsoleCommand()); } }

        #endregion

        #region Public methods

        public override void Execute(object parameter)
        {
            LogUsage();
            try
            {
                // /K keeps the prompt open after the cd runs, and /d lets cd also switch drives,
                // e.g. from C: to D:.
                string args = string.Format("/K cd /d \"{0}\"", Path.GetDirectoryName(PathSettings.Instance.ADB));
                Process.Start("cmd.exe", args);
            }
            catch (Exception ex)
            {
                Logger.LogError("Can't start ADB console, error: " + ex.Message);
            }
        }

        #endregion
    }
}
