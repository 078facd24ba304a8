/*
 * Writes string, int and bool settings to an XML element named Settings, reparses its text and
 * reads the values back; absent names and a null element both give null for strings.
 */
using System.Xml.Linq;
using DALSAFEN.Logic.Misc;
using Xunit;

namespace DALSAFEN.Tests.DALSAFEN
{
    public class XmlSettingsTests
    {
        [Fact]
        public void SettingsRoundTripThroughTheirXmlForm()
        {
            var settings = new XmlSettingsObject();
            settings.AddSetting("name", "app");
            settings.AddSetting("version", 3);
            settings.AddSetting("zipalign", true);

            XElement element = XmlSettingsWrapper.WriteSettings(settings);
            // Parsing the element's text rather than reusing the element makes the values pass
            // through serialized XML.
            XmlSettingsObject read = XmlSettingsWrapper.ReadSettings(XElement.Parse(element.ToString()));

            Assert.Equal("Settings", element.Name.LocalName);
            Assert.Equal("app", read.GetSettingString("name"));
            Assert.Equal(3, read.GetSettingInt("version", 0));
            Assert.True(read.GetSettingBool("zipalign", false));
            Assert.Null(read.GetSettingString("missing"));
            Assert.Null(XmlSettingsWrapper.ReadSettings(null).GetSettingString("name"));
        }
    }
}
