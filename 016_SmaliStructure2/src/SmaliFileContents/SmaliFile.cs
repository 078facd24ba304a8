using System.Collections.Generic;

namespace SmaliStructure2.SmaliFileContents
{
    /// <summary>
    /// The structure of one smali file, as SmaliAnalyzer2 found it.
    /// </summary>
    public class SmaliFile
    {
        public SmaliFile()
        {
            SmaliMethods = new List<SmaliObjectReference>();
            SmaliFields = new List<SmaliObjectReference>();
            SmaliObjectReferences = new List<SmaliObjectReference>();
        }

        /// <summary>
        /// The class descriptor of the ".class" line, such as "Lcom/example/Foo;".
        /// </summary>
        public string ClassName { get; internal set; }

        public List<SmaliObjectReference> SmaliMethods { get; private set; }

        public List<SmaliObjectReference> SmaliFields { get; private set; }

        /// <summary>
        /// Gotos, classes, called methods, used fields and resource ids.
        /// </summary>
        public List<SmaliObjectReference> SmaliObjectReferences { get; private set; }
    }
}
