/*
 * Two origins of a build error: ApkTool (0, the default) or Smali.
 */
namespace DALSAFEN.Logic.TenSolution.TenProject.BuildErrors
{
    public enum BuildErrorSource
    {
        ApkTool,
        Smali
    }
}
