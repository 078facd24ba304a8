/*
 * Tests ResourceManager on an ApkProjectViewModel placed in a fresh test folder. Each test writes
 * XML under the project's res/values, then calls Initialize. It then checks either which resources
 * count as non-public or that a malformed public.xml is left untouched on saving.
 */
using System.IO;
using System.Linq;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject.Resources;
using Xunit;

namespace DALSAFEN.Tests.DALSAFEN
{
    public class ResourceManagerTests
    {
        [Fact]
        public void AResourceIsPublicOnlyWhenAPublicIDHasItsTypeAndName()
        {
            var project = new ApkProjectViewModel(null, Path.Combine(TestFolders.Create(), "App", "App.apkproject"));
            string values = Path.Combine(project.DataPath, "res", "values");
            Directory.CreateDirectory(values);
            File.WriteAllText(Path.Combine(values, "strings.xml"),
                "<resources><string name=\"title\">Title</string><string name=\"app_name\">App</string></resources>");
            // Title is declared public only with type "id", so it matches no string entry and is
            // reported as non-public. App_name matches on both type and name.
            File.WriteAllText(Path.Combine(values, "public.xml"),
                "<resources><public type=\"id\" name=\"title\" id=\"0x7f010000\" />" +
                "<public type=\"string\" name=\"app_name\" id=\"0x7f020000\" /></resources>");

            var manager = new ResourceManager(project, null);
            manager.Initialize();

            Assert.Equal(new[] { "String: title" }, manager.GetNonPublicResources().Select(r => r.ToString()));
        }

        [Fact]
        public void ABrokenPublicXmlIsNotRewritten()
        {
            var project = new ApkProjectViewModel(null, Path.Combine(TestFolders.Create(), "App", "App.apkproject"));
            string values = Path.Combine(project.DataPath, "res", "values");
            Directory.CreateDirectory(values);
            // The closing resources tag is missing, so this text is not a complete XML document.
            const string broken = "<resources><public type=\"string\" name=\"app_name\" id=\"0x7f020000\" />";
            File.WriteAllText(Path.Combine(values, "public.xml"), broken);

            var manager = new ResourceManager(project, null);
            manager.Initialize();

            // Saving is expected to report false, and the next assert compares the file text with
            // what was written, character for character.
            Assert.False(manager.GeneratePublicXmlAndSave());
            Assert.Equal(broken, File.ReadAllText(Path.Combine(values, "public.xml")));
        }
    }
}
