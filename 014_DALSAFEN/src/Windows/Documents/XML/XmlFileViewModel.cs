/*
 * Gives XML files their own file view model by passing TenFileType.Xml to the FileViewModel base
 * constructor, together with the caller's other arguments.
 */
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.XML
{
    /// <summary>
    /// File view model for XML files.
    /// </summary>
    public class XmlFileViewModel : FileViewModel
    {
        /// <summary>
        /// Only the file type is fixed here; all other behaviour comes from FileViewModel.
        /// </summary>
        public XmlFileViewModel(MainViewModel mainViewModel, string filePath, TenProjectViewModel parentProject)
            : base(mainViewModel, filePath, TenFileType.Xml, parentProject)
        {
        }
    }
}
