/*
 * Holds one typed container node, built from a parsed RawContainer or from its XML element, and
 * turns it back into XML; RawContainer.FromSpecificContainer walks Childs to rebuild the binary
 * tree. Properties and child containers share Childs, in file order when read from binary, but
 * type child, properties, then containers when read from XML. The 4-byte type child is tracked
 * through TypeChild, written as the Type attribute and rebuilt from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using M10Framework.Constants;
using M10Framework.RawClasses;
using M10Framework.SpecificClasses.SpecificProperties;

namespace M10Framework.SpecificClasses.SpecificContainers
{
    /// <summary>
    /// Typed container: its type, its properties and its child containers, kept in file order.
    /// The type child is held as a data child like any other and written as the Type attribute.
    /// </summary>
    class SpecificContainer : SpecificBaseContainer
    {
        public SpecificContainer()
        {
            Childs = new List<SpecificBaseContainer>();
        }

        public int Header { get; private set; }

        /// <summary>
        /// Type id from the type child, null without one.
        /// </summary>
        public int? Type
        {
            // Reads the type child's 4 bytes in machine byte order; binary loading accepts only a
            // 4-byte type child, and XML loading builds one with BitConverter.GetBytes.
            get { return TypeChild == null ? (int?)null : BitConverter.ToInt32(TypeChild.UnknownData, 0); }
        }

        /// <summary>
        /// Points at an entry of Childs rather than a separate child, so binary output keeps it
        /// while GetXmlData leaves it out of the Childs element.
        /// </summary>
        private SpecificContainer TypeChild;

        /// <summary>
        /// Payload when the container holds data instead of children, else null.
        /// </summary>
        public byte[] UnknownData { get; private set; }

        public List<SpecificBaseContainer> Childs { get; private set; }

        public override void LoadFromRawContainer(RawContainer rawContainer)
        {
            Header = rawContainer.Header;

            if (rawContainer.IsDataContainer)
            {
                UnknownData = rawContainer.Data;
                // A data container keeps no children; FromSpecificContainer then writes only these
                // bytes.
                return;
            }

            foreach (RawContainer rawChild in rawContainer.Childs)
            {
                // Only the property header makes a SpecificProperty; every other header, type
                // child included, becomes a SpecificContainer.
                SpecificBaseContainer child = rawChild.Header == ContainerHeaders.PropertyContainer
                    ? (SpecificBaseContainer)new SpecificProperty()
                    : new SpecificContainer();
                child.LoadFromRawContainer(rawChild);
                Childs.Add(child);

                // The first 4-byte child with the type header wins; a later one stays an ordinary
                // child container and appears in the Childs element.
                if (TypeChild == null && rawChild.Header == ContainerHeaders.ContainerTypeChildContainer && rawChild.Data != null && rawChild.Data.Length == sizeof(int))
                    TypeChild = (SpecificContainer)child;
            }
        }

        public void LoadFromXmlData(XElement element)
        {
            Header = ParseHex(element.Attribute(XmlStrings.Header).Value);

            XAttribute typeAttribute = element.Attribute(XmlStrings.Type);
            if (typeAttribute != null)
            {
                // Added first, so the rebuilt binary holds the type child ahead of all properties
                // and child containers.
                TypeChild = new SpecificContainer { Header = ContainerHeaders.ContainerTypeChildContainer, UnknownData = BitConverter.GetBytes(ParseHex(typeAttribute.Value)) };
                Childs.Add(TypeChild);
            }

            XElement unknownElement = element.Element(XmlStrings.UnknownData);
            if (unknownElement != null)
                UnknownData = M10Utilities.EncodeStringToBytes(unknownElement.Value);

            XElement propertiesElement = element.Element(XmlStrings.Properties);
            if (propertiesElement != null)
            {
                foreach (XElement propertyElement in propertiesElement.Elements())
                {
                    var property = new SpecificProperty();
                    property.LoadFromXmlData(propertyElement);
                    Childs.Add(property);
                }
            }

            XElement childsElement = element.Element(XmlStrings.Childs);
            if (childsElement != null)
            {
                foreach (XElement childElement in childsElement.Elements())
                {
                    var child = new SpecificContainer();
                    child.LoadFromXmlData(childElement);
                    Childs.Add(child);
                }
            }
        }

        public override XElement GetXmlData()
        {
            // Untyped containers and types ContainerTypes can't name fall back to the default
            // element name.
            string name = Type == null ? null : ContainerTypes.TranslateTypeToName(Type.Value);
            var root = new XElement(name ?? XmlStrings.DefaultContainer);
            root.Add(new XAttribute(XmlStrings.Header, FormatHex(Header)));

            if (Type != null)
                root.Add(new XAttribute(XmlStrings.Type, FormatHex(Type.Value)));

            // Scene nodes are named after their Name property.
            SpecificProperty nameProperty = Childs.OfType<SpecificProperty>().FirstOrDefault(p => p.Name == XmlStrings.Name && p.Values.Count == 1);
            // Only a Name property with exactly one value names the node; the text of its XML
            // element becomes the attribute.
            if (nameProperty != null)
                root.Add(new XAttribute(XmlStrings.Name, nameProperty.GetXmlData().Value));

            if (UnknownData != null)
                root.Add(new XElement(XmlStrings.UnknownData, M10Utilities.DecodeBytesToString(UnknownData)));

            var properties = Childs.OfType<SpecificProperty>().ToList();
            if (properties.Count > 0 || Type != null)
                root.Add(new XElement(XmlStrings.Properties, properties.Select(p => p.GetXmlData())));

            // Compared by reference, since the type child already appears as the Type attribute.
            var containers = Childs.OfType<SpecificContainer>().Where(c => c != TypeChild).ToList();
            if (containers.Count > 0)
                root.Add(new XElement(XmlStrings.Childs, containers.Select(c => c.GetXmlData())));

            return root;
        }

        private static string FormatHex(int value)
        {
            // Lowercase, unpadded hex: 26 gives 0x1a and -1 gives 0xffffffff.
            return string.Format("0x{0:x}", value);
        }

        private static int ParseHex(string value)
        {
            // Drops the first two characters unchecked; 0xffffffff parses back to -1, so FormatHex
            // output round-trips.
            return int.Parse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
    }
}
