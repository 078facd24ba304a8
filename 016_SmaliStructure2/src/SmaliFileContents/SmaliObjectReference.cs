using SmaliStructure2.Base;

namespace SmaliStructure2.SmaliFileContents
{
    /// <summary>
    /// A method or field of a smali file, or a reference in it. All offsets are character offsets
    /// into the file's text; end offsets point just behind the last character.
    /// </summary>
    public class SmaliObjectReference : SmaliBaseElement
    {
        public SmaliLineType Type { get; internal set; }

        /// <summary>
        /// Start of the reference, or of a member's first line. The same position as Offset.
        /// </summary>
        public int SourceOffset
        {
            get { return Offset; }
            internal set { Offset = value; }
        }

        /// <summary>
        /// End of the reference, or of a member's last line (".end method").
        /// </summary>
        public int SourceEndOffset { get; internal set; }

        /// <summary>
        /// The text from SourceOffset to SourceEndOffset, as it stands in the file.
        /// </summary>
        public string SourceText { get; internal set; }

        /// <summary>
        /// The label a goto points at, or the name of a declared member on its first line.
        /// </summary>
        public int TargetOffset { get; internal set; }

        public int TargetEndOffset { get; internal set; }

        /// <summary>
        /// The referenced class as a path under the smali folder ("com/example/Foo"), or a resource
        /// id as a decimal number.
        /// </summary>
        public string TargetText { get; internal set; }

        /// <summary>
        /// A method's name with its signature ("bar(I)V"), a field's name with its type ("x:I"), or
        /// the label a goto names (":cond_0").
        /// </summary>
        public string ReferenceName { get; internal set; }
    }
}
