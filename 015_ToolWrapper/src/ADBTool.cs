using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppSettings;
using LogFramework;

namespace ToolWrapper
{
    /// <summary>
    /// Calls adb from PathSettings.ADB. ExternalSettings.AdditionalADBCommands (e.g. "-s serial")
    /// goes in front of every command.
    /// </summary>
    public static class ADBTool
    {
        const int Timeout = 5 * 60 * 1000;

        // "adb jdwp" keeps running to report changes; its list counts as read after this much
        // silence.
        const int JdwpQuietTime = 1000;

        #region Commands

        /// <summary> Runs "adb args", true on exit code 0. </summary>
        public static bool Execute(string args)
        {
            int exitCode;
            ExecuteWithOutput(args, out exitCode);
            return exitCode == 0;
        }

        /// <summary> Runs "adb args" and returns its output lines as printed. </summary>
        public static List<string> ExecuteWithOutput(string args, out int exitCode)
        {
            var output = new List<string>();
            var errors = new List<string>();
            string adb = PathSettings.Instance.ADB;
            if (!File.Exists(adb))
            {
                Logger.LogError("ADB wasn't found, please set its path in the settings!");
                exitCode = -1;
                return output;
            }
            string allArgs = (ExternalSettings.Instance.AdditionalADBCommands + " " + args).Trim();
            int quiet = args.Trim() == "jdwp" ? JdwpQuietTime : 0;
            exitCode = ToolHelper.Run(adb, allArgs, Timeout, output, errors, quiet);
            foreach (string error in errors)
            {
                Logger.LogDebug("ADB: " + error);
            }
            if (exitCode != 0)
            {
                Logger.LogError(string.Format("'adb {0}' failed with exit code {1}: {2}", args, exitCode, string.Join(" ", errors)));
            }
            return output;
        }

        /// <summary> Runs a command in the device's shell and returns its output lines. </summary>
        public static List<string> Shell(string command)
        {
            int exitCode;
            return ExecuteWithOutput("shell " + command, out exitCode);
        }

        public static bool Push(string local, string remote)
        {
            return Execute(string.Format("push {0} {1}", ToolHelper.Quote(local), ToolHelper.Quote(remote)));
        }

        public static bool Pull(string remote, string local)
        {
            return Execute(string.Format("pull {0} {1}", ToolHelper.Quote(remote), ToolHelper.Quote(local)));
        }

        /// <summary> Installs or replaces an app; adb prints "Failure [...]" when the package manager refuses it. </summary>
        public static bool Install(string apk)
        {
            int exitCode;
            List<string> output = ExecuteWithOutput("install -r " + ToolHelper.Quote(apk), out exitCode);
            return exitCode == 0 && !output.Any(l => l.StartsWith("Failure"));
        }

        public static bool Reboot()
        {
            return Execute("reboot");
        }

        /// <summary> An insecure boot image (ro.secure=0) lets adb write to the system partition. </summary>
        public static bool IsBootInsecure()
        {
            return Shell("getprop ro.secure").Select(l => l.Trim()).FirstOrDefault() == "0";
        }

        /// <summary> Lists the framework files the device keeps in /system/framework. </summary>
        public static DeviceApplications ListAppsOnDevice()
        {
            const string frameworkFolder = "/system/framework/";
            var apps = new DeviceApplications();
            foreach (string line in Shell("ls " + frameworkFolder))
            {
                string name = line.Trim();
                if (name.EndsWith(".apk") || name.EndsWith(".jar"))
                {
                    apps.FrameworkApps.Add(frameworkFolder + name);
                }
            }
            return apps;
        }

        #endregion
    }
}
