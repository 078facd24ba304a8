using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using AppSettings;
using LogFramework;

namespace ToolWrapper
{
    /// <summary>
    /// Runs smali and baksmali from External\Smali\smali.jar and baksmali.jar.
    /// </summary>
    public static class SmaliTool
    {
        const int Timeout = 30 * 60 * 1000;

        // smali reports errors as "File.smali[line,column] message".
        static readonly Regex ErrorRegex = new Regex(@"\[(?<line>\d+),(?<column>\d+)\]\s*(?<message>.*)$");

        #region Baksmali

        /// <summary>
        /// Disassembles a dex file into outDir. useParameterRegisters keeps baksmali's pNN names for
        /// method parameters.
        /// </summary>
        public static bool BakSmali(string dex, int api, string outDir, string extraArgs, bool noDebugInfo, bool useParameterRegisters)
        {
            string args = string.Format("d -a {0} -o {1}{2} --parameter-registers {3} {4} {5}", api, ToolHelper.Quote(outDir),
                                        noDebugInfo ? " --debug-info false" : "", useParameterRegisters ? "true" : "false", extraArgs, ToolHelper.Quote(dex));
            return RunJar("baksmali.jar", args, outDir).Succeeded;
        }

        /// <summary> Disassembles an odex file against the framework files in frameworkDir. </summary>
        public static bool Deodex(string odex, string frameworkDir, int api, string outDir)
        {
            string args = string.Format("x -d {0} -a {1} -o {2} {3}", ToolHelper.Quote(frameworkDir), api, ToolHelper.Quote(outDir), ToolHelper.Quote(odex));
            return RunJar("baksmali.jar", args, outDir).Succeeded;
        }

        #endregion

        #region Smali

        public static SmaliResult Smali(string smaliDir, int api, string outDex, string extraArgs)
        {
            string args = string.Format("a -a {0} -o {1} {2} {3}", api, ToolHelper.Quote(outDex), extraArgs, ToolHelper.Quote(smaliDir));
            // smali exits with 0 on syntax errors too, it just writes no dex then. baksmali does
            // the same on wrong arguments.
            if (File.Exists(outDex))
            {
                File.Delete(outDex);
            }
            return RunJar("smali.jar", args, outDex);
        }

        /// <summary>
        /// Assembles the given text on its own and returns the errors smali finds, null when smali
        /// couldn't be run.
        /// </summary>
        public static IEnumerable<SmaliError> CheckSmaliSyntax(string[] lines, int api)
        {
            string folder = Path.Combine(Path.GetTempPath(), "SmaliSyntax_" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, "check.smali");
                File.WriteAllLines(file, lines);
                SmaliResult result = Smali(file, api, Path.Combine(folder, "check.dex"), "");
                if (result.Succeeded)
                {
                    return new List<SmaliError>();
                }
                var errors = new List<SmaliError>();
                foreach (string message in result.Messages)
                {
                    Match match = ErrorRegex.Match(message);
                    if (match.Success)
                    {
                        errors.Add(new SmaliError(int.Parse(match.Groups["line"].Value), int.Parse(match.Groups["column"].Value), match.Groups["message"].Value));
                    }
                }
                return errors.Count > 0 ? errors : null;
            }
            catch (Exception ex)
            {
                Logger.LogError("Checking smali syntax failed, exception: " + ex.Message);
                return null;
            }
            finally
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        /// <summary> Runs the jar; it succeeded when it exited with 0 and wrote outPath. </summary>
        static SmaliResult RunJar(string jar, string args, string outPath)
        {
            var output = new List<string>();
            string jarPath = ToolHelper.GetExternalPath("Smali", jar);
            if (!File.Exists(jarPath))
            {
                string message = "Can't find " + jarPath;
                Logger.LogError(message);
                output.Add(message);
                return new SmaliResult(false, output);
            }
            int exitCode = ToolHelper.RunJava(ExternalSettings.Instance.SmaliMaxHeapSize, "-jar " + ToolHelper.Quote(jarPath) + " " + args, Timeout, output);
            bool succeeded = exitCode == 0 && (File.Exists(outPath) || Directory.Exists(outPath));
            if (!succeeded)
            {
                Logger.LogError(Path.GetFileNameWithoutExtension(jar) + " failed: " + string.Join(Environment.NewLine, output));
            }
            return new SmaliResult(succeeded, output);
        }
    }
}
