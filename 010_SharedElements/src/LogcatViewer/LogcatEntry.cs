/*
 * Parses one line of logcat output into a level, a source tag, a process ID and a message, or
 * keeps the line as raw text when it does not fit the pattern. GenerateEntry is the only way to
 * build an entry. It returns null for null or empty input and for an ID that does not fit an int.
 * ToString rebuilds the "X/Source(ID): Message" form, or returns the raw line for raw-only
 * entries.
 */
using System;
using System.Text.RegularExpressions;
using LogFramework;

namespace SharedElements.LogcatViewer
{
    public class LogcatEntry
    {
        private static readonly Regex Regex;
        public readonly bool IsRawOnly;

        public readonly string Message;
        public readonly int ProcessID;

        public readonly string RawMessage;
        public readonly string Source;
        public readonly LogType Type;

        static LogcatEntry()
        {
            // The pattern is unanchored, so a match may begin partway into the line. Source lazily
            // takes the text up to the first "(", and ID is the digits just before "):". "D/MyTag(
            // 1234): hello" gives D, "MyTag", 1234 and " hello", with the leading space kept.
            Regex = new Regex(@"(?<Type>[ADEIVW])/(?<Source>.+?)\(.*?\(?(?<ID>[0-9]+)\):(?<Message>.+)");
        }

        private LogcatEntry(LogType type, string source, int id, string msg, string rawMessage)
        {
            Type = type;
            Source = source;
            ProcessID = id;
            Message = msg;
            RawMessage = rawMessage;
            IsRawOnly = false;
        }

        /// <summary>
        /// A raw-only entry leaves Type, Source, Message and ProcessID at their default values.
        /// </summary>
        private LogcatEntry(string rawMessage)
        {
            RawMessage = rawMessage;
            IsRawOnly = true;
        }

        public static LogcatEntry GenerateEntry(string msg, out bool isRealEntry)
        {
            // Any early return below leaves this false; only a fully parsed entry sets it true.
            isRealEntry = false;
            if (string.IsNullOrEmpty(msg))
            {
                return null;
            }

            var match = Regex.Match(msg);
            if (!match.Success)
            {
                LogFramework.Logger.LogDebug("Skipping input, not a valid logcat entry. Message: " + msg);
                return new LogcatEntry(msg);
            }
            // The pattern admits only these six letters, so any match maps to one of the listed
            // cases.
            var type = LogType.NotDefined;
            var rawType = match.Groups["Type"].Value;
            switch (rawType)
            {
                case "A":
                    type = LogType.Assert;
                    break;
                case "D":
                    type = LogType.Debug;
                    break;
                case "E":
                    type = LogType.Error;
                    break;
                case "I":
                    type = LogType.Info;
                    break;
                case "V":
                    type = LogType.Verbose;
                    break;
                case "W":
                    type = LogType.Warn;
                    break;
            }
            var source = match.Groups["Source"].Value;
            var rawId = match.Groups["ID"].Value;
            int id;
            // The pattern guarantees digits, but "99999999999" overflows int, so an otherwise
            // matching line yields null.
            if (!int.TryParse(rawId, out id))
            {
                return null;
            }
            var message = match.Groups["Message"].Value;
            isRealEntry = true;
            return new LogcatEntry(type, source, id, message, msg);
        }

        private string LogTypeToString(LogType type)
        {
            switch (type)
            {
                case LogType.Assert:
                    return "A/";
                case LogType.Debug:
                    return "D/";
                case LogType.Error:
                    return "E/";
                case LogType.Info:
                    return "I/";
                case LogType.Verbose:
                    return "V/";
                case LogType.Warn:
                    return "W/";
                case LogType.NotDefined:
                    return "N/";
                default:
                    // Any enum value outside the listed cases throws here, which makes ToString
                    // fail for that entry.
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        public override string ToString()
        {
            if (!IsRawOnly)
            {
                // A single space is inserted after the colon while Message keeps its own leading
                // characters. "D/MyTag(1234): hello" therefore comes back as "D/MyTag(1234):
                // hello", with two spaces.
                return string.Format("{0}{1}({2}): {3}", LogTypeToString(Type), Source, ProcessID, Message);
            }
            return RawMessage;
        }
    }
}
