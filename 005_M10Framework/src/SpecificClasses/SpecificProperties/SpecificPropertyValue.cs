/*
 * Holds a single property value as raw bytes or as a nested SpecificContainer, together with its
 * Header, Name and data-container flag. LoadFromRawContainer copies the bytes or the children from
 * the raw form. LoadFromXmlData turns text back into bytes according to DataType, and GetXmlData
 * does the reverse. Vectors are written as colon-separated invariant-culture numbers, strings as
 * UTF-16 text ending in a NUL, bools as one byte, and hex, image and unknown data through
 * M10Utilities.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using M10Framework.Constants;
using M10Framework.RawClasses;
using M10Framework.SpecificClasses.SpecificContainers;

namespace M10Framework.SpecificClasses.SpecificProperties
{
    class SpecificPropertyValue
    {
        public SpecificPropertyValue(DataTypes dataType)
        {
            DataType = dataType;
        }

        /// <summary>
        /// Null when the value is a container or carries no data.
        /// </summary>
        public byte[] RawData { get; private set; }

        public DataTypes DataType { get; private set; }

        public string Name { get; set; }

        public int Header { get; set; }

        /// <summary>
        /// Set only from a raw container and written out as the IDC attribute; an XML load never
        /// reads it back, so it stays false.
        /// </summary>
        public bool IsDataContainer { get; private set; }

        public SpecificContainer ContainerData { get; private set; }

        /// <summary>
        /// Data takes priority over children. When Data is null and there are no children, RawData
        /// and ContainerData both stay null, and the value is later written as a NullProperty
        /// element.
        /// </summary>
        public void LoadFromRawContainer(RawContainer valueContainer)
        {
            Header = valueContainer.Header;
            IsDataContainer = valueContainer.IsDataContainer;

            if (valueContainer.Data != null)
            {
                RawData = valueContainer.Data;
            }
            else
            {
                if (valueContainer.Childs.Count > 0)
                {
                    // The type is overridden to Container whatever the owning property declared,
                    // so GetXmlData names the element Container.
                    DataType = DataTypes.Container;
                    var newContainer = new SpecificContainer();
                    newContainer.LoadFromRawContainer(valueContainer);
                    ContainerData = newContainer;
                }
            }
        }

        public void LoadFromXmlData(string data)
        {
            byte[] newData;

            // One buffer serves every vector case. Its length is 4 bytes per colon-separated part,
            // and the part count is not checked against the type: "1:2:3" as Int2 gives 12 bytes.
            var tempList = new List<byte>();

            switch (DataType)
            {
                case DataTypes.Int:
                    // BitConverter uses the machine's byte order. On a little-endian machine "3"
                    // becomes 03 00 00 00.
                    newData = BitConverter.GetBytes(int.Parse(data, CultureInfo.InvariantCulture));
                    break;
                case DataTypes.Int2:
                    foreach (var intStr in data.Split(':'))
                    {
                        tempList.AddRange(BitConverter.GetBytes(int.Parse(intStr, CultureInfo.InvariantCulture)));
                    }
                    newData = tempList.ToArray();
                    break;
                case DataTypes.Int3:
                    foreach (var intStr in data.Split(':'))
                    {
                        tempList.AddRange(BitConverter.GetBytes(int.Parse(intStr, CultureInfo.InvariantCulture)));
                    }
                    newData = tempList.ToArray();
                    break;
                case DataTypes.Int4:
                    foreach (var intStr in data.Split(':'))
                    {
                        tempList.AddRange(BitConverter.GetBytes(int.Parse(intStr, CultureInfo.InvariantCulture)));
                    }
                    newData = tempList.ToArray();
                    break;
                case DataTypes.Float:
                    // The invariant culture means the text must use '.' as the decimal point;
                    // "0.25" becomes 4 bytes.
                    newData = BitConverter.GetBytes(float.Parse(data, CultureInfo.InvariantCulture));
                    break;
                case DataTypes.Float2:
                    foreach (var intStr in data.Split(':'))
                    {
                        tempList.AddRange(BitConverter.GetBytes(float.Parse(intStr, CultureInfo.InvariantCulture)));
                    }
                    newData = tempList.ToArray();
                    break;
                case DataTypes.Float3:
                    foreach (var intStr in data.Split(':'))
                    {
                        tempList.AddRange(BitConverter.GetBytes(float.Parse(intStr, CultureInfo.InvariantCulture)));
                    }
                    newData = tempList.ToArray();
                    break;
                case DataTypes.Float4:
                    foreach (var intStr in data.Split(':'))
                    {
                        tempList.AddRange(BitConverter.GetBytes(float.Parse(intStr, CultureInfo.InvariantCulture)));
                    }
                    newData = tempList.ToArray();
                    break;
                case DataTypes.Bool:
                    // The comparison ignores case; any text other than MiscValues.TrueString
                    // becomes 0.
                    newData = new[]{data.ToLower() == MiscValues.TrueString.ToLower() ? (byte)1 : (byte)0};
                    break;
                case DataTypes.String:
                    // Encoding.Unicode is UTF-16, and a terminating NUL is appended, so "ab"
                    // becomes 6 bytes. GetXmlData trims that NUL away again.
                    newData = Encoding.Unicode.GetBytes(data + "\0");
                    break;
                case DataTypes.Image:
                    // Image, HexValue and Unknown share the encoding that matches
                    // DecodeBytesToString on export.
                    newData = M10Utilities.EncodeStringToBytes(data);
                    break;
                case DataTypes.HexValue:
                    newData = M10Utilities.EncodeStringToBytes(data);
                    break;
                case DataTypes.Unknown:
                    newData = M10Utilities.EncodeStringToBytes(data);
                    break;
                case DataTypes.Container:
                    var newContainer = new SpecificContainer();
                    // The data is the whole property element. Its first child is the container
                    // element that GetXmlData nested inside it, and First throws if there is none.
                    XElement containerElement = XElement.Parse(data);
                    newContainer.LoadFromXmlData(containerElement.Elements().First());
                    ContainerData = newContainer;
                    // Null bytes send GetXmlData down its container branch.
                    newData = null;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            RawData = newData;
        }

        /// <summary>
        /// The element starts as NullProperty with Name, Header and IDC attributes, and is renamed
        /// to the DataType name only when there are bytes or a container. A value with neither
        /// therefore loads back as a NullProperty of type Unknown.
        /// </summary>
        public XElement GetXmlData()
        {
            var root = new XElement(XmlStrings.NullProperty);
            root.Add(new XAttribute(XmlStrings.Name, Name));
            root.Add(new XAttribute(XmlStrings.Header, Header));
            // XAttribute writes the bool as "true" or "false".
            root.Add(new XAttribute(XmlStrings.IDC, IsDataContainer));

            if (RawData != null)
            {
                // The enum name, for example "Float3", is what SpecificProperty parses back with
                // Enum.TryParse.
                root.Name = DataType.ToString();

                switch (DataType)
                {
                    case DataTypes.Int:
                        // Each case reads fixed offsets, so RawData shorter than the type needs
                        // makes BitConverter throw. Int3, for example, needs 12 bytes.
                        var intValue = BitConverter.ToInt32(RawData, 0);
                        root.Value = intValue.ToString(CultureInfo.InvariantCulture);
                        break;
                    case DataTypes.Int2:
                        var int2ValueX = BitConverter.ToInt32(RawData, 0);
                        var int2ValueY = BitConverter.ToInt32(RawData, 4);
                        root.Value = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", int2ValueX, int2ValueY);
                        break;
                    case DataTypes.Int3:
                        var int3ValueX = BitConverter.ToInt32(RawData, 0);
                        var int3ValueY = BitConverter.ToInt32(RawData, 4);
                        var int3ValueZ = BitConverter.ToInt32(RawData, 8);
                        root.Value = string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", int3ValueX, int3ValueY, int3ValueZ);
                        break;
                    case DataTypes.Int4:
                        var int4ValueX = BitConverter.ToInt32(RawData, 0);
                        var int4ValueY = BitConverter.ToInt32(RawData, 4);
                        var int4ValueZ = BitConverter.ToInt32(RawData, 8);
                        var int4ValueW = BitConverter.ToInt32(RawData, 12);
                        root.Value = string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}:{3}", int4ValueX, int4ValueY, int4ValueZ, int4ValueW);
                        break;
                    case DataTypes.Float:
                        var floatValue = BitConverter.ToSingle(RawData, 0);
                        root.Value = floatValue.ToString(CultureInfo.InvariantCulture);
                        break;
                    case DataTypes.Float2:
                        var float2ValueX = BitConverter.ToSingle(RawData, 0);
                        var float2ValueY = BitConverter.ToSingle(RawData, 4);
                        root.Value = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", float2ValueX, float2ValueY);
                        break;
                    case DataTypes.Float3:
                        var float3ValueX = BitConverter.ToSingle(RawData, 0);
                        var float3ValueY = BitConverter.ToSingle(RawData, 4);
                        var float3ValueZ = BitConverter.ToSingle(RawData, 8);
                        root.Value = string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", float3ValueX, float3ValueY, float3ValueZ);
                        break;
                    case DataTypes.Float4:
                        var float4ValueX = BitConverter.ToSingle(RawData, 0);
                        var float4ValueY = BitConverter.ToSingle(RawData, 4);
                        var float4ValueZ = BitConverter.ToSingle(RawData, 8);
                        var float4ValueW = BitConverter.ToSingle(RawData, 12);
                        root.Value = string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}:{3}", float4ValueX, float4ValueY, float4ValueZ, float4ValueW);
                        break;
                    case DataTypes.Bool:
                        // Only a first byte of exactly 1 is true; 2 is written as false.
                        root.Value = RawData[0] == 1 ? MiscValues.TrueString : MiscValues.FalseString;
                        break;
                    case DataTypes.String:
                        if (RawData != null)
                        {
                            var stringData = Encoding.Unicode.GetString(RawData);
                            // Trim strips NULs from both ends, including the terminator added on
                            // load.
                            root.Value = stringData.Trim('\0');
                        }
                        break;
                    case DataTypes.Image:
                        var imageString = M10Utilities.DecodeBytesToString(RawData);
                        root.Value = imageString;
                        break;
                    case DataTypes.HexValue:
                    // Unknown values are written as hex, so bytes of unrecognised type come back
                    // unchanged through EncodeStringToBytes.
                    case DataTypes.Unknown:
                        var hexString = M10Utilities.DecodeBytesToString(RawData);
                        root.Value = hexString;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                if (ContainerData != null)
                {
                    root.Name = DataType.ToString();
                    // The container's XML is nested as a child, which LoadFromXmlData later finds
                    // with Elements().First().
                    var containerData = ContainerData.GetXmlData();
                    root.Add(containerData);
                }
            }

            return root;
        }
    }
}
