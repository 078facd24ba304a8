/*
 * Four import file kinds; Any is the last member, with value 3.
 */
namespace DALSAFEN.Windows.ImportBinaryFile
{
    public enum ImportFileType
    {
        Apk,
        Jar,
        Boot,
        Any
    }
}
