/*
 * Reads and writes the settings element between XML and an XmlSettingsObject. ReadSettings feeds
 * each name and value pair into AddSetting, which replaces by name, so a name repeated in the XML
 * keeps its last value. WriteSettings adds one record per stored setting in list order. Both use
 * the element and attribute names from TenSolutionDefaultValues, so what one writes the other
 * reads back.
 */
using System.Xml.Linq;
using DALSAFEN.Logic.TenSolution;
using LogFramework;

namespace DALSAFEN.Logic.Misc
{
    /// <summary>
    /// Converts settings to and from the element
    /// &lt;Settings&gt;&lt;Setting Name=".." Value=".."/&gt;&lt;/Settings&gt;.
    /// </summary>
    public static class XmlSettingsWrapper
    {
        /// <summary>
        /// A missing element gives empty settings; records without a name are skipped.
        /// </summary>
        public static XmlSettingsObject ReadSettings(XElement xSettings)
        {
            var settings = new XmlSettingsObject();
            if (xSettings == null)
            {
                return settings;
            }

            // Only direct children with the setting element name are read; any other child element
            // is ignored.
            foreach (var xSetting in xSettings.Elements(TenSolutionDefaultValues.SettingsElement))
            {
                var xName = xSetting.Attribute(TenSolutionDefaultValues.SettingsNameElement);
                var xValue = xSetting.Attribute(TenSolutionDefaultValues.ValueElement);
                if (xName == null)
                {
                    Logger.LogWarning("Got a broken setting record without a name!");
                    continue;
                }

                // A missing Value attribute is stored as an empty string, which the typed getters
                // can't parse, so they return the caller's default.
                settings.AddSetting(xName.Value, xValue != null ? xValue.Value : "");
            }

            return settings;
        }

        public static XElement WriteSettings(XmlSettingsObject settings)
        {
            var xSettings = new XElement(TenSolutionDefaultValues.SettingsParentElement);
            // A null settings object still gives an empty parent element, so callers can always
            // add the result to their XML.
            if (settings == null)
            {
                return xSettings;
            }

            foreach (var setting in settings.Settings)
            {
                // A null value is written as an empty string, so after a save and reload it reads
                // back as "" rather than null.
                xSettings.Add(new XElement(TenSolutionDefaultValues.SettingsElement,
                    new XAttribute(TenSolutionDefaultValues.SettingsNameElement, setting.Name),
                    new XAttribute(TenSolutionDefaultValues.ValueElement, setting.Value ?? "")));
            }

            return xSettings;
        }
    }
}
