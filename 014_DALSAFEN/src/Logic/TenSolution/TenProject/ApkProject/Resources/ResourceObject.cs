using System;

namespace DALSAFEN.Logic.TenSolution.TenProject.ApkProject.Resources
{
    /// <summary>
    /// Immutable record of one resource found in a project file; all values are fixed by the
    /// constructor.
    /// </summary>
    public class ResourceObject {

        /// <summary>
        /// A lineNumber of -1 is the default and means no line was given.
        /// </summary>
        public ResourceObject(string name, string content, string filePath, ResourceType type, int lineNumber = -1) {
            Name = name;
            Content = content;
            FilePath = filePath;
            LineNumber = lineNumber;
            Type = type;
        }

        #region Properties

        /// <summary>
        /// Name of the found resource
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Path of the file that includes the resource
        /// </summary>
        public String FilePath {get; private set; }

        /// <summary>
        /// Found line number
        /// </summary>
        public Int32 LineNumber { get; private set; }

        /// <summary>
        /// Value of the resource
        /// </summary>
        public String Content { get; private set; }

        /// <summary>
        /// Type of the resource
        /// </summary>
        public ResourceType Type { get; private set; }

        #endregion Properties

        #region Overrides

        /// <summary>
        /// Shows the resource as "Type: Name", for example "String: app_name".
        /// </summary>
        public override String ToString() {
            return String.Format("{0}: {1}", Type, Name);
        }

        #endregion Overrides

    }
}
