/*
 * Underlines color values in the text of an AvalonEdit document with a 2-pixel pen drawn in that
 * color, and exposes the same detection as a static list. Each line gets two passes. Hex literals
 * such as "#FF0000" are always handled. "@color/name" references are handled only with an APK
 * project: the name is looked up in its color resource table, and references that point at other
 * references are followed until a value is found. ColorizeLine applies the decorations while the
 * editor renders, and TryFindBrushesInLine returns the matches to its callers.
 */
using System.Dynamic;

namespace DALSAFEN.Windows.Documents.XML
{
    using ICSharpCode.AvalonEdit.Rendering;

    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;
    using ICSharpCode.AvalonEdit.Document;
    using DALSAFEN.Logic.TenSolution.TenProject.ApkProject;
    using DALSAFEN.Logic.TenSolution.TenProject;

    /// <summary>
    /// AvalonEdit calls ColorizeLine once per rendered line, so a value split across two lines is
    /// never matched.
    /// </summary>
    internal class ColorsXmlLineTransformer : DocumentColorizingTransformer
    {
        /// <summary>
        /// Stays null when the constructor gets a project that is not an ApkProjectViewModel, and
        /// ColorizeLine then stops after the hex pass.
        /// </summary>
        private readonly ApkProjectViewModel ParentApkProject;

        public ColorsXmlLineTransformer(TenProjectViewModel tenProject)
        {
            if (tenProject is ApkProjectViewModel)
            {
                ParentApkProject = tenProject as ApkProjectViewModel;
            }
        }

        protected override void ColorizeLine(DocumentLine line)
        {
            var lineText = this.CurrentContext.Document.GetText(line);

            // The match is greedy: '#' plus six to eight hex digits, so "#FF112233" takes all
            // eight digits and "#123456789" matches only "#12345678".
            var regex = new Regex("#([0-9A-Fa-f]{6,8})");
            MatchCollection matches = regex.Matches(lineText);
            foreach (Match match in matches)
            {
                string matchStr = lineText.Substring(match.Index, match.Length);
                var underline = new TextDecoration
                {
                    Location = TextDecorationLocation.Underline,
                    Pen = new Pen(
                                   Utilities.GraphicsHelper.GetBrushFromHex(matchStr),
                                   2),
                    PenOffset = 1,
                    PenOffsetUnit = TextDecorationUnit.Pixel,
                    PenThicknessUnit = TextDecorationUnit.Pixel
                };

                // ChangeLinePart takes document offsets, so the line-relative index is shifted by
                // line.Offset; for example, "#FF0000" at index 4 on a line starting at offset 120
                // covers 124 to 131.
                this.ChangeLinePart(line.Offset + match.Index, line.Offset + match.Index + match.Length, l =>
                {
                    l.TextRunProperties.SetTextDecorations(
                        new TextDecorationCollection { underline });
                });
            }
            if (ParentApkProject == null)
            {
                return;
            }

            // The pattern takes "@color/" plus any characters other than '<' or '"', and the
            // lookahead requires one of those two characters next without consuming it. In
            // color="@color/primary" the match is "@color/primary", and a reference followed by
            // neither character is skipped.
            regex = new Regex("@color/[^<\"]*((?=<)|(?=\"))");
            matches = regex.Matches(lineText);
            foreach (Match match in matches)
            {
                string matchStr = lineText.Substring(match.Index, match.Length);


                // The last "/" segment is the resource name, for example "primary" from
                // "@color/primary".
                var name = matchStr.Split(new[] {"/"}, System.StringSplitOptions.RemoveEmptyEntries).Last();

                var resources = ParentApkProject.ResourceManager.ColorResources;
                // Names missing from the project's color resources are left undecorated.
                if (resources.ContainsKey(name))
                {
                    string content = resources[name].Content;
                    if (string.IsNullOrEmpty(content))
                    {
                        continue;
                    }
                    // Recording each name reached ends a cycle such as a to b to a instead of
                    // looping forever. For example, primary = "@color/accent" and accent =
                    // "#FF0000" resolve to "#FF0000" in one step.
                    var visited = new HashSet<string> { name };
                    while (content != null && content.StartsWith("@color"))
                    {
                        name = content.Split(new[] {"/"}, System.StringSplitOptions.RemoveEmptyEntries).Last();

                        // A reference to an unknown or already followed name stops the chase,
                        // leaving content as the unresolved "@color/..." text passed to
                        // GetBrushFromHex below.
                        if (!resources.ContainsKey(name) || !visited.Add(name))
                        {
                            break;
                        }
                        content = resources[name].Content;

                    }

                    // A chain that ends on empty or null Content gets no underline.
                    if (!string.IsNullOrEmpty(content))
                    {
                        var underline = new TextDecoration
                        {
                            Location = TextDecorationLocation.Underline,
                            Pen = new Pen(
                                           Utilities.GraphicsHelper.GetBrushFromHex(content),
                                           2),
                            PenOffset = 1,
                            PenOffsetUnit = TextDecorationUnit.Pixel,
                            PenThicknessUnit = TextDecorationUnit.Pixel
                        };


                        this.ChangeLinePart(line.Offset + match.Index, line.Offset + match.Index + match.Length, l =>
                        {
                            l.TextRunProperties.SetTextDecorations(
                                new TextDecorationCollection { underline });
                        });
                    }
                }
                
            }
        }

