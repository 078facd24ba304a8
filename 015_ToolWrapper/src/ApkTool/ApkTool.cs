using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppSettings;
using LogFramework;
using Utilities;

namespace ToolWrapper.ApkTool
{
    /// <summary>
    /// Runs apktool. Each version lives in its own folder External\ApkTool\&lt;version&gt; holding its
    /// jar files; frameworks are kept in apktool's framework folder, which every call names.
    /// </summary>
    public static class ApkTool
    {
        /// <summary>
        /// Thirty minutes in milliseconds (30 * 60 * 1000 = 1,800,000), passed on to
        /// ToolHelper.RunJava.
        /// </summary>
        const int Timeout = 30 * 60 * 1000;
        const string MainClass = "brut.apktool.Main";

        /// <summary> Changed from worker threads too; each subscriber is notified on its own dispatcher. </summary>
        public static MTObservableCollection<ApkToolFrameworkViewModel> Frameworks { get; private set; }

        static ApkTool()
        {
            Frameworks = new MTObservableCollection<ApkToolFrameworkViewModel>();
        }

        #region Versions

        static string VersionsPath
        {
            get { return ToolHelper.GetExternalPath("ApkTool"); }
        }

        public static bool HasApkToolVersion(string version)
        {
            // Null or empty never matches. Without this check, Path.Combine with an empty version
            // would give the versions folder itself, which exists.
            return !string.IsNullOrEmpty(version) && Directory.Exists(Path.Combine(VersionsPath, version));
        }

        /// <summary> The folder of that apktool version, null when it isn't there. </summary>
        public static string GetApkToolPath(string version)
        {
            return HasApkToolVersion(version) ? Path.Combine(VersionsPath, version) : null;
        }

        /// <summary> The folder of the highest apktool version, null when there is none. </summary>
        public static string GetNewestApkTool()
        {
            if (!Directory.Exists(VersionsPath))
            {
                return null;
            }
            Version version;
            // Only folders whose names parse as a Version count, and they are ordered as versions,
            // not as text, so "2.10.0" comes before "2.9.1". The out variable only receives the
            // unused parse result. The full folder path is returned.
            return Directory.EnumerateDirectories(VersionsPath)
                            .Where(d => Version.TryParse(Path.GetFileName(d), out version))
                            .OrderByDescending(d => Version.Parse(Path.GetFileName(d)))
                            .FirstOrDefault();
        }

        #endregion

        #region Decompile / compile

        public static ApkToolResult DecompileApk(string apk, string outDir, bool useCustom, string customVersion, string frameworkTag, bool decodeResources, string extraArgs)
        {
            // -s keeps classes.dex as it is, the caller disassembles it with SmaliTool.
            string args = "-f -s";
            if (!decodeResources)
            {
                // -r leaves the resources undecoded.
                args += " -r";
            }
            if (!string.IsNullOrEmpty(frameworkTag))
            {
                // -t selects the frameworks installed under that tag.
                args += " -t " + ToolHelper.Quote(frameworkTag);
            }
            // extraArgs goes in as written, unquoted, just before the input APK. When it is empty,
            // two spaces are left there.
            args += string.Format(" -o {0} {1} {2}", ToolHelper.Quote(outDir), extraArgs, ToolHelper.Quote(apk));
            return Run(useCustom, customVersion, "d", args);
        }

        /// <summary> Builds dir into outApk; useDedicatedAapt takes the aapt kept in External\ApkTool. </summary>
        public static ApkToolResult CompileApk(string dir, string outApk, bool useCustom, string customVersion, bool useDedicatedAapt, string extraArgs)
        {
            string args = "";
            if (useDedicatedAapt)
            {
                string aapt = ToolHelper.GetProgram("ApkTool", "aapt");
                if (File.Exists(aapt))
                {
                    args += " -a " + ToolHelper.Quote(aapt);
                }
                else
                {
                    // A missing dedicated aapt only causes a warning; the build still runs, just
                    // without -a.
                    Logger.LogWarning("No dedicated aapt found in " + VersionsPath + ", apktool uses its own");
                }
            }
            args += string.Format(" -o {0} {1} {2}", ToolHelper.Quote(outApk), extraArgs, ToolHelper.Quote(dir));
            return Run(useCustom, customVersion, "b", args);
        }

