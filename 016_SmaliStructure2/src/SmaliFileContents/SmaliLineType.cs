namespace SmaliStructure2.SmaliFileContents
{
    /// <summary>
    /// What a smali reference points at.
    /// </summary>
    public enum SmaliLineType
    {
        /// <summary>A label use (goto, if-*, switch or catch) that points at a label in the same method.</summary>
        Goto,
        /// <summary>A class descriptor, such as "Lcom/example/Foo;".</summary>
        Class,
        /// <summary>A method, declared in the file or called as "Lcom/example/Foo;->bar(I)V".</summary>
        Method,
        /// <summary>A field, declared in the file or used as "Lcom/example/Foo;->x:I".</summary>
        Field,
        /// <summary>A hex literal shaped like a resource id, such as 0x7f030001.</summary>
        HexValue
    }
}
