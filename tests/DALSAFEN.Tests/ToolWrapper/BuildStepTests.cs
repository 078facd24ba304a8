/*
 * Covers two build steps in the fixture folder. OptiPngTool shrinks a valid png and reports
 * failure for any list that holds a broken file. ZipTool unzips the tiny apk, zips the folder back
 * and unzips again, and the classes.dex bytes must match the fixture's dex after both passes. A
 * dex given to the unzipper is no zip and fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using global::ToolWrapper;
using Xunit;

namespace DALSAFEN.Tests.ToolWrapper
{
    /// <summary> The smaller build steps: png optimizing and the M10 projects' unzip and rezip. </summary>
    [Collection("Tools")]
    public class BuildStepTests
    {
        // An 8x8 red png stored without compression.
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAA00lEQVR4AQHIADf/AP8AAP8AAP8AAP8AAP8AAP8AAP8AAP8AAAD/AAD/AAD/AAD/AAD/AAD/AAD/AAD/AAAA/wAA/wAA/wAA/wAA/wAA/wAA/wAA/wAAAP8AAP8AAP8AAP8AAP8AAP8AAP8AAP8AAAD/AAD/AAD/AAD/AAD/AAD/AAD/AAD/AAAA/wAA/wAA/wAA/wAA/wAA/wAA/wAA/wAAAP8AAP8AAP8AAP8AAP8AAP8AAP8AAP8AAAD/AAD/AAD/AAD/AAD/AAD/AAD/AAD/AAAo/z/BgmUMEAAAAABJRU5ErkJggg==";

        readonly ToolSetup setup;

        public BuildStepTests(ToolSetup setup)
        {
            this.setup = setup;
        }

        [Fact]
        public void OptimizedPngsShrinkAndBrokenOnesFail()
        {
            string png = Path.Combine(setup.Folder, "red.png");
            File.WriteAllBytes(png, Convert.FromBase64String(Png));
            // The png is rewritten in place; the size check reads the same path afterwards.
            Assert.True(OptiPngTool.OptimizePngs(new List<string> { png }));
            Assert.True(new FileInfo(png).Length < 268);

            string broken = Path.Combine(setup.Folder, "broken.png");
            File.WriteAllText(broken, "no png");
            // The list holds the broken file and the valid png, and fails as a whole.
            Assert.False(OptiPngTool.OptimizePngs(new List<string> { broken, png }));
        }

        [Fact]
        public void UnzippedApkRezipsWithTheSameEntries()
        {
            string dir = Path.Combine(setup.Folder, "Unzipped");
            Assert.True(ZipTool.UnzipAPK(setup.Apk, dir));
            // The unzipped dex must equal the fixture's dex byte for byte.
            Assert.Equal(File.ReadAllBytes(setup.Dex), File.ReadAllBytes(Path.Combine(dir, "classes.dex")));

            string apk = Path.Combine(setup.Folder, "rezipped.apk");
            Assert.True(ZipTool.RezipAPK(dir, apk));
            // Unzipping the rezipped apk again proves the new archive is readable and keeps the
            // dex unchanged.
            Assert.True(ZipTool.UnzipAPK(apk, Path.Combine(setup.Folder, "Again")));
            Assert.Equal(File.ReadAllBytes(setup.Dex), File.ReadAllBytes(Path.Combine(setup.Folder, "Again", "classes.dex")));
            Assert.False(ZipTool.UnzipAPK(setup.Dex, Path.Combine(setup.Folder, "NoZip")));
        }
    }
}
