using System.Collections.Generic;

namespace ToolWrapper.ApkTool
{
    /// <summary>
    /// Outcome of an apktool run; Messages are apktool's output lines, read by the build error parser.
    /// </summary>
    public class ApkToolResult
    {
        public bool Succeeded { get; private set; }
        public IEnumerable<string> Messages { get; private set; }

        public ApkToolResult(bool succeeded, IEnumerable<string> messages)
        {
            Succeeded = succeeded;
            Messages = messages;
        }
    }
}
