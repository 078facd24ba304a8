/*
 * Default push path for framework projects, which differs from the APK folder.
 */
namespace DALSAFEN.Logic.TenSolution.TenProject.FrameworkProject
{
    public static class FrameworkProjectDefaultValues
    {
        public const string DefaultPushPath = "/system/framework/";
    }
}
