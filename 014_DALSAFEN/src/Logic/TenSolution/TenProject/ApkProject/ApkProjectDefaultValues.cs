/*
 * Defines a two-way tool choice plus constant string keys and a default push path for APK
 * projects. The keys are all lowercase, unlike the mixed-case solution keys. DefaultPushPath has
 * the same value as M10ProjectDefaultValues.DefaultPushPath, while FrameworkProjectDefaultValues
 * uses a different folder.
 */
namespace DALSAFEN.Logic.TenSolution.TenProject.ApkProject
{
    public enum ApkToolType
    {
        /// <summary>
        /// UseNewest is 0, so it is the value of an uninitialised ApkToolType.
        /// </summary>
        UseNewest,
        UseCustom,
    }

    public static class ApkProjectDefaultValues
    {
        public const string ApkToolTypeElement = "apktooltype";
        public const string CustomApkToolVersionElement = "customapktoolversion";
        public const string UseDedicatedAaptElement = "dedicatedaapt";
        public const string FrameworkTagElement = "frameworktag";
        public const string UseM10ToolsElement = "usem10tools";
        public const string UseAdbInstallElement = "useadbinstall";
        public const string DecompileResourcesElement = "decompileresources";
        public const string UseOptiPngElement = "useoptipng";
        public const string IsDebugTargetElement = "isdebugtarget";
        public const string AdditionalApktoolDecompileArgsElement = "additionalapktooldecompileargs";
        public const string AdditionalApktoolCompileArgsElement = "additionalapktoolcompileargs";

        /// <summary>
        /// Ends with a slash, as the framework default does.
        /// </summary>
        public const string DefaultPushPath = "/system/app/";
    }
}
