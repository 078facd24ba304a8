namespace ToolWrapper
{
    /// <summary>
    /// Converts HTC Sense "JGIF" images to png and back. No converter for this format is available,
    /// so no image counts as a Sense image and every jpg is kept as it is.
    /// </summary>
    public static class SenseImagesTool
    {
        /// <summary> The png data of a Sense image, null when it is not one. </summary>
        public static byte[] DecompileJGIF(byte[] jpg)
        {
            return null;
        }

        /// <summary> The Sense jpg data for png data, null on failure. </summary>
        public static byte[] CompileJGIF(byte[] png)
        {
            return null;
        }
    }
}
