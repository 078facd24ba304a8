/*
 * Holds one build error found for a project: which tool output it came from, the project name, the
 * matched error name, the filled-in description and a help link, all set once in the constructor.
 */
namespace DALSAFEN.Logic.TenSolution.TenProject.BuildErrors
{
    public class BuildError
    {
        public BuildErrorSource Source { get; private set; }

        public string ParentProject { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string HelpUrl { get; private set; }

        public BuildError(BuildErrorSource source, string parentProject, string name, string description, string helpurl)
        {
            Source = source;
            ParentProject = parentProject;
            Name = name;
            Description = description;
            HelpUrl = helpurl;
        }
    }
}
