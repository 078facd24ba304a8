/*
 * Checks that PathSettings, initialized on a fresh temporary folder, saves exactly one XML file in
 * which each setting is a Setting element carrying its Name, its Value and the name of its .NET
 * type. A string collection is stored as one string, with each item followed by an asterisk.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AppSettings;
using Xunit;

namespace DALSAFEN.Tests.AppSettings
{
    public class SettingsTests
    {
        [Fact]
        public void SaveWritesEachValueWithItsTypeIntoTheSettingsFolder()
        {
            string folder = TestFolders.Create();
            PathSettings settings = PathSettings.Instance;
            settings.Initialize(folder);
            settings.ADB = "/usr/bin/adb";
            settings.RecentPaths.Add("a");
            settings.RecentPaths.Add("b");
            // This value is never assigned in the test, so its Type attribute is checked for a
            // value that comes only from the defaults.
            Assert.True(settings.AutoScanCustomProjectPath);

            settings.Save();

            // Single fails if Save writes no file or more than one file anywhere under the folder,
            // subfolders included.
            string file = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Single();
            var entries = XDocument.Load(file).Root.Elements("Setting").ToDictionary(e => (string)e.Attribute("Name"));
            Assert.Equal("/usr/bin/adb", (string)entries["ADB"].Attribute("Value"));
            Assert.Equal("String", (string)entries["ADB"].Attribute("Type"));
            // Items "a" and "b" each get a trailing '*', which gives "a*b*". This also requires
            // RecentPaths to hold nothing else after Initialize on the new folder.
            Assert.Equal("a*b*", (string)entries["RecentPaths"].Attribute("Value"));
            Assert.Equal("StringCollection", (string)entries["RecentPaths"].Attribute("Type"));
            Assert.Equal("Boolean", (string)entries["AutoScanCustomProjectPath"].Attribute("Type"));
        }
    }
}
