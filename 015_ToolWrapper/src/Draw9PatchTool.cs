namespace ToolWrapper
{
    /// <summary>
    /// Starts the Android SDK's draw9patch editor from External\Draw9Patch or the PATH.
    /// </summary>
    public static class Draw9PatchTool
    {
        /// <summary> Opens the editor on a .9.png file. </summary>
        public static bool Draw9Patch(string path)
        {
            return ToolHelper.Start(ToolHelper.GetProgram("Draw9Patch", "draw9patch"), ToolHelper.Quote(path));
        }
    }
}
