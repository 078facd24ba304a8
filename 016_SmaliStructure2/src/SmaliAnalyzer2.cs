using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using SmaliStructure2.SmaliFileContents;

namespace SmaliStructure2
{
    /// <summary>
    /// Reads a smali file line by line and collects its class name, methods, fields and the
    /// references the editor navigates by. Offsets count characters of the text as
    /// File.ReadAllText returns it.
    /// </summary>
    public static class SmaliAnalyzer2
    {
        /// <summary>
        /// "Lcom/example/Foo;->bar(I)V" or "Lcom/example/Foo;->x:I"; array types may stand as owner.
        /// </summary>
        private static readonly Regex MemberReferenceRegex = new Regex(@"^\[*L(?<class>[^;\s:()]+);->(?<name>\S+)$");

        private static readonly Regex ClassReferenceRegex = new Regex(@"^\[*L(?<class>[^;\s:()]+);$");

        /// <summary>
        /// Resource ids are 0xPPTTEEEE; baksmali drops leading zeros, so framework ids have 7 digits.
        /// </summary>
        private static readonly Regex HexValueRegex = new Regex(@"^0x(?<value>[0-9a-fA-F]{7,8})$");

        /// <summary>
        /// Throws when the file can't be read; the caller keeps its previous result then.
        /// </summary>
        public static SmaliFile AnalyzeSmaliFile(string path)
        {
            string text = File.ReadAllText(path);
            SmaliFile smaliFile = new SmaliFile();

            SmaliObjectReference method = null; // open until its ".end method"
            SmaliObjectReference field = null; // the last field, which an ".end field" may close
            bool inSwitchData = false; // label lines of a switch table are uses, not definitions
            // Labels are local to their method, so uses are resolved at the method's end.
            Dictionary<string, Tuple<int, int>> labels = new Dictionary<string, Tuple<int, int>>();
            List<SmaliObjectReference> gotos = new List<SmaliObjectReference>();

            int lineStart = 0;
            while (true)
            {
                int next = text.IndexOf('\n', lineStart);
                int lineEnd = next < 0 ? text.Length : next;
                if (lineEnd > lineStart && text[lineEnd - 1] == '\r')
                    lineEnd--;

                List<Tuple<int, string>> tokens = Tokenize(text, lineStart, lineEnd);
                int firstReferenceToken = 0;

                if (tokens.Count > 0)
                {
                    string first = tokens[0].Item2;
                    string second = tokens.Count > 1 ? tokens[1].Item2 : "";
                    Tuple<int, string> last = tokens[tokens.Count - 1];

                    if (first == ".class")
                    {
                        smaliFile.ClassName = last.Item2;
                    }
                    else if (first == ".method")
                    {
                        method = NewMember(SmaliLineType.Method, lineStart, lineEnd, last);
                        labels.Clear();
                        gotos.Clear();
                    }
                    else if (first == ".end" && second == "method" && method != null)
                    {
                        method.SourceEndOffset = lineEnd;
                        method.SourceText = text.Substring(method.SourceOffset, lineEnd - method.SourceOffset);
                        smaliFile.SmaliMethods.Add(method);
                        method = null;

                        foreach (SmaliObjectReference jump in gotos)
                        {
                            Tuple<int, int> label;
                            if (!labels.TryGetValue(jump.ReferenceName, out label))
                                continue;

                            jump.TargetOffset = label.Item1;
                            jump.TargetEndOffset = label.Item2;
                            smaliFile.SmaliObjectReferences.Add(jump);
                        }
                    }
                    else if (first == ".field")
                    {
                        // The name stands before an initial value: ".field static X:I = 0x1"
                        int nameIndex = tokens.FindIndex(t => t.Item2 == "=");
                        field = NewMember(SmaliLineType.Field, lineStart, lineEnd, tokens[(nameIndex < 0 ? tokens.Count : nameIndex) - 1]);
                        smaliFile.SmaliFields.Add(field);
                    }
                    else if (first == ".end" && second == "field" && field != null)
                    {
                        field.SourceEndOffset = lineEnd;
                        field.SourceText = text.Substring(field.SourceOffset, lineEnd - field.SourceOffset);
                    }
                    else if (first == ".packed-switch" || first == ".sparse-switch")
                    {
                        inSwitchData = true;
                    }
                    else if (first == ".end" && second.EndsWith("-switch"))
                    {
                        inSwitchData = false;
                    }
                    else if (method != null && !inSwitchData && first.StartsWith(":"))
                    {
                        labels[first] = Tuple.Create(tokens[0].Item1, tokens[0].Item1 + first.Length);
                        firstReferenceToken = 1;
                    }
                }

                for (int i = firstReferenceToken; i < tokens.Count; i++)
                {
                    SmaliObjectReference reference = NewReference(tokens[i]);

                    if (reference == null)
                        continue;

                    if (reference.Type != SmaliLineType.Goto)
                        smaliFile.SmaliObjectReferences.Add(reference);
                    else if (method != null)
                        gotos.Add(reference);
                }

                if (next < 0)
                    break;
                lineStart = next + 1;
            }

            return smaliFile;
        }

