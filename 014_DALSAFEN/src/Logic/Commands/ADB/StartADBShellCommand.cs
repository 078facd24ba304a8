/*
 * Starts an interactive ADB shell in its own console by writing a small batch script to a
 * temporary file and launching it. An error while building the script or starting it is logged,
 * not thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Input;
using AppSettings;
using LogFramework;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.ADB 
{
    public class StartADBShellCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        private StartADBShellCommand() : base(false)
        {
        }

        public static ICommand Instance { get { return _Instance ?? (_Instance = new StartADBShellCommand()); } }

        #endregion

        #region Public methods

        public override void Execute(object parameter)
        {
            LogUsage();
            try
            {
                var script = new StringBuilder();
                script.Append(string.Format("cd /d \"{0}\"\r\n", Path.GetDirectoryName(PathSettings.Instance.ADB)));
                script.Append("adb shell\r\n");
                // pause holds the console open after the shell session ends, so its last output
                // can still be read.
                script.Append("pause");
                string shellFile = Path.GetTempFileName();
                // ChangeExtension only changes the path string, so the .bat is written as a new
                // file beside the empty .tmp that GetTempFileName created.
                shellFile = Path.ChangeExtension(shellFile, ".bat");
                File.WriteAllText(shellFile, script.ToString());
                Process.Start(shellFile);
            }
            catch (Exception ex)
            {
                Logger.LogError("Can't start ADB console, error: " + ex.Message);
            }
        }

        #endregion
    }
}
