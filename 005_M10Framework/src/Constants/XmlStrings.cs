/*
 * Element and attribute names used when properties and files are written to XML and read back from
 * it.
 */
namespace M10Framework.Constants
{
    static class XmlStrings
    {
        public const string DefaultContainer = "FxDefaultContainer";
        public const string UnknownData = "Unknown";
        public const string CustomProperties = "CustomProperties";
        /// <summary>
        /// Kept short because it may appear once per property in exported XML.
        /// </summary>
        public const string CustomProperty = "CP";
        public const string Header = "Header";
        public const string UnknownHeader = "UnknownHeader";
        public const string Type = "Type";
        public const string Properties = "Properties";
        public const string Childs = "Childs";
        public const string Version = "Version";
        public const string FileName = "Filename";
        public const string Root = "m10";
        public const string IDC = "IDC";
        public const string Name = "Name";
        public const string Array = "Array";
        /// <summary>
        /// Default element name for a value that has neither raw bytes nor a nested container; any
        /// other value is renamed to its DataType.
        /// </summary>
        public const string NullProperty = "NullProperty";

        /// <summary>
        /// Element written for a property with zero values; loading it adds no value.
        /// </summary>
        public const string EmptyProperty = "EmptyProperty";
    }
}
