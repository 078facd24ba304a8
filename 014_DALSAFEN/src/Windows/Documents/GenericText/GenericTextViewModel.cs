using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.GenericText
{
    /// <summary>
    /// File view model for plain text files (scripts, properties, web files and custom text extensions).
    /// </summary>
    public class GenericTextViewModel : FileViewModel
    {
        public GenericTextViewModel(MainViewModel mainViewModel, string filePath, TenProjectViewModel parentProject)
            : base(mainViewModel, filePath, TenFileType.GenericText, parentProject)
        {
        }
    }
}
