using System.Collections.Generic;

namespace ToolWrapper
{
    /// <summary>
    /// Outcome of a smali run; Messages are smali's output lines, read by the build error parser.
    /// </summary>
    public class SmaliResult
    {
        public bool Succeeded { get; private set; }
        public IEnumerable<string> Messages { get; private set; }

        public SmaliResult(bool succeeded, IEnumerable<string> messages)
        {
            Succeeded = succeeded;
            Messages = messages;
        }
    }
}
