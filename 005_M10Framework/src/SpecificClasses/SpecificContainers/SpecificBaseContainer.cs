using System.Xml.Linq;
using M10Framework.RawClasses;

namespace M10Framework.SpecificClasses.SpecificContainers
{
    /// <summary>
    /// Common base of typed containers and properties: both load from a raw container and write
    /// XML.
    /// </summary>
    abstract class SpecificBaseContainer
    {
        public abstract void LoadFromRawContainer(RawContainer rawContainer);

        public abstract XElement GetXmlData();
    }
}
