namespace ToolWrapper
{
    /// <summary>
    /// Starts WinMerge from External\WinMerge or the PATH.
    /// </summary>
    public static class WinMergeTool
    {
        /// <summary> Opens WinMerge with nothing loaded. </summary>
        public static bool OpenWinMerge()
        {
            return ToolHelper.Start(ToolHelper.GetProgram("WinMerge", "WinMergeU"), "");
        }

        /// <summary> Opens WinMerge comparing two folders, subfolders included. </summary>
        public static bool OpenWinMerge(string leftPath, string rightPath)
        {
            return ToolHelper.Start(ToolHelper.GetProgram("WinMerge", "WinMergeU"), "/r " + ToolHelper.Quote(leftPath) + " " + ToolHelper.Quote(rightPath));
        }
    }
}
