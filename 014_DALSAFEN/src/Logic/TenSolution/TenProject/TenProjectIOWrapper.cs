/*
 * Reads and writes a project's state as XML: a settings block, a list of open documents with their
 * vertical offsets, and a list of marked lines. LoadProjectFromFile walks the root element's
 * Settings, OpenDocuments and MarkedLines children and packs what it finds into a
 * TenProjectValues. It skips or defaults malformed records with a warning rather than failing the
 * load. SaveProjectToFile writes the same element and attribute names the loader reads.
 * CreateNewProjectFile stamps the current version into the caller's settings before the first
 * save, and the loader uses that stored version to tell an older file from a current one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using LogFramework;
using DALSAFEN.Logic.Misc;

namespace DALSAFEN.Logic.TenSolution.TenProject
{
    /// <summary>
    /// Reads and writes a project file as XML with root "EvbelixTenProject", holding a settings
    /// block, open documents and marked lines.
    /// </summary>
    public static class TenProjectIOWrapper
    {
        /// <summary>
        /// Returns null when the file is absent. Otherwise each broken open-document or marked-line
        /// record is handled on its own, so one bad entry does not discard the rest of the lists.
        /// </summary>
        public static TenProjectValues LoadProjectFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Logger.LogError("Can't find project file, path: " + path);
                return null;
            }

            var xDocument = XDocument.Load(path);
            var xRoot = xDocument.Element("EvbelixTenProject");
            var xProjectSettings = xRoot.Element("Settings");
            var projectSettings = XmlSettingsWrapper.ReadSettings(xProjectSettings);
            // A missing version setting yields 0, and the check below does not warn for 0. Only a
            // positive version that differs from the current default counts as an older file. For
            // example, a stored 0 loads silently, while any stored value above 0 that differs from
            // the default logs the conversion warning.
            var projectVersion = projectSettings.GetSettingInt("version", 0);

            //warn when an older project file gets converted
            if (projectVersion > 0 && projectVersion != TenProjectDefaultValues.DefaultVersionValue)
            {
                Logger.LogWarning("Converting old project, please ensure all project settings were transfered correctly.\r\nThis happens only one time per project. Filename: " + Path.GetFileName(path));
            }

            //read open documents
            var openDocuments = new List<OpenDocumentReference>();
            var xOpenDocuments = xRoot.Element("OpenDocuments");
            if (xOpenDocuments != null)
            {
                foreach (var xOpenDocument in xOpenDocuments.Elements())
                {
                    //attributes:
                    var xAttributePath = xOpenDocument.Attribute("Path");
                    var xAttributeOffset = xOpenDocument.Attribute("Offset");
                    // Both attributes are required. A record lacking either is skipped, so the
                    // list only ever holds references with a path and an offset.
                    if (xAttributePath == null || xAttributeOffset == null)
                    {
                        Logger.LogWarning("Got a broken 'open document' record with missing attributes!");
                        continue;
                    }

                    var openFilePath = xAttributePath.Value;
                    double verticalOffset;
                    // The offset is parsed with the invariant culture, so a value like "120.5"
                    // reads the same on a machine whose locale uses a comma as its decimal
                    // separator.
                    if (!double.TryParse(xAttributeOffset.Value, NumberStyles.Float,
                            CultureInfo.InvariantCulture, out verticalOffset))
                    {
                        Logger.LogWarning("Broken vertical offset for 'open document', ignoring vertical offset. Value: " + xAttributeOffset.Value);
                        // A bad offset keeps the record and sets the offset to 0, unlike a bad
                        // line number below, which drops the whole record.
                        verticalOffset = 0;
                    }
                    
                    var openDocumentReference = new OpenDocumentReference(openFilePath, verticalOffset);
                    openDocuments.Add(openDocumentReference);
                }
            }


            //read marked lines
            var markedLines = new List<MarkedLineReference>();
            var xMarkedLines = xRoot.Element("MarkedLines");
            if (xMarkedLines != null)
            {
                foreach (var xMarkedLine in xMarkedLines.Elements())
                {
                    //attributes:
                    var xAttributePath = xMarkedLine.Attribute("Path");
                    var xAttributeLineNumber = xMarkedLine.Attribute("LineNumber");
                    if (xAttributePath == null || xAttributeLineNumber == null)
                    {
                        Logger.LogWarning("Got a broken 'marked line' record with missing attributes!");
                        continue;
                    }

                    var documentPath = xAttributePath.Value;
                    var lineNumber = 0;
                    // The line number is parsed with int.TryParse's default culture-sensitive
                    // integer rules. A value such as "12a" fails, and that record is skipped
                    // rather than defaulted.
                    if (!int.TryParse(xAttributeLineNumber.Value, out lineNumber))
                    {
                        Logger.LogWarning("Broken line number for 'marked line', ignoring record. Value: " + xAttributeLineNumber.Value);
                        continue;
                    }

                    var markedLineReference = new MarkedLineReference(documentPath, lineNumber);
                    markedLines.Add(markedLineReference);
                }
            }

            // Settings come straight from ReadSettings. Each list is empty, not null, when its
            // section is missing from the file.
            return new TenProjectValues(projectSettings, openDocuments, markedLines);
        }

        /// <summary>
        /// Any exception while building or writing the document is logged and swallowed. The method
        /// returns normally either way, so callers cannot tell whether the file was written.
        /// </summary>
        public static void SaveProjectToFile(TenProjectValues projectValues, string path)
        {
            try
            {

                var doc = new XDocument();

                var xRoot = new XElement("EvbelixTenProject");
                doc.Add(xRoot);

                var xSettings = XmlSettingsWrapper.WriteSettings(projectValues.Settings);
                xRoot.Add(xSettings);

                var xOpenDocuments = new XElement("OpenDocuments");
                xRoot.Add(xOpenDocuments);
                foreach (var openDocument in projectValues.OpenDocuments)
                {
                    var xRecord = new XElement("OpenDocument");
                    xRecord.Add(new XAttribute("Path", openDocument.Path));
                    // The double goes through XAttribute's own formatting, which the loader reads
                    // back with its invariant-culture parse.
                    xRecord.Add(new XAttribute("Offset", openDocument.VerticalOffset));
                    xOpenDocuments.Add(xRecord);
                }

                //save marked lines
                var xMarkedLines = new XElement("MarkedLines");
                xRoot.Add(xMarkedLines);
                foreach (var markedLine in projectValues.MarkedLines)
                {
                    var xRecord = new XElement("MarkedLine");
                    xRecord.Add(new XAttribute("Path", markedLine.Path));
                    xRecord.Add(new XAttribute("LineNumber", markedLine.LineNumber));
                    xMarkedLines.Add(xRecord);
                }


                // The target folder is created first so a save into a new directory succeeds. An
                // existing folder is left as it is.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                doc.Save(path);
            }
            catch (Exception ex)
            {
                Logger.LogError("Can't save project file! Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds the version entry to the settings object the caller passes in, then saves a project
        /// with no open documents and no marked lines.
        /// </summary>
        public static void CreateNewProjectFile(string path, XmlSettingsObject settings)
        {
            //add version info to the settings:
            settings.AddSetting("version", TenProjectDefaultValues.DefaultVersionValue);
            // Null lists become empty lists in TenProjectValues, so the new file gets empty
            // OpenDocuments and MarkedLines elements.
            var projectValues = new TenProjectValues(settings, null, null);
            SaveProjectToFile(projectValues, path);
        }
    }

    /// <summary>
    /// Bundle passed between the loader, the saver and their callers. Its two list properties are
    /// never null after construction; Settings is stored as given.
    /// </summary>
    public class TenProjectValues
    {
        public XmlSettingsObject Settings { get; private set; }
        public List<OpenDocumentReference> OpenDocuments { get; private set; }
        public List<MarkedLineReference> MarkedLines{get; private set; }
        
        public TenProjectValues(XmlSettingsObject settings, List<OpenDocumentReference> openDocuments, List<MarkedLineReference> markedLines)
        {
            Settings = settings;
            MarkedLines = markedLines ?? new List<MarkedLineReference>();
            OpenDocuments = openDocuments ?? (new List<OpenDocumentReference>());
        }
    }

    /// <summary>
    /// One open-document entry: the path exactly as stored in the file and its vertical offset.
    /// </summary>
    public class OpenDocumentReference
    {
        public string Path { get; private set; }
        public double VerticalOffset { get; private set; }

        public OpenDocumentReference(string path, double offset)
        {
            Path = path;
            VerticalOffset = offset;
        }
    }

    /// <summary>
    /// One marked line: a document path plus a line number, taken from the file with no range
    /// check, so 0 or negative values pass through.
    /// </summary>
    public class MarkedLineReference
    {
        public string Path { get; private set; }
        public int LineNumber { get; private set; }

        public MarkedLineReference(string path, int lineNumber)
        {
            Path = path;
            LineNumber = lineNumber;
        }
    }
}