        static ApkToolResult Run(bool useCustom, string customVersion, string command, string args)
        {
            var output = new List<string>();
            // useCustom asks for exactly that version folder; otherwise the highest installed one
            // is used. When none is found, the message is also put into Messages, so callers that
            // only read the result still see why it failed.
            string toolPath = useCustom ? GetApkToolPath(customVersion) : GetNewestApkTool();
            if (toolPath == null)
            {
                string message = "Can't find apktool " + (useCustom ? customVersion : "") + " in " + VersionsPath;
                Logger.LogError(message);
                output.Add(message);
                return new ApkToolResult(false, output);
            }
            int exitCode = RunApkTool(toolPath, command, args, output);
            foreach (string line in output)
            {
                Logger.LogDebug("ApkTool: " + line);
            }
            // Success is judged by the exit code alone, and the whole output is passed on in
            // either case.
            return new ApkToolResult(exitCode == 0, output);
        }

        static int RunApkTool(string toolPath, string command, string args, List<string> output)
        {
            // The "*" wildcard makes java load every jar in the version folder.
            string classPath = ToolHelper.Quote(Path.Combine(toolPath, "*"));
            // -p follows the command and names the same framework folder on every call, so
            // decoding and building see the frameworks InstallFramework put there. Example: -cp
            // "<version>\*" brut.apktool.Main d -p "<framework folder>" -f -s -o ...
            string allArgs = string.Format("-cp {0} {1} {2} -p {3} {4}", classPath, MainClass, command, ToolHelper.Quote(FrameworkPath), args);
            return ToolHelper.RunJava(ExternalSettings.Instance.ApkToolMaxHeapSize, allArgs, Timeout, output);
        }

        #endregion

        #region Frameworks

        /// <summary> apktool's own framework folder. </summary>
        static string FrameworkPath
        {
            // On Windows this is %LOCALAPPDATA%\apktool\framework.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "apktool", "framework"); }
        }

        public static bool InstallFramework(string apkPath, string tag)
        {
            // Framework installs always use the newest version, whatever version a project selects
            // for decoding.
            string toolPath = GetNewestApkTool();
            if (toolPath == null)
            {
                Logger.LogError("Can't find apktool in " + VersionsPath);
                return false;
            }
            var output = new List<string>();
            // With a tag, -t and the quoted tag come first, then the quoted APK path; without one,
            // only the path is passed.
            string args = (string.IsNullOrEmpty(tag) ? "" : "-t " + ToolHelper.Quote(tag) + " ") + ToolHelper.Quote(apkPath);
            int exitCode = RunApkTool(toolPath, "if", args, output);
            if (exitCode != 0)
            {
                Logger.LogError("Installing framework failed: " + string.Join(Environment.NewLine, output));
                return false;
            }
            // The list is reloaded from the folder rather than added to by hand, so it shows
            // whatever file the install wrote.
            LoadFrameworks();
            return true;
        }

        public static void RemoveFramework(ApkToolFrameworkViewModel framework)
        {
            try
            {
                // The file is deleted first, so if deleting throws, the entry stays listed.
                // File.Delete does not throw for a file that is already gone, so a stale entry is
                // still removed.
                File.Delete(framework.FilePath);
                Frameworks.Remove(framework);
            }
            catch (Exception ex)
            {
                Logger.LogError("Can't delete framework file, exception: " + ex.Message);
            }
        }

        public static void RemoveAllFrameworks()
        {
            // Reloading first makes the list match the folder, so files not yet listed are deleted
            // too. ToList copies the list because RemoveFramework removes from it during the loop.
            LoadFrameworks();
            foreach (ApkToolFrameworkViewModel framework in Frameworks.ToList())
            {
                RemoveFramework(framework);
            }
        }

        /// <summary> Reloads the list of installed apktool frameworks. </summary>
        public static void LoadFrameworks()
        {
            Frameworks.Clear();
            if (!Directory.Exists(FrameworkPath))
            {
                return;
            }
            // Only .apk files count, sorted by full path with the default string comparer.
            foreach (string file in Directory.EnumerateFiles(FrameworkPath, "*.apk").OrderBy(f => f))
            {
                Frameworks.Add(new ApkToolFrameworkViewModel(file));
            }
        }

        #endregion
    }
}
