/*
 * Checks TenSolutionIOWrapper's solution files. A new file takes its SolutionName from the file
 * name. Projects inside the solution folder are stored relative to it and resolved back on load.
 * Renaming a solution to its own name leaves the path alone. Legacy files keep projects in
 * per-type groups and must carry SolutionName, and a current-format file with a broken project
 * entry loads as null.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DALSAFEN.Logic.TenSolution;
using Xunit;

namespace DALSAFEN.Tests.DALSAFEN
{
    public class TenSolutionIOTests
    {
        [Fact]
        public void SolutionIsCreatedSavedWithTwoProjectsAndLoadedBack()
        {
            string folder = TestFolders.Create();
            string path = Path.Combine(folder, "Workspace", "Rom.tsln");
            TenSolutionIOWrapper.CreateNewSolutionFile(path);
            TenSolutionValues created = TenSolutionIOWrapper.LoadSolutionFromFile(path);
            // "Rom.tsln" gives the name "Rom".
            Assert.Equal("Rom", created.Settings.GetSettingString("SolutionName"));
            Assert.Empty(created.Projects);

            // A project inside the solution folder is stored relative to it, one outside keeps its full path.
            string inside = Path.Combine(folder, "Workspace", "SystemUI", "SystemUI.apkproject");
            string outside = Path.Combine(folder, "Other", "framework", "framework.frwproject");
            created.Projects.Add(inside);
            created.Projects.Add(outside);
            // No path is passed, so the values must carry the file path from loading.
            Assert.True(TenSolutionIOWrapper.SaveSolutionToFile(created));

            // Reads the raw XML to check the stored form, not just what loading resolves back.
            var stored = XDocument.Load(path).Root.Element("Projects").Elements().Select(p => p.Attribute("Value").Value).ToList();
            Assert.Equal(new[] { Path.Combine("SystemUI", "SystemUI.apkproject"), outside }, stored);

            TenSolutionValues loaded = TenSolutionIOWrapper.LoadSolutionFromFile(path);
            // The relative entry is joined with the solution folder again, and the outside path is
            // kept as written.
            Assert.Equal(new[] { inside, outside }, loaded.Projects);
            Assert.Equal("Rom", loaded.Settings.GetSettingString("SolutionName"));
        }

        [Fact]
        public void RenamingTheSolutionToItsOwnNameKeepsItsFile()
        {
            string path = Path.Combine(TestFolders.Create(), "Rom.tsln");
            var solution = new TenSolutionViewModel(null, path);
            solution.Initialize();

            // Renaming to the current name returns the same path, and the stored name is
            // unchanged.
            Assert.Equal(path, solution.RenameSolution("Rom"));
            Assert.Equal("Rom", TenSolutionIOWrapper.LoadSolutionFromFile(path).Settings.GetSettingString("SolutionName"));
        }

        [Fact]
        public void LegacySolutionListsItsProjectGroupsInOrderAndNeedsItsName()
        {
            string folder = TestFolders.Create();
            string path = Path.Combine(folder, "Old.tsln");
            var groups = new XElement("TenSolution",
                new XElement("BootProjects", new XElement("Project", new XAttribute("Value", "boot/boot.bootproject"))),
                new XElement("ApkProjects", new XElement("Project", new XAttribute("Value", "app/app.apkproject"))),
                new XElement("M10Projects", new XElement("Project", new XAttribute("Value", "/themes/t.m10project"))));
            // The copy constructor makes a deep copy, so only legacy gets Settings while groups
            // stays without it for the later case.
            var legacy = new XElement(groups);
            legacy.Add(new XElement("Settings", new XElement("SolutionName", new XAttribute("Value", "Old"))));
            legacy.Save(path);

            TenSolutionValues loaded = TenSolutionIOWrapper.LoadSolutionFromFile(path);
            // The file lists Boot, then Apk, then M10, but the result comes in Apk, M10, Boot
            // order. Relative entries are joined with the solution folder, and the absolute one is
            // kept as is.
            Assert.Equal(new[] { Path.Combine(folder, "app/app.apkproject"), "/themes/t.m10project", Path.Combine(folder, "boot/boot.bootproject") },
                         loaded.Projects);
            Assert.Equal("Old", loaded.Settings.GetSettingString("SolutionName"));

            // The name is stored under Name instead of SolutionName, so the legacy file is
            // rejected and loading gives null.
            groups.Add(new XElement("Settings", new XElement("Name", new XAttribute("Value", "Old"))));
            groups.Save(path);
            Assert.Null(TenSolutionIOWrapper.LoadSolutionFromFile(path));

            // A current file whose project entry lacks its value is rejected whole.
            new XElement("TenSolution", new XAttribute("Version", 2), new XElement("Projects", new XElement("Project"))).Save(path);
            Assert.Null(TenSolutionIOWrapper.LoadSolutionFromFile(path));
        }
    }
}
