/*
 * Nine file kinds; Unsupported and Undefined come after seven concrete ones, and M10 is 0.
 */
namespace DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase
{
    public enum TenFileType
    {
        M10,
        Smali,
        Xml,
        Png,
        Java,
        GenericText,
        Html,
        Unsupported,
        Undefined
    }
}
