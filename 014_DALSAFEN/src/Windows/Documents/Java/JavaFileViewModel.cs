/*
 * File view model for generated Java files: it only passes TenFileType.Java to FileViewModel,
 * which supplies the rest of the file behaviour.
 */
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.Java
{
    /// <summary>
    /// File view model for generated Java sources.
    /// </summary>
    public class JavaFileViewModel : FileViewModel
    {
        public JavaFileViewModel(MainViewModel mainViewModel, string filePath, TenProjectViewModel parentProject)
            : base(mainViewModel, filePath, TenFileType.Java, parentProject)
        {
        }
    }
}
