using System;
using System.Collections.Generic;
using System.IO;
using AppSettings;
using LogFramework;

namespace ToolWrapper.JavaSource
{
    /// <summary>
    /// Turns the dex code of an apk, jar or dex file into Java sources: enjarify translates it into
    /// a jar, then the Procyon decompiler (External\Procyon\procyon-decompiler.jar) writes the
    /// sources. With UseJdGui the jar is opened in JD-GUI instead.
    /// </summary>
    public static class JavaGenerator
    {
        public static bool GenerateJavaSources(string apkJarOrDex, string outDir)
        {
            string jar = Path.Combine(Path.GetTempPath(), "JavaGenerator_" + Guid.NewGuid().ToString("N") + ".jar");
            var output = new List<string>();
            string args = string.Format("-f -o {0} {1}", ToolHelper.Quote(jar), ToolHelper.Quote(apkJarOrDex));
            int exitCode = ToolHelper.Run(ToolHelper.GetProgram("Enjarify", "enjarify"), args, ExternalSettings.Instance.Dex2JarTimeout * 1000, output, output);
            if (exitCode != 0 || !File.Exists(jar))
            {
                Logger.LogError("Converting dex to jar failed: " + string.Join(Environment.NewLine, output));
                return false;
            }
            if (ExternalSettings.Instance.UseJdGui)
            {
                return ToolHelper.Start(ToolHelper.GetProgram("JD-GUI", "jd-gui"), ToolHelper.Quote(jar));
            }
            string decompiler = ToolHelper.GetExternalPath("Procyon", "procyon-decompiler.jar");
            if (!File.Exists(decompiler))
            {
                Logger.LogError("Can't find " + decompiler);
                return false;
            }
            Directory.CreateDirectory(outDir);
            output.Clear();
            args = string.Format("-jar {0} -o {1} {2}", ToolHelper.Quote(decompiler), ToolHelper.Quote(outDir), ToolHelper.Quote(jar));
            exitCode = ToolHelper.RunJava(ExternalSettings.Instance.Dex2JarMaxHeapSize, args, ExternalSettings.Instance.JadTimeout * 1000, output);
            File.Delete(jar);
            if (exitCode != 0)
            {
                Logger.LogError("Decompiling jar failed: " + string.Join(Environment.NewLine, output));
                return false;
            }
            return true;
        }
    }
}
