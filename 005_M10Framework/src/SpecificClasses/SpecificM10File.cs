/*
 * Holds a decoded file: the header bytes as a hex string, the version, the path and a list of
 * top-level containers. The file is filled either from a RawM10File, by wrapping each child of its
 * main container in a SpecificContainer, or from XML text. GetXmlData writes the same state back
 * out as XML. The root element carries Filename, Version and Header attributes, and each of its
 * child elements is one main container.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using LogFramework;
using M10Framework.Constants;
using M10Framework.RawClasses;
using M10Framework.SpecificClasses.SpecificContainers;
using Utilities;

namespace M10Framework.SpecificClasses
{
    class SpecificM10File
    {
        public SpecificM10File()
        {
            MainContainers = new List<SpecificContainer>();
        }

        public string Path { get; private set; }

        public string UnknownHeaderHex { get; private set; }

        public int Version { get; private set; }

        public List<SpecificContainer> MainContainers { get; private set; }

        /// <summary>
        /// Appends to MainContainers without clearing it first, so loading twice into one object
        /// doubles the list.
        /// </summary>
        public void LoadFromRawFile(RawM10File file)
        {
            UnknownHeaderHex = M10Utilities.DecodeBytesToString(file.UnknownHeaderPart);
            Version = file.Version;

            Path = file.Path;

            foreach (RawContainer rawContainer in file.MainContainer.Childs)
            {
                var newContainer = new SpecificContainer();
                newContainer.LoadFromRawContainer(rawContainer);
                MainContainers.Add(newContainer);
            }
        }


        /// <summary>
        /// Returns false after logging if the root, the Header attribute or the Version attribute
        /// is missing, or if anything throws. Containers added before a failure stay in the list.
        /// Path is not set from the Filename attribute, so it stays null after an XML load.
        /// </summary>
        public bool LoadFromXmlData(string xmlString)
        {
            try
            {
                XDocument doc = XDocument.Parse(xmlString);

                XElement rootElement = doc.Root;

                if (rootElement == null)
                {
                    Logger.LogFatalError("No document root found!");
                    return false;
                }

                XAttribute headerAttribute = rootElement.Attribute(XmlStrings.Header);

                if (headerAttribute == null)
                {
                    Logger.LogFatalError("No file header found!");
                    return false;
                }

                UnknownHeaderHex = headerAttribute.Value;

                XAttribute versionAttribute = rootElement.Attribute(XmlStrings.Version);

                if (versionAttribute == null)
                {
                    Logger.LogFatalError("No version found!");
                    return false;
                }

                // A non-numeric version throws here; the catch below turns that into a false
                // result.
                Version = int.Parse(versionAttribute.Value);

                // Every child element of the root becomes a container, whatever its name.
                foreach (var element in rootElement.Elements())
                {
                    var newContainer = new SpecificContainer();
                    newContainer.LoadFromXmlData(element);
                    MainContainers.Add(newContainer);
                }

                return true;
            }
            catch (System.Exception ex)
            {
                Logger.LogFatalError(ex);
                return false;
            }
        }


        public string GetXmlData()
        {
            var doc = new XDocument();

            var rootElement = new XElement(XmlStrings.Root);

            // Path is null after an XML load, and Path.GetFileName(null) returns null, so the
            // attribute falls back to an empty string.
            rootElement.Add(new XAttribute(XmlStrings.FileName, System.IO.Path.GetFileName(Path) ?? string.Empty));
            rootElement.Add(new XAttribute(XmlStrings.Version, Version));
            // A load must have run first: UnknownHeaderHex is otherwise null, and XAttribute
            // throws on a null value.
            rootElement.Add(new XAttribute(XmlStrings.Header, UnknownHeaderHex));

            foreach (var container in MainContainers)
            {
                var containerData = container.GetXmlData();
                rootElement.Add(containerData);
            }

            doc.Add(rootElement);

            var sb = new StringBuilder();

            using (TextWriter writer = new Utf8StringWriter(sb))
            {
                doc.Save(writer);
            }

            return sb.ToString();
        }
    }
}
