/*
 * String keys for a solution's stored data, plus the solution version number. There is a separate
 * list key for each of the four project types, as well as a generic Projects key. These keys are
 * mixed-case, unlike the lowercase project setting keys.
 */
namespace DALSAFEN.Logic.TenSolution
{
    public static class TenSolutionDefaultValues
    {
        public const string TenSolutionElement = "TenSolution";
        public const string ApkProjectsElement = "ApkProjects";
        public const string FrameworkProjectsElement = "FrameworkProjects";
        public const string M10ProjectsElement = "M10Projects";
        public const string BootProjectsElement = "BootProjects";
        public const string ProjectsElement = "Projects";
        public const string VersionElement = "Version";
        /// <summary>
        /// Version 2 is kept apart from TenProjectDefaultValues.DefaultVersionValue, which is 3.
        /// </summary>
        public const int SolutionVersion = 2;
        public const string SettingsParentElement = "Settings";
        public const string SettingsElement = "Setting";
        public const string SettingsNameElement = "Name";
        public const string ValueElement = "Value";
        public const string ProjectElement = "Project";
        public const string SolutionNameElement = "SolutionName";
    }
}
