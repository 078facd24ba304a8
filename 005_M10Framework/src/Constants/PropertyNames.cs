using System.Collections.Generic;
using System.Globalization;

namespace M10Framework.Constants
{
    /// <summary>
    /// Lists known M10 property types and provides a way of translating those to human-readable names and vice versa.
    /// </summary>
    static class PropertyNames
    {
        /// <summary>
        /// Contains translation mapping from type to name.
        /// </summary>
        static private readonly Dictionary<uint, string> TypeToNameDictionary;

        /// <summary>
        /// Contains translation mapping from name to property type.
        /// </summary>
        static private readonly Dictionary<string, uint> NameToTypeDictionary;

        /// <summary>
        /// Contains translation mapping from name to property value type.
        /// </summary>
        static private readonly Dictionary<string, DataTypes> NameToDataTypeDictionary;

        /// <summary>
        /// Init static class.
        /// </summary>
        static PropertyNames()
        {
            TypeToNameDictionary = new Dictionary<uint, string>();
            NameToTypeDictionary = new Dictionary<string, uint>();
            NameToDataTypeDictionary = new Dictionary<string, DataTypes>();

            // Registration reads the dictionaries, so they must be created first.
            InitializeDictionaries();
        }

        /// <summary>
        /// Register all known types in the apropriate dictionaries.
        /// </summary>
        static private void InitializeDictionaries()
        {
            RegisterNewTypeName(0x7C898026, "Name", DataTypes.String);

            RegisterNewTypeName(0x0D958762, "ID", DataTypes.Int);

            RegisterNewTypeName(0x44B4DE9A, "Position", DataTypes.Float3);

            RegisterNewTypeName(0x1934DC8C, "Offset", DataTypes.Float3);

            RegisterNewTypeName(0x1B8A599F, "Scale", DataTypes.Float3);

            RegisterNewTypeName(0x0E14E66D, "CenterScale", DataTypes.Float3);

            RegisterNewTypeName(0x0F3C531E, "Size", DataTypes.Int2);

            RegisterNewTypeName(0x4ADC5170, "Visible", DataTypes.Bool);

            RegisterNewTypeName(0x3375FCB9, "Hidden", DataTypes.Bool);

            RegisterNewTypeName(0x514D83DE, "Opacity", DataTypes.Float);

            RegisterNewTypeName(0x4A2B4D7A, "ImageData", DataTypes.Image);

            RegisterNewTypeName(0x408D3030, "ImageDimension", DataTypes.Int4);

            RegisterNewTypeName(0x3341208E, "ImageType", DataTypes.Int);

            RegisterNewTypeName(0x2E7D03CF, "ImageHeight", DataTypes.Int);

            RegisterNewTypeName(0x11FE1176, "ImageWidth", DataTypes.Int);

            RegisterNewTypeName(0x005973F2, "ResourceID", DataTypes.HexValue);

            RegisterNewTypeName(0x333F0989, "FontReference", DataTypes.HexValue);

            RegisterNewTypeName(0x76BB1649, "ImageReference35", DataTypes.HexValue);

            RegisterNewTypeName(0x2EC35675, "FontFamily", DataTypes.String);


        }

        /// <summary>
        /// Register a new property type name.
        /// </summary>
        static private void RegisterNewTypeName(uint type, string name, DataTypes dataType)
        {
            if (TypeToNameDictionary.ContainsKey(type))
            {
                LogFramework.Logger.LogFatalError("Dublicate property type: " + type);
                return;
            }

            // The name is checked in both name-keyed maps, so the three dictionaries stay in step.
            // A rejected entry leaves all three unchanged.
            if (NameToTypeDictionary.ContainsKey(name) || NameToDataTypeDictionary.ContainsKey(name))
            {
                LogFramework.Logger.LogFatalError("Dublicate property name: " + name);
                return;
            }

            TypeToNameDictionary.Add(type, name);
            NameToTypeDictionary.Add(name, type);
            NameToDataTypeDictionary.Add(name, dataType);
        }

        /// <summary>
        /// Translates a property type into a human-readable name.
        /// </summary>
        static public string TranslateTypeToName(uint type)
        {
            // Unregistered types become a lower-case hex name of at least four digits, for example
            // 0x005973F2 gives "0x5973f2". TranslateNameToType parses this form back.
            if (TypeToNameDictionary.ContainsKey(type) == false)
                return string.Format("0x{0:x4}", type);

            return TypeToNameDictionary[type];
        }

        /// <summary>
        /// Translates a human-readable name into a property type.
        /// </summary>
        static public uint TranslateNameToType(string name)
        {
            if (NameToTypeDictionary.ContainsKey(name) == false)
            {
                uint type;
                // Substring(2) drops the "0x" prefix written by TranslateTypeToName. A name
                // shorter than two characters throws here instead of being logged.
                if (uint.TryParse(name.Substring(2), NumberStyles.HexNumber, null, out type) == false)
                {
                    LogFramework.Logger.LogFatalError("Got a broken non-translated property name: " + name);
                    // A broken name is logged and yields type 0.
                    return 0;
                }
                return type;
            }

            return NameToTypeDictionary[name];
        }

        /// <summary>
        /// Gets the value type of a human-readable property name.
        /// </summary>
        static public DataTypes TranslateNameToDataType(string name)
        {
            // Names without a registered data type, including hex fallback names, give Unknown.
            if (NameToDataTypeDictionary.ContainsKey(name) == false)
                return DataTypes.Unknown;

            return NameToDataTypeDictionary[name];
        }
    }
}
