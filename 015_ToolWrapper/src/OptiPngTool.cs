using System.Collections.Generic;
using LogFramework;

namespace ToolWrapper
{
    /// <summary>
    /// Recompresses png files losslessly with optipng.
    /// </summary>
    public static class OptiPngTool
    {
        const int Timeout = 60 * 1000;

        /// <summary> Optimizes every file in place; false when any of them failed. </summary>
        public static bool OptimizePngs(List<string> pngs)
        {
            string optiPng = ToolHelper.GetProgram("OptiPng", "optipng");
            bool succeeded = true;
            foreach (string png in pngs)
            {
                var output = new List<string>();
                if (ToolHelper.Run(optiPng, "-quiet " + ToolHelper.Quote(png), Timeout, output, output) != 0)
                {
                    Logger.LogWarning(string.Format("Optimizing '{0}' failed: {1}", png, string.Join(" ", output)));
                    succeeded = false;
                }
            }
            return succeeded;
        }
    }
}
