/*
 * Builds one named property from a raw container or from an XML element, and writes it back as
 * XML. Its raw children are a name container plus value containers, and each value child becomes a
 * SpecificPropertyValue typed by the property's DataType. The property's Name is copied into every
 * value. GetXmlData chooses the element by value count, and LoadFromXmlData accepts each of those
 * shapes: an Array element for two or more values, the single value's own element for one, and
 * EmptyProperty for none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LogFramework;
using M10Framework.Constants;
using M10Framework.RawClasses;
using M10Framework.SpecificClasses.SpecificContainers;

namespace M10Framework.SpecificClasses.SpecificProperties
{
    class SpecificProperty : SpecificBaseContainer
    {
        public SpecificProperty()
        {
            Values = new List<SpecificPropertyValue>();
            // Stays Unknown until a name container has been read.
            DataType = DataTypes.Unknown;
        }

        public string Name { get; private set; }

        public DataTypes DataType { get; private set; }

        public List<SpecificPropertyValue> Values { get; private set; }

        /// <summary>
        /// The name child has to come before the value children, because each value takes DataType
        /// when it is created. Any value read earlier is typed Unknown. A container with no
        /// children is logged and left empty.
        /// </summary>
        public override void LoadFromRawContainer(RawContainer rawContainer)
        {
            if (rawContainer.Childs.Count < 1)
            {
                Logger.LogFatalError("Found property with ZERO childs!!!");
                return;
            }

            foreach (RawContainer valueContainer in rawContainer.Childs)
            {
                if (valueContainer.Header == ContainerHeaders.PropertyNameContainer)
                {
                    // The first four bytes of the name child are read as a type number, which is
                    // then mapped to a name and the name to a DataType.
                    var type = BitConverter.ToUInt32(valueContainer.Data, 0);
                    Name = PropertyNames.TranslateTypeToName(type);
                    DataType = PropertyNames.TranslateNameToDataType(Name);
                    continue;
                }

                var newPropertyValue = new SpecificPropertyValue(DataType);
                newPropertyValue.LoadFromRawContainer(valueContainer);

                Values.Add(newPropertyValue);
            }

            // Set name in values
            foreach (SpecificPropertyValue value in Values)
            {
                value.Name = Name;
            }

            // Every child is either the name or a value, so this only fires when there is more
            // than one name child. Four children with two name containers give 2 values, and 2 + 1
            // < 4 logs the error.
            if (Values.Count + 1 < rawContainer.Childs.Count)
            {
                Logger.LogFatalError("Didn't handle all property child containers!!!");
            }
        }

        /// <summary>
        /// The Name attribute is required. The element name is tried first as a DataTypes name,
        /// ignoring case, then as Array, EmptyProperty or NullProperty. Any other name adds no
        /// value.
        /// </summary>
        public void LoadFromXmlData(XElement element)
        {
            XAttribute nameAttribute = element.Attribute(XmlStrings.Name);

            if (nameAttribute == null)
            {
                Logger.LogFatalError("No name attribute found!");
                return;
            }

            Name = nameAttribute.Value;

            DataTypes dataType;

            if (Enum.TryParse(element.Name.ToString(), true, out dataType))
            {
                // A Container value gets the whole element's XML so that SpecificPropertyValue can
                // parse it again and take its nested child. Every other type gets only the inner
                // text.
                string newData = dataType == DataTypes.Container
                    ? element.ToString()
                    : element.Value;

                var newPropertyValue = new SpecificPropertyValue(dataType);
                newPropertyValue.LoadFromXmlData(newData);
                // A missing Header attribute throws from .Value, and that exception is not caught
                // in this method.
                newPropertyValue.Header = int.Parse(element.Attribute(XmlStrings.Header).Value);
                Values.Add(newPropertyValue);
            }
            else
            {
                if (element.Name == XmlStrings.Array)
                {
                    // Array children whose names match neither NullProperty nor a DataTypes name
                    // are skipped without logging.
                    foreach (var arrayItem in element.Elements())
                    {
                        // A NullProperty child is an empty value, loaded as at the top level.
                        if (arrayItem.Name == XmlStrings.NullProperty)
                        {
                            var nullValue = new SpecificPropertyValue(DataTypes.Unknown);
                            nullValue.Header = int.Parse(arrayItem.Attribute(XmlStrings.Header).Value);
                            Values.Add(nullValue);
                        }
                        else if (Enum.TryParse(arrayItem.Name.ToString(), true, out dataType))
                        {
                            string newData = dataType == DataTypes.Container
                                ? arrayItem.ToString()
                                : arrayItem.Value;

                            var newPropertyValue = new SpecificPropertyValue(dataType);
                            newPropertyValue.LoadFromXmlData(newData);
                            newPropertyValue.Header = int.Parse(arrayItem.Attribute(XmlStrings.Header).Value);
                            Values.Add(newPropertyValue);
                        }
                    }
                }
                else
                {
                    if (element.Name == XmlStrings.EmptyProperty)
                    {
                        return;
                    }

                    if (element.Name == XmlStrings.NullProperty)
                    {
                        var nullValue = new SpecificPropertyValue(DataTypes.Unknown);
                        nullValue.Header = int.Parse(element.Attribute(XmlStrings.Header).Value);
                        Values.Add(nullValue);
                    }
                }
            }

            // Set name in values
            foreach (SpecificPropertyValue value in Values)
            {
                value.Name = Name;
            }
        }

        public override XElement GetXmlData()
        {
            // With two or more values, each value element is nested under one Array element that
            // carries the property name.
            if (Values.Count > 1)
            {
                XElement arrayElement = new XElement(XmlStrings.Array);
                arrayElement.Add(new XAttribute(XmlStrings.Name, Name));

                foreach (var value in Values)
                {
                    var data = value.GetXmlData();
                    arrayElement.Add(data);
                }

                return arrayElement;
            }

            if (Values.Count == 1)
            {
                // A single value is written as its own element; its Name attribute lets it load
                // back as this property.
                return Values.First().GetXmlData();
            }
            var emptyProperty = new XElement(XmlStrings.EmptyProperty);
            emptyProperty.Add(new XAttribute(XmlStrings.Name, Name));
            return emptyProperty;
        }
    }
}
