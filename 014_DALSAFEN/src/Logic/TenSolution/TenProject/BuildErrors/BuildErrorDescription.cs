/*
 * Describes one known kind of build error: a name, a description template whose {group}
 * placeholders BuildErrorParser fills, a help link and the compiled pattern that recognises it.
 */
using System.Text.RegularExpressions;

namespace DALSAFEN.Logic.TenSolution.TenProject.BuildErrors
{
    public class BuildErrorDescription
    {
        #region Properties

        public Regex Regex { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string HelpUrl { get; private set; }

        #endregion Properties

        public BuildErrorDescription(string name, string desc, string regex, string url)
        {
            Name = name;
            Description = desc;
            HelpUrl = url;

            // ExplicitCapture makes only named groups capture, so the group names used to fill
            // placeholders are the named ones plus the whole-match group 0.
            Regex = new Regex(regex, RegexOptions.ExplicitCapture);
        }
    }
}
