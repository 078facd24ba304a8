using System.Xml.Linq;
using System.Xml;

namespace Utilities
{
    /// <summary>
    /// Static xml helper
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Gets the line number of the specified xobject
        /// </summary>
        /// <param name="xObject">XObject to fetch line number from</param>
        /// <returns>-1 if not found</returns>
        public static int GetLineNumber(this XObject xObject)
        {
            try
            {
                // XObject implements IXmlLineInfo, but line info exists only if the document was
                // loaded with LoadOptions.SetLineInfo. A null xObject also returns -1 through the
                // catch.
                return ((IXmlLineInfo)xObject).HasLineInfo() ? ((IXmlLineInfo)xObject).LineNumber : -1;
            }
            catch (System.Exception)
            {
                return -1;
            }
        }
    }
}
