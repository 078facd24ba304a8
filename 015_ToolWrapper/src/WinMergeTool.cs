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
    }
}
