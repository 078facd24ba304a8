using System.Collections.Generic;
using System.IO;

namespace SmaliStructure2.SmaliHelp
{
    /// <summary>
    /// Help for the Dalvik opcodes, loaded by Initialize from SmaliOpcodes.txt, which is embedded
    /// in this assembly: one opcode a line, tab-separated name, format, syntax and description;
    /// lines starting with '#' are comments.
    /// </summary>
    public static class SmaliHelpResources
    {
        private static readonly Dictionary<string, SmaliHelpResource> HelpResources = new Dictionary<string, SmaliHelpResource>();

        public static void Initialize()
        {
            HelpResources.Clear();

            using (Stream stream = typeof(SmaliHelpResources).Assembly.GetManifestResourceStream("SmaliStructure2.SmaliHelp.SmaliOpcodes.txt"))
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] columns = line.Split('\t');

                    if (line.StartsWith("#") || columns.Length != 4)
                        continue;

                    HelpResources[columns[0]] = new SmaliHelpResource(columns[0], columns[1], columns[2], columns[3]);
                }
            }
        }

        /// <summary>
        /// Whether there is help for the word, such as "invoke-virtual/range"; false before Initialize.
        /// </summary>
        public static bool HasHelpResource(string word)
        {
            return HelpResources.ContainsKey(word);
        }

        public static SmaliHelpResource GetHelpResource(string word)
        {
            SmaliHelpResource resource;
            HelpResources.TryGetValue(word, out resource);
            return resource;
        }
    }
}
