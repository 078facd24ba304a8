/*
 * File view model for HTML files: it only passes TenFileType.Html to FileViewModel, which holds
 * the rest of the behaviour, such as the content and reloading.
 */
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.Html
{
    /// <summary>
    /// File view model for HTML files.
    /// </summary>
    public class HtmlFileViewModel : FileViewModel
    {
        public HtmlFileViewModel(MainViewModel mainViewModel, string filePath, TenProjectViewModel parentProject)
            : base(mainViewModel, filePath, TenFileType.Html, parentProject)
        {
        }
    }
}
