using System.IO;
using System.Linq;
using Ionic.Zip;
using global::ToolWrapper.ApkTool;
using Xunit;

namespace DALSAFEN.Tests.ToolWrapper
{
    [Collection("Tools")]
    public class ApkToolTests
    {
        readonly ToolSetup setup;

        public ApkToolTests(ToolSetup setup)
        {
            this.setup = setup;
        }

        [Fact]
        public void DecompiledApkKeepsItsDexAndCompilesBack()
        {
            string data = Path.Combine(setup.Folder, "Data");
            Directory.CreateDirectory(data);
            // The messages are joined only to explain a failed assertion.
            ApkToolResult decompiled = ApkTool.DecompileApk(setup.Apk, data, false, "", "", true, "");
            Assert.True(decompiled.Succeeded, string.Join("\n", decompiled.Messages));
            Assert.Contains("org.example.tiny", File.ReadAllText(Path.Combine(data, "AndroidManifest.xml")));
            // With these arguments the dex stays whole in the output folder instead of being
            // turned into smali.
            Assert.True(File.Exists(Path.Combine(data, "classes.dex")));

            string rebuilt = Path.Combine(setup.Folder, "rebuilt.apk");
            ApkToolResult compiled = ApkTool.CompileApk(data, rebuilt, false, "", false, "");
            Assert.True(compiled.Succeeded, string.Join("\n", compiled.Messages));
            using (var zip = new ZipFile(rebuilt))
            {
                // The rebuilt apk must hold both the dex and the compiled manifest.
                Assert.True(zip.ContainsEntry("classes.dex") && zip.ContainsEntry("AndroidManifest.xml"));
            }

            // Without apktool.yml the folder can no longer be compiled, and the failure message
            // must name the missing file.
            File.Delete(Path.Combine(data, "apktool.yml"));
            ApkToolResult failed = ApkTool.CompileApk(data, rebuilt, false, "", false, "");
            Assert.False(failed.Succeeded);
            Assert.Contains(failed.Messages, m => m.Contains("apktool.yml"));
        }

        [Fact]
        public void VersionsAreTheFoldersBesideTheProgram()
        {
            // The newest version is the folder named 2.7.0.
            Assert.Equal("2.7.0", Path.GetFileName(ApkTool.GetNewestApkTool()));
            Assert.True(ApkTool.HasApkToolVersion("2.7.0"));
            // No folder exists for version 1.0, so its path is null.
            Assert.Null(ApkTool.GetApkToolPath("1.0"));
            ApkToolResult result = ApkTool.DecompileApk(setup.Apk, Path.Combine(setup.Folder, "Other"), true, "1.0", "", true, "");
            Assert.False(result.Succeeded);
            Assert.Contains("1.0", result.Messages.Single());
        }

        [Fact]
        public void InstalledFrameworksAreListedAndRemoved()
        {
            // Installs Debian's framework-res.apk under a tag.
            Assert.True(ApkTool.InstallFramework("/usr/share/android-framework-res/framework-res.apk", "my_tag"));
            Assert.Contains(ApkTool.Frameworks, f => f.ID == "1" && f.Tag == "my_tag");
            ApkTool.RemoveAllFrameworks();
            // Reloading after removal shows the frameworks are gone from disk, not just from the
            // in-memory list.
            ApkTool.LoadFrameworks();
            Assert.Empty(ApkTool.Frameworks);
        }
    }
}
