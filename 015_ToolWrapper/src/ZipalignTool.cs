using System;
using System.Collections.Generic;
using LogFramework;

namespace ToolWrapper
{
    /// <summary>
    /// Aligns the uncompressed entries of an apk to 4 bytes with zipalign.
    /// </summary>
    public static class ZipalignTool
    {
        const int Timeout = 10 * 60 * 1000;

        /// <summary> Aligns file in place. </summary>
        public static bool Zipalign(string file)
        {
            string tmpFile = file + ".aligned";
            var output = new List<string>();
            string args = string.Format("-f 4 {0} {1}", ToolHelper.Quote(file), ToolHelper.Quote(tmpFile));
            int exitCode = ToolHelper.Run(ToolHelper.GetProgram("Zipalign", "zipalign"), args, Timeout, output, output);
            if (exitCode != 0)
            {
                Logger.LogError("Zipalign failed: " + string.Join(Environment.NewLine, output));
                return false;
            }
            return SignTool.ReplaceFile(tmpFile, file);
        }
    }
}
