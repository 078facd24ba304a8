/*
 * Names seven dock windows; members take default values zero through six.
 */
namespace DALSAFEN.Logic.Commands.View.Windows
{
    public enum DockWindowNames
    {
        M10Structure,
        Log,
        SolutionExplorer,
        SearchResults,
        TaskList,
        BuildErrors,
        Registers,
    }
}
