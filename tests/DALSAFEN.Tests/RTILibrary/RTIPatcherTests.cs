/*
 * Patches a built apk with a generated theme through RTIPatcher, then inspects the result with
 * external tools, and checks that a theme for another package is refused before anything is
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RTILibrary;
using Xunit;

namespace DALSAFEN.Tests.RTILibrary
{
    public class RTIPatcherTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder, which Dispose
        /// deletes.
        /// </summary>
        private readonly string folder = RtiFiles.NewFolder();

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PatchApkReplacesAndDeletesEntriesThenSignsWithTestKeysAndAligns()
        {
            // The signing tools and zipalign go beside the test executable.
            RtiFiles.SetUpTools(AppDomain.CurrentDomain.BaseDirectory);
            var apk = RtiFiles.MakeApk(folder);
            var theme = RtiFiles.MakeTheme(folder, "blue", RtiFiles.PackageName, "TestKeys", true);
            var log = new List<string>();
            Action<string, LogStatus> received = (msg, status) => log.Add(status + ": " + msg);

            RTILogger.LogMessageReceived += received;
            try
            {
                RTIPatcher.PatchApk(theme, apk);
            }
            finally
            {
                RTILogger.LogMessageReceived -= received;
            }

            // The output is named after the input apk with _patched added.
            var output = Path.Combine(folder, "app_patched.apk");
            Assert.Contains("Success: Patched apk written to " + output, log);
            Assert.Equal("blue", RtiFiles.Read(output, "res/drawable/icon.png"));
            Assert.Null(RtiFiles.Read(output, "assets/gone.txt"));
            Assert.Null(RtiFiles.Read(output, "META-INF/OLD.SF"));
            // Run fails the test unless the tool exits with 0, so these lines check the jar
            // signature, the apk signature and 4-byte alignment.
            Assert.Contains("jar verified.", RtiFiles.Run("jarsigner", "-verify \"" + output + "\""));
            RtiFiles.Run("apksigner", "verify \"" + output + "\"");
            RtiFiles.Run("zipalign", "-c 4 \"" + output + "\"");
        }

        [Fact]
        public void ThemeForAnotherPackageIsRefused()
        {
            var apk = RtiFiles.MakeApk(folder);
            var theme = RtiFiles.MakeTheme(folder, "red", "com.example.other", "KeepOld", false);

            var e = Assert.Throws<InvalidOperationException>(() => RTIPatcher.PatchApk(theme, apk));

            Assert.Equal("The theme is made for package 'com.example.other', but the apk has 'com.example.app'!", e.Message);
            // The refusal comes before any output file exists.
            Assert.False(File.Exists(Path.Combine(folder, "app_patched.apk")));
        }
    }
}
