/*
 * Runs RemoteThemeInjector.exe under mono in a folder holding an apk, two themes and the tools,
 * answers its prompts through standard input and checks the patched apk it writes.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using DALSAFEN.Tests.RTILibrary;
using Xunit;

namespace DALSAFEN.Tests.RemoteThemeInjector
{
    public class ProgramTests : IDisposable
    {
        private readonly string folder = RtiFiles.NewFolder();

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RunWithTwoThemesAsksAgainAfterAWrongNumberThenPatchesTheChosenTheme()
        {
            foreach (var file in new[] { "RemoteThemeInjector.exe", "RTILibrary.dll", "DotNetZip.dll" })
            {
                // The program and its libraries are copied so it runs in the folder with the apk
                // and themes.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
            }
            var apk = RtiFiles.MakeApk(folder);
            RtiFiles.MakeTheme(folder, "red", RtiFiles.PackageName, "KeepOld", true);
            RtiFiles.MakeTheme(folder, "blue", RtiFiles.PackageName, "KeepOld", true);

            RtiFiles.SetUpTools(folder);

            // 3 is out of range for two themes and gets one retry message, then 2 chooses a theme,
            // followed by an empty line.
            var output = RtiFiles.Run("mono", "RemoteThemeInjector.exe", folder, "3\n2\n\n");

            Assert.Single(Regex.Matches(output, "Please enter a valid number!"));
            // The listing order is not assumed; the theme shown as [2] is the expected one.
            var chosen = Regex.Match(output, @"\[2\]: (\w+)").Groups[1].Value;
            Assert.Contains("Theme: " + chosen, output);
            var patched = Path.Combine(folder, "app_patched.apk");
            Assert.Equal(chosen, RtiFiles.Read(patched, "res/drawable/icon.png"));
            Assert.Null(RtiFiles.Read(patched, "assets/gone.txt"));
            // Keeping the old signature puts the original manifest and signature back.
            Assert.Equal(RtiFiles.Read(apk, "AndroidManifest.xml"), RtiFiles.Read(patched, "AndroidManifest.xml"));
            Assert.Equal("old signature", RtiFiles.Read(patched, "META-INF/OLD.SF"));
            RtiFiles.Run("zipalign", "-c 4 app_patched.apk", folder);
        }
    }
}
