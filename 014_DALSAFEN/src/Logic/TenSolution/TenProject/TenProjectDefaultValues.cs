/*
 * Holds the enums and constants that every project type shares. These are an API level list,
 * signing and project-type choices, string keys for project settings, and default folder and file
 * names. In APILevel each integer value is the level number, and its Description attribute gives
 * the display text. The other two enums use default numbering from zero, so TestKeys and Apk are
 * the values of uninitialised fields. DefaultAPILevel links the constants to APILevel and must
 * name one of its members.
 */
namespace DALSAFEN.Logic.TenSolution.TenProject
{
    using System.ComponentModel;

    public enum APILevel
    {
        /// <summary>
        /// Values start at 3, so the integers 0, 1 and 2 are not named members, and casting them
        /// gives an unnamed APILevel.
        /// </summary>
        [Description("1.5 Cupcake")]
        Cupcake = 3,

        [Description("1.6 Donut")]
        Donut = 4,

        [Description("2.0 Eclair")]
        Eclair = 5,

        [Description("2.0.1 Eclair")]
        Eclair01 = 6,

        [Description("2.1 Eclair")]
        EclairMR1 = 7,

        [Description("2.2 Froyo")]
        Froyo = 8,

        [Description("2.3 Gingerbread")]
        Gingerbread = 9,

        [Description("2.3.3 Gingerbread")]
        GingerbreadMR1 = 10,

        [Description("3.0 Honeycomb")]
        Honeycomb = 11,

        [Description("3.1 Honeycomb")]
        HoneycombMR1 = 12,

        [Description("3.2 Honeycomb")]
        HoneycombMR2 = 13,

        [Description("4.0 Ice Cream Sandwich")]
        IceCreamSandwich = 14,

        [Description("4.0.3 Ice Cream Sandwich")]
        IceCreamSandwichMR1 = 15,

        [Description("4.1 Jelly Bean")]
        JellyBean = 16,

        [Description("4.2 JellyBean")]
        JellyBeanMR1 = 17,

        /// <summary>
        /// Last member, with value 18; unlike the others, its Description is not a release name.
        /// </summary>
        [Description("Template for API 18")]
        Template = 18
    }

    /// <summary>
    /// Three signing choices; TestKeys is 0, so it is the default.
    /// </summary>
    public enum TenProjectSignType
    {
        TestKeys,
        OwnKeys,
        KeepOldSignature
    }

    /// <summary>
    /// Four project kinds; each one has a matching list key in TenSolutionDefaultValues, for
    /// example Apk and ApkProjectsElement.
    /// </summary>
    public enum TenProjectType
    {
        Apk,
        Framework,
        M10,
        Boot
    }

    public static class TenProjectDefaultValues
    {
        public const string VirtuousTenProjectElement = "VirtuousTenProject";
        public const string VersionElement = "version";
        /// <summary>
        /// Project version 3 is numbered separately from TenSolutionDefaultValues.SolutionVersion,
        /// which is 2.
        /// </summary>
        public const int DefaultVersionValue = 3;
        /// <summary>
        /// Has the same value as TenSolutionDefaultValues.SettingsParentElement.
        /// </summary>
        public const string SettingsElement = "Settings";
        public const string OpenDocumentsParentElement = "OpenDocuments";
        public const string OpenDocumentsElement = "OpenDocument";
        /// <summary>
        /// Shares the value Path with MarkedLinesPathElement.
        /// </summary>
        public const string OpenDocumentsPathElement = "Path";
        public const string OpenDocumentsOffsetElement = "Offset";
        public const string MarkedLinesParentElement = "MarkedLines";
        public const string MarkedLinesElement = "MarkedLine";
        public const string MarkedLinesPathElement = "Path";
        public const string MarkedLinesLineNumberElement = "LineNumber";
        public const string BinaryNameElement = "binaryname";
        public const string PushPathElement = "pushpath";
        public const string UseZipalignElement = "usezipalign";
        public const string UseSignElement = "usesign";
        public const string SignTypeElement = "signtype";
        public const string CustomSignKeyElement = "signkey";
        public const string CustomSignCertElement = "signcert";
        public const string APILevelElement = "apilevel";
        public const string UseSmaliDebugElement = "usesmalidebug";
        public const string HasSuccessfulImportElement = "hassuccessfulimport";
        public const string CreateJavaCodeElement = "generatejavasource";
        public const string AdditionalSmaliArgsElement = "additionalsmaliargs";
        public const string AdditionalBakSmaliArgsElement = "additionalbaksmaliargs";

        /// <summary>
        /// Four default folder names, written without path separators.
        /// </summary>
        public const string DefaultDataPath = "Data";
        public const string DefaultBinaryPath = "Binary";
        public const string DefaultBackupPath = "Backup";
        public const string DefaultMiscPath = "Misc";

        /// <summary>
        /// IceCreamSandwichMR1 has value 15, and its Description is 4.0.3.
        /// </summary>
        public const APILevel DefaultAPILevel = APILevel.IceCreamSandwichMR1;

        public const string OriginalBinaryFilesFolderName = "Original files";
        public const string TestKeyFileName = "key.pk8";
        public const string TestCertFileName = "certificate.pem";
    }
}
