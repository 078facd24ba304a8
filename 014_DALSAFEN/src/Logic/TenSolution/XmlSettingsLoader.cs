/*
 * Turns a settings element into a name-to-value dictionary, used by the legacy solution loader.
 * Also defines a simple name/value pair with string, bool and enum constructors.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using LogFramework;

namespace DALSAFEN.Logic.TenSolution
{
    public static class XmlSettingsLoader
    {
        /// <summary>
        /// Each child's element name becomes the key and its Value attribute the value. Children
        /// without Value are skipped. A repeated name, such as two SolutionName children, makes the
        /// whole result null.
        /// </summary>
        public static Dictionary<string, string> LoadSettings(XElement root)
        {
            var loadedSettings = new Dictionary<string, string>();
            foreach (var element in root.Elements())
            {
                var valueAttribute = element.Attribute("Value");
                if (valueAttribute == null) continue;
                var settingName = element.Name.ToString();
                if (loadedSettings.ContainsKey(settingName))
                {
                    Logger.LogError("Found duplicate settings entry in XElement. Name: " + settingName);
                    return null;
                }

                loadedSettings.Add(settingName, valueAttribute.Value);
            }

            return loadedSettings;
        }
    }

    public class XmlSetting
    {
        public string Name { get; private set; }
        public string Value { get; private set; }

        public XmlSetting(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Bool and enum values are stored through ToString, so true becomes "True" and a named
        /// enum value gives its member name.
        /// </summary>
        public XmlSetting(string name, bool value) : this(name, value.ToString()) { }

        public XmlSetting(string name, System.Enum value) : this(name, value.ToString()) { }
    }
}
