/*
 * Two kinds of build event; CompileJGIF is 0, so it is the default.
 */
namespace DALSAFEN.Logic.TenSolution.TenProject.BuildEvents
{
    public enum BuildEventTypes
    {
        CompileJGIF,
        ConvertIndexedImage
    }
}
