/*
 * Two restriction modes; None is 0, so an unset value equals None.
 */
namespace DALSAFEN.Windows.ImportBinaryFile
{
    public enum ImportFileRestrictions
    {
        None,
        OnlyFramework
    }
}