        /// <summary>
        /// Returns one ExpandoObject per match with Brush, StartOffset, EndOffset and OriginalText,
        /// and its offsets are relative to the start of the line rather than the document. With a
        /// null parentProject, only hex literals are reported.
        /// </summary>
        public static List<dynamic> TryFindBrushesInLine(DocumentLine line,
                                                         ApkProjectViewModel parentProject, TextDocument document)
        {
            var result = new List<dynamic>();
            var lineText = document.GetText(line);
            

            var regex = new Regex("#([0-9A-Fa-f]{6,8})");
            MatchCollection matches = regex.Matches(lineText);
            foreach (Match match in matches)
            {
                string matchStr = lineText.Substring(match.Index, match.Length);

                //Create new brush
                dynamic geometricBrush = new ExpandoObject();
                geometricBrush.Brush = Utilities.GraphicsHelper.GetBrushFromHex(matchStr);
                geometricBrush.StartOffset = match.Index;
                // EndOffset is exclusive, so "#FF0000" at index 4 gives 4 to 11.
                geometricBrush.EndOffset = geometricBrush.StartOffset + match.Length;
                geometricBrush.OriginalText = match.Value;
                result.Add(geometricBrush);
            }

            if (parentProject == null)
            {
                return result;
            }
            // Uses the same pattern and resolution as ColorizeLine, so both methods find the same
            // ranges on a given line.
            regex = new Regex("@color/[^<\"]*((?=<)|(?=\"))");
            matches = regex.Matches(lineText);
            foreach (Match match in matches)
            {
                string matchStr = lineText.Substring(match.Index, match.Length);

                var name = matchStr.Split(new[] { "/" }, System.StringSplitOptions.RemoveEmptyEntries).Last();

                var resources = parentProject.ResourceManager.ColorResources;
                if (resources.ContainsKey(name))
                {
                    string content = resources[name].Content;
                    if (string.IsNullOrEmpty(content))
                    {
                        continue;
                    }
                    var visited = new HashSet<string> { name };
                    while (content != null && content.StartsWith("@color"))
                    {
                        name = content.Split(new[] { "/" }, System.StringSplitOptions.RemoveEmptyEntries).Last();

                        if (!resources.ContainsKey(name) || !visited.Add(name))
                        {
                            break;
                        }
                        content = resources[name].Content;

                    }

                    if (!string.IsNullOrEmpty(content))
                    {
                        dynamic geometricBrush = new ExpandoObject();
                        geometricBrush.Brush = Utilities.GraphicsHelper.GetBrushFromHex(content);
                        geometricBrush.StartOffset = match.Index;
                        geometricBrush.EndOffset = geometricBrush.StartOffset + match.Length;
                        geometricBrush.OriginalText = match.Value;
                        result.Add(geometricBrush);
                    }
                }
            }

            return result;
        }
    }
}
