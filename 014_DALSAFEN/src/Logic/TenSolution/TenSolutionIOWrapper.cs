/*
 * Reads and writes the solution file, an XML document whose root carries a Version attribute, a
 * Projects list and a Settings block. Loading dispatches on that version. Version 1, a lower
 * value, or no attribute at all goes through LoadLegacySolution, which reads four separate project
 * groups and merges them; higher versions read one flat list. On save, rooted project paths are
 * passed through FileSystem.GetRelativePath against the solution folder. On load, relative entries
 * are combined with that same folder into full paths. A structural error during loading is logged
 * and yields null rather than a partial solution, and saving reports success as a bool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using LogFramework;
using Utilities;
using DALSAFEN.Logic.Misc;

namespace DALSAFEN.Logic.TenSolution
{
    public static class TenSolutionIOWrapper
    {
        /// <summary>
        /// Returns null for any of these: a missing file, XML that fails to load, a missing
        /// TenSolution root, a non-numeric version, a missing Projects element, or any project
        /// entry without a Value attribute. One broken entry rejects the whole solution.
        /// </summary>
        public static TenSolutionValues LoadSolutionFromFile(string path)
        {
            if (!File.Exists(path)) return null;

            XDocument xDocument;
            try
            {
                xDocument = XDocument.Load(path);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while loading solution. Message: " + ex.Message);
                return null;
            }

            var xSolution = xDocument.Element("TenSolution");
            if(xSolution == null) return null;

            var xVersionAttribute = xSolution.Attribute(XName.Get("Version"));
            // A missing Version attribute is treated as "1", which routes the file to the legacy
            // reader below.
            var solutionFileString = (xVersionAttribute != null) ? xVersionAttribute.Value : "1";
            int solutionVersion;
            if (!int.TryParse(solutionFileString, out solutionVersion))
            {
                Logger.LogError("Error while loading solution, version attribute is broken!");
                return null;
            }

            // Zero and negative versions also land here, because only values above 1 use the
            // current layout. For example, Version="2" skips this branch.
            if (solutionVersion <= 1)
            {
                return LoadLegacySolution(xSolution, path);
            }

            var projectList = new List<string>();
            var xProjects = xSolution.Element("Projects");
            if (xProjects == null)
            {
                Logger.LogError("Error while loading solution, project list is missing!");
                return null;
            }
            // Relative entries are resolved against the solution's own folder, not the working
            // directory. For a solution in C:\s, the entry "p\x.proj" becomes C:\s\p\x.proj, while
            // a rooted entry is kept unchanged.
            var folder = Path.GetDirectoryName(path);
            foreach (var xProject in xProjects.Elements())
            {
                var xValueAttribute = xProject.Attribute("Value");
                if (xValueAttribute == null)
                {
                    Logger.LogError("Error while loading solution, project  list elements are broken! Missing: Value attribute.");
                    return null;
                }
                var projectPath = xValueAttribute.Value;
                var projectFullPath = Path.IsPathRooted(projectPath) ? projectPath : Path.Combine(folder, projectPath);
                projectList.Add(projectFullPath);
            }

            var xSettings = xSolution.Element("Settings");

            var settings = XmlSettingsWrapper.ReadSettings(xSettings);

            // The stored path is the one passed in, so a later SaveSolutionToFile on these values
            // writes back to the same file.
            return new TenSolutionValues(path, settings, projectList);
        }

        /// <summary>
        /// Write all solution data into file. When the solution is relative to the solution, the path will be set relative and will be converted into absolute on load.
        /// </summary>
        /// <returns></returns>
        public static bool SaveSolutionToFile(TenSolutionValues values)
        {
            // The whole document is built in memory before touching disk. Only the directory
            // creation and the final Save sit inside the try, so an exception while building the
            // XML propagates to the caller instead of returning false.
            var doc = new XDocument();

            var xSolution = new XElement("TenSolution");
            doc.Add(xSolution);

            //versioning
            xSolution.Add(new XAttribute(XName.Get("Version"), TenSolutionDefaultValues.SolutionVersion));

            //projects
            //the folder we are currently saving the solution at
            var solutionFolder = Path.GetDirectoryName(values.SolutionPath);

            var xProjects = new XElement("Projects");
            foreach (var projectPath in values.Projects)
            {
                var xProject = new XElement("Project");

                // Rooted paths go through FileSystem.GetRelativePath with the solution folder;
                // already-relative paths are written unchanged. Both forms are resolved against
                // the same folder again on load.
                var projectStringToSave = Path.IsPathRooted(projectPath) ? 
                    FileSystem.GetRelativePath(solutionFolder, projectPath) : projectPath;
                xProject.Add(new XAttribute("Value", projectStringToSave));

                xProjects.Add(xProject);
            }
            xSolution.Add(xProjects);

            //settings
            var xSettings = XmlSettingsWrapper.WriteSettings(values.Settings);
            // Settings are appended after Projects. The loader looks both up by element name, so
            // their order only shapes the file's layout.
            xSolution.Add(xSettings);

            try
            {
                var saveToDirectory = Path.GetDirectoryName(values.SolutionPath);
                // The directory is created only when it is missing, so saving into a brand-new
                // solution folder works.
                if (!Directory.Exists(saveToDirectory))
                {
                    Directory.CreateDirectory(saveToDirectory);
                }

                // Overwrites any existing file at SolutionPath. Success is reported only after
                // this call returns.
                doc.Save(values.SolutionPath);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while saving solution file. Message: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes a solution with no projects whose SolutionName is the file name without its
        /// extension. For example, a path ending in Demo.xml gets the name "Demo". The bool result
        /// of the save is discarded.
        /// </summary>
        public static void CreateNewSolutionFile(string path)
        {
            var settings = new XmlSettingsObject();
            settings.AddSetting("SolutionName", Path.GetFileNameWithoutExtension(path));
            var tenSolutionValues = new TenSolutionValues(path, settings, null);
            SaveSolutionToFile(tenSolutionValues);
        }

        /// <summary>
        /// Reads the older layout, where projects are split into ApkProjects, FrameworkProjects,
        /// M10Projects and BootProjects. Each group element is optional, but any Project entry
        /// without a Value attribute aborts the load with null.
        /// </summary>
        private static TenSolutionValues LoadLegacySolution(XElement root, string solutionPath)
        {
            var apkProjects = new List<string>();
            var frameworkProjects = new List<string>();
            var m10Projects = new List<string>();
            var bootProjects = new List<string>();

            Logger.LogDebug("Loading legacy solution file: " + solutionPath);

            //load all projects
            var folder = Path.GetDirectoryName(solutionPath);
            var apkProjectsXml = root.Element("ApkProjects");

            if (apkProjectsXml != null)
            {
                // Only children named Project are read in the legacy groups, whereas the current
                // format takes every child of Projects regardless of its name.
                var apkProjectsXmlRecords = apkProjectsXml.Elements("Project");
                foreach (var projectXml in apkProjectsXmlRecords)
                {
                    var xValueAttribute = projectXml.Attribute("Value");
                    if (xValueAttribute == null)
                    {
                        Logger.LogError("Missing value attribute in project entry. Aborting solution loading.");
                        return null;
                    }
                    var projectPath = xValueAttribute.Value;
                    var projectFullPath = Path.IsPathRooted(projectPath) ? projectPath : Path.Combine(folder, projectPath);
                    apkProjects.Add(projectFullPath);
                }
            }

            var frameworkProjectsXml = root.Element("FrameworkProjects");
            if (frameworkProjectsXml != null)
            {
                var frameworkProjectsXmlRecords = frameworkProjectsXml.Elements("Project");
                foreach (var projectXml in frameworkProjectsXmlRecords)
                {
                    var xValueAttribute = projectXml.Attribute("Value");
                    if (xValueAttribute == null)
                    {
                        Logger.LogError("Missing value attribute in project entry. Aborting solution loading.");
                        return null;
                    }
                    var projectPath = xValueAttribute.Value;
                    var projectFullPath = Path.IsPathRooted(projectPath) ? projectPath : Path.Combine(folder, projectPath);
                    frameworkProjects.Add(projectFullPath);
                }
            }

            var m10ProjectsXml = root.Element("M10Projects");
            if (m10ProjectsXml != null)
            {
                var m10ProjectXmlRecords = m10ProjectsXml.Elements("Project");
                foreach (var projectXml in m10ProjectXmlRecords)
                {
                    var xValueAttribute = projectXml.Attribute("Value");
                    if (xValueAttribute == null)
                    {
                        Logger.LogError("Missing value attribute in project entry. Aborting solution loading.");
                        return null;
                    }
                    var projectPath = xValueAttribute.Value;
                    var projectFullPath = Path.IsPathRooted(projectPath) ? projectPath : Path.Combine(folder, projectPath);
                    m10Projects.Add(projectFullPath);
                }
            }

            var bootProjectsXml = root.Element("BootProjects");
            if (bootProjectsXml != null)
            {
                var bootProjectsXmlRecords = bootProjectsXml.Elements("Project");
                foreach (
                    var
                        bootProjectSolutionFile in
                        bootProjectsXmlRecords)
                {
                    var xValueAttribute = bootProjectSolutionFile.Attribute("Value");
                    if (xValueAttribute == null)
                    {
                        Logger.LogError("Missing value attribute in project entry. Aborting solution loading.");
                        return null;
                    }
                    var projectPath = xValueAttribute.Value;
                    var projectFullPath = Path.IsPathRooted(projectPath)
                        ? projectPath
                        : Path.Combine(folder, projectPath);
                    bootProjects.Add(projectFullPath);
                }
            }

            // Unlike the current format, the legacy Settings element is mandatory. It is read
            // through XmlSettingsLoader, which returns null on duplicate names, and must contain
            // SolutionName.
            var settingsXml = root.Element("Settings");
            if (settingsXml == null)
            {
                Logger.LogError("Settings not found in solution file! Aborting loading.");
                return null;
            }

            Dictionary<string, string> loadedSettings = XmlSettingsLoader.LoadSettings(settingsXml);
            if (loadedSettings == null)
            {
                Logger.LogError("Can't load settings! Aborting loading.");
                return null;
            }

            if (!loadedSettings.ContainsKey("SolutionName"))
            {
                Logger.LogError("SolutionName not found in settings! Aborting loading.");
                return null;
            }

            var solutionName = loadedSettings["SolutionName"];

            // Groups are flattened in a fixed order: apk, framework, m10, then boot. Which group a
            // project came from is not kept, because the result has a single list.
            var allProjects = new List<string>();
            allProjects.AddRange(apkProjects);
            allProjects.AddRange(frameworkProjects);
            allProjects.AddRange(m10Projects);
            allProjects.AddRange(bootProjects);

            // Only SolutionName is carried over from the legacy settings; every other entry read
            // above is dropped.
            var settings = new XmlSettingsObject();
            settings.AddSetting("SolutionName", solutionName);
            
            // When these values are later saved, SaveSolutionToFile writes them with the current
            // SolutionVersion and a single Projects list.
            return new TenSolutionValues(solutionPath, settings, allProjects);
        }
    }

    /// <summary>
    /// Holder for one solution's file path, settings and project paths. Projects is never null
    /// after construction.
    /// </summary>
    public class TenSolutionValues
    {
        public List<string> Projects { get; private set; }
        public string SolutionPath { get; private set; }
        public XmlSettingsObject Settings { get; private set; }

        public TenSolutionValues(string path, XmlSettingsObject settings, List<string> projects)
        {
            SolutionPath = path;
            Projects = projects??new List<string>();
            Settings = settings;
        }
    }
}