        /// <summary>
        /// A method or field whose source is its line; TargetOffset marks its name.
        /// </summary>
        private static SmaliObjectReference NewMember(SmaliLineType type, int lineStart, int lineEnd, Tuple<int, string> name)
        {
            return new SmaliObjectReference
            {
                Type = type,
                SourceOffset = lineStart,
                SourceEndOffset = lineEnd,
                TargetOffset = name.Item1,
                TargetEndOffset = name.Item1 + name.Item2.Length,
                ReferenceName = name.Item2
            };
        }

        /// <summary>
        /// The reference a token makes, or null when it makes none.
        /// </summary>
        private static SmaliObjectReference NewReference(Tuple<int, string> token)
        {
            string text = token.Item2;
            SmaliObjectReference reference = new SmaliObjectReference
            {
                SourceOffset = token.Item1,
                SourceEndOffset = token.Item1 + text.Length,
                SourceText = text
            };

            Match match;
            if (text.StartsWith(":"))
            {
                reference.Type = SmaliLineType.Goto;
                reference.ReferenceName = text;
            }
            else if ((match = MemberReferenceRegex.Match(text)).Success)
            {
                string name = match.Groups["name"].Value;
                reference.Type = name.Contains("(") ? SmaliLineType.Method : SmaliLineType.Field;
                reference.TargetText = match.Groups["class"].Value;
                reference.ReferenceName = name;
            }
            else if ((match = ClassReferenceRegex.Match(text)).Success)
            {
                reference.Type = SmaliLineType.Class;
                reference.TargetText = match.Groups["class"].Value;
            }
            else if ((match = HexValueRegex.Match(text)).Success)
            {
                reference.Type = SmaliLineType.HexValue;
                reference.TargetText = Convert.ToInt64(match.Groups["value"].Value, 16).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                return null;
            }

            return reference;
        }

        /// <summary>
        /// Splits a line into its tokens (offset, text) at white space, commas and braces, leaving
        /// out string literals and the comment after '#'.
        /// </summary>
        private static List<Tuple<int, string>> Tokenize(string text, int start, int end)
        {
            List<Tuple<int, string>> tokens = new List<Tuple<int, string>>();
            int tokenStart = -1;

            for (int i = start; i <= end; i++)
            {
                char c = i < end ? text[i] : ' ';
                bool separator = char.IsWhiteSpace(c) || c == ',' || c == '{' || c == '}' || c == '"' || c == '#';

                if (separator && tokenStart >= 0)
                {
                    tokens.Add(Tuple.Create(tokenStart, text.Substring(tokenStart, i - tokenStart)));
                    tokenStart = -1;
                }
                else if (!separator && tokenStart < 0)
                {
                    tokenStart = i;
                }

                if (c == '#')
                    break;

                if (c == '"')
                {
                    // Skips to the closing quote; a backslash escapes the next character.
                    for (i++; i < end && text[i] != '"'; i++)
                    {
                        if (text[i] == '\\')
                            i++;
                    }
                }
            }

            return tokens;
        }
    }
}
