namespace M10Framework.Constants
{
    /// <summary>
    /// Some miscellaneous values, that can't be ascribed to other categories.
    /// </summary>
    static class MiscValues
    {
        /// <summary>
        /// Each m10 file starts with this 4-byte integer.
        /// </summary>
        public const int M10MagicValue = 0x6D313021;

        /// <summary>
        /// Every container is padded to a multiple of this value.
        /// </summary>
        public const int ContainerPadding = 4;

        /// <summary>
        /// Every container contains this length of metadata before his contained data starts, length includes size bytes.
        /// </summary>
        public const int ContainerMetaDataLength = 2*sizeof(int);

        /// <summary>
        /// String that represents bool true value (lower-case).
        /// </summary>
        public static readonly string TrueString = "true";

        /// <summary>
        /// String that represents bool false value (lower-case).
        /// </summary>
        public static readonly string FalseString = "false";
    }
}
