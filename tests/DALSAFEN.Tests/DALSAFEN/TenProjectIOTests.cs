/*
 * Checks TenProjectIOWrapper's round trip of a project file. CreateNewProjectFile writes the given
 * settings, and LoadProjectFromFile returns them with the open documents and marked lines.
 * SaveProjectToFile writes those lists back. The second test writes the XML by hand to show which
 * damaged records loading drops and which it repairs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DALSAFEN.Logic.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;
using Xunit;

namespace DALSAFEN.Tests.DALSAFEN
{
    public class TenProjectIOTests
    {
        [Fact]
        public void ProjectIsSavedAndLoadedWithSettingsOpenDocumentsAndMarkedLines()
        {
            string path = Path.Combine(TestFolders.Create(), "SystemUI", "SystemUI.apkproject");
            var settings = new XmlSettingsObject();
            settings.AddSetting("binaryname", "SystemUI.apk");
            settings.AddSetting("usezipalign", true);
            TenProjectIOWrapper.CreateNewProjectFile(path, settings);
            TenProjectValues created = TenProjectIOWrapper.LoadProjectFromFile(path);
            // The creator adds version 3 even though the passed settings hold only two entries.
            Assert.Equal(3, created.Settings.GetSettingInt("version", 0));
            Assert.Empty(created.OpenDocuments);

            // A fractional scroll offset has to survive the save and load unchanged.
            created.OpenDocuments.Add(new OpenDocumentReference(Path.Combine("smali", "Main.smali"), 12.5));
            created.MarkedLines.Add(new MarkedLineReference(Path.Combine("smali", "Main.smali"), 7));
            created.MarkedLines.Add(new MarkedLineReference("AndroidManifest.xml", 2));
            TenProjectIOWrapper.SaveProjectToFile(created, path);

            TenProjectValues loaded = TenProjectIOWrapper.LoadProjectFromFile(path);
            Assert.Equal("SystemUI.apk", loaded.Settings.GetSettingString("binaryname"));
            Assert.True(loaded.Settings.GetSettingBool("usezipalign", false));
            OpenDocumentReference document = loaded.OpenDocuments.Single();
            Assert.Equal(Path.Combine("smali", "Main.smali"), document.Path);
            Assert.Equal(12.5, document.VerticalOffset);
            // Marked lines come back in the order they were added.
            Assert.Equal(new[] { Path.Combine("smali", "Main.smali") + ":7", "AndroidManifest.xml:2" },
                         loaded.MarkedLines.Select(l => l.Path + ":" + l.LineNumber));
        }

        [Fact]
        public void BrokenRecordsAreSkippedAndABadOffsetScrollsToTheTop()
        {
            string path = Path.Combine(TestFolders.Create(), "p.apkproject");
            new XElement("EvbelixTenProject",
                new XElement("Settings"),
                new XElement("OpenDocuments",
                    new XElement("OpenDocument", new XAttribute("Path", "a.xml")),
                    new XElement("OpenDocument", new XAttribute("Path", "b.xml"), new XAttribute("Offset", "x"))),
                new XElement("MarkedLines",
                    new XElement("MarkedLine", new XAttribute("Path", "a.xml"), new XAttribute("LineNumber", "one")),
                    new XElement("MarkedLine", new XAttribute("LineNumber", "3")),
                    new XElement("MarkedLine", new XAttribute("Path", "b.xml"), new XAttribute("LineNumber", "4")))).Save(path);

            TenProjectValues loaded = TenProjectIOWrapper.LoadProjectFromFile(path);
            OpenDocumentReference document = loaded.OpenDocuments.Single();
            Assert.Equal("b.xml", document.Path);
            // An Offset that does not parse is read as 0, the top of the document, instead of
            // dropping the record.
            Assert.Equal(0, document.VerticalOffset);
            Assert.Equal("b.xml", loaded.MarkedLines.Single().Path);
            // A missing project file gives null, not an exception.
            Assert.Null(TenProjectIOWrapper.LoadProjectFromFile(path + ".missing"));
        }
    }
}
