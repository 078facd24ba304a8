/*
 * Default push path for M10 projects, which is identical to the APK project default.
 */
namespace DALSAFEN.Logic.TenSolution.TenProject.M10Project
{
    public static class M10ProjectDefaultValues
    {
        public const string DefaultPushPath = "/system/app/";
    }
}
