using System.Text;
using System.IO;

namespace Utilities
{
    /// <summary>
    /// StringWriter encoding in UTF-8
    /// </summary>
    public sealed class Utf8StringWriter : StringWriter
    {
        /// <summary>
        /// Initializes a new utf8 stringwriter
        /// </summary>
        /// <param name="sb"></param>
        public Utf8StringWriter(StringBuilder sb)
            : base(sb)
        {
        }

        /// <summary>
        /// Gets the encoding
        /// </summary>
        public override Encoding Encoding
        {
            // Reports UTF-8 instead of StringWriter's UTF-16, so an XmlWriter writing here
            // declares utf-8.
            get { return Encoding.UTF8; }
        }
    }
}
