namespace SmaliStructure2.Base
{
    /// <summary>
    /// An element of an analysed smali file, found at a character offset in the file's text.
    /// </summary>
    public abstract class SmaliBaseElement
    {
        public int Offset { get; internal set; }
    }
}
