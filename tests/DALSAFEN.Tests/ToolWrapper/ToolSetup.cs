/*
 * Builds the shared inputs for the Tools collection once: xUnit makes one ToolSetup through the
 * collection definition, passes it to each test class's constructor, and disposes it after the
 * last test. The constructor finds the repository root by its stubs folder, points PathSettings at
 * java and the adb script, and moves XDG_DATA_HOME into a new temp folder. It then builds
 * classes.dex with smali and tiny.apk with aapt in that folder. Dispose restores XDG_DATA_HOME and
 * deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using AppSettings;
using Xunit;

namespace DALSAFEN.Tests.ToolWrapper
{
    /// <summary>
    /// Points the settings at java and the adb stand-in, and makes the tests' inputs in a temp
    /// folder with Debian's aapt and smali: a tiny apk (manifest and classes.dex).
    /// </summary>
    [CollectionDefinition("Tools")]
    public class ToolsCollection : ICollectionFixture<ToolSetup>
    {
    }

    public class ToolSetup : IDisposable
    {
        /// <summary>
        /// Lines end in LF, and the sixth line is the add-int that SmaliToolTests replaces by
        /// index.
        /// </summary>
        public const string SmaliSource = ".class public Lorg/example/tiny/Main;\n.super Ljava/lang/Object;\n\n" +
                                          ".method public static add(II)I\n    .registers 3\n    add-int v0, p0, p1\n    return v0\n.end method\n";

        /// <summary>
        /// The working folder of Run, where every input and output of the Tools tests is made;
        /// Dispose deletes it with all contents.
        /// </summary>
        public string Folder { get; private set; }
        public string Dex { get; private set; }
        public string Apk { get; private set; }
        public string RepoRoot { get; private set; }
        /// <summary>
        /// May be null when the variable was unset; passing null back in Dispose removes the
        /// variable again.
        /// </summary>
        readonly string oldDataHome;

        public ToolSetup()
        {
            RepoRoot = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test binaries until a folder with "stubs" is found; if none exists,
            // RepoRoot becomes null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(RepoRoot, "stubs")))
            {
                RepoRoot = Path.GetDirectoryName(RepoRoot);
            }
            PathSettings.Instance.Java = "/usr/bin/java";
            PathSettings.Instance.ADB = Path.Combine(RepoRoot, "stubs", "adb", "adb");
            // Debian's enjarify script takes the first python3 on the PATH, which must be Debian's.
            Environment.SetEnvironmentVariable("PYTHON", "/usr/bin/python3");
            // apktool's framework folder lies below the local application data folder.
            oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // A new GUID per fixture, so runs never share or clash over files.
            Folder = Path.Combine(Path.GetTempPath(), "ToolWrapperTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // Set only after the old value has been saved, so Dispose can put it back.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));

            File.WriteAllText(Path.Combine(Folder, "Main.smali"), SmaliSource);
            File.WriteAllText(Path.Combine(Folder, "AndroidManifest.xml"),
                              "<manifest xmlns:android=\"http://schemas.android.com/apk/res/android\" package=\"org.example.tiny\" " +
                              "android:versionCode=\"1\"><application android:label=\"Tiny\" /></manifest>");
            Dex = Path.Combine(Folder, "classes.dex");
            Apk = Path.Combine(Folder, "tiny.apk");
            // Runs in Folder, so classes.dex is written beside Main.smali at API level 15.
            Run("java", "-jar /usr/share/java/smali.jar a -a 15 -o classes.dex Main.smali");
            // Packages only the manifest, compiled against Debian's framework-res.apk; -f
            // overwrites an existing tiny.apk.
            Run("aapt", "package -f -M AndroidManifest.xml -I /usr/share/android-framework-res/framework-res.apk -F tiny.apk");
            // The dex is added to the apk only after aapt package has created it, so the order of
            // these two calls matters.
            Run("aapt", "add tiny.apk classes.dex");
        }

        /// <summary> Runs a program in Folder and returns its exit code and output. </summary>
        public int Run(string program, string args, out string output)
        {
            var info = new ProcessStartInfo(program, args)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WorkingDirectory = Folder
                };
            using (Process process = Process.Start(info))
            {
                // Both streams are read asynchronously before waiting, so neither pipe can fill up
                // and stall the child process.
                var stdout = process.StandardOutput.ReadToEndAsync();
                var stderr = process.StandardError.ReadToEndAsync();
                // Allows two minutes, then kills the process and waits up to five seconds more for
                // it to end.
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
                // Standard output comes first and then standard error, appended rather than
                // interleaved in time.
                output = stdout.Result + stderr.Result;
                return process.ExitCode;
            }
        }

        public void Run(string program, string args)
        {
            string output;
            // A nonzero exit throws with the command and its output, which makes fixture creation
            // fail for the whole collection.
            if (Run(program, args, out output) != 0)
            {
                throw new InvalidOperationException(program + " " + args + ": " + output);
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
            // Deletes the folder recursively, with every file the tests left in it.
            Directory.Delete(Folder, true);
        }
    }
}
