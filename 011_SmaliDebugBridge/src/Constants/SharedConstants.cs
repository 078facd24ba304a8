/*
 * Recognizes debugger and JDWP log messages by an exact, case-sensitive comparison of a tag with
 * two fixed tags.
 */
namespace SmaliDebugBridge.Constants
{
    public static class SharedConstants
    {
        public const string DebuggerLogTag = "DEBUGGER";

        public const string JDWPLogTag = "JDWP";

        public static bool IsDebugLogMessage(string tag)
        {
            return tag == DebuggerLogTag || tag == JDWPLogTag;
        }
    }
}
