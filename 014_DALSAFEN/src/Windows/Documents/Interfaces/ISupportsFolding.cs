/*
 * Contract for collapsing or expanding every fold at once.
 */
namespace DALSAFEN.Windows.Documents.Interfaces
{
    internal interface ISupportsFolding
    {
        void FoldAll();
        void UnfoldAll();
    }
}
