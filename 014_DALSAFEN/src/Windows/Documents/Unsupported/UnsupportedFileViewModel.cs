/*
 * Document view model for files with no dedicated editor support: it registers the file with the
 * base class as TenFileType.Unsupported and adds no behaviour of its own.
 */
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.Unsupported
{
    public class UnsupportedFileViewModel : FileViewModel
    {
        public UnsupportedFileViewModel(MainViewModel mainViewModel, string path, TenProjectViewModel parentProject) : base(mainViewModel, path, TenFileType.Unsupported, parentProject)
        {
        }
    }
}
