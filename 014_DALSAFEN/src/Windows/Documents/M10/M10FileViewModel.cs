/*
 * File view model for M10 files: it only passes TenFileType.M10 to FileViewModel, which supplies
 * the rest of the file behaviour.
 */
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.M10
{
    /// <summary>
    /// File view model for M10 (.x10) files.
    /// </summary>
    public class M10FileViewModel : FileViewModel
    {
        public M10FileViewModel(MainViewModel mainViewModel, string filePath, TenProjectViewModel parentProject)
            : base(mainViewModel, filePath, TenFileType.M10, parentProject)
        {
        }
    }
}
