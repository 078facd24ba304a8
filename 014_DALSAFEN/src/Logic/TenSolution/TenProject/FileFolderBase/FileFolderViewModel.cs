using DALSAFEN.Logic.Base;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase
{
    /// <summary>
    /// Tree node for a file or folder of a project's Data folder.
    /// </summary>
    public abstract class FileFolderViewModel : MainBaseViewModel
    {
        private string _Path;
        private string _Name;
        private string _DisplayText;

        protected FileFolderViewModel(MainViewModel mainViewModel, string path, TenProjectViewModel parentProject)
            : base(mainViewModel)
        {
            _Path = path;
            ParentProject = parentProject;
        }

        #region Properties

        public string Path
        {
            get { return _Path; }
            set
            {
                _Path = value;
                PropertyChange("Path");
            }
        }

        /// <summary>
        /// Name on disk; GetFileViewModelFromPath matches path segments against it.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                PropertyChange("Name");
            }
        }

        public string DisplayText
        {
            get { return _DisplayText; }
            set
            {
                _DisplayText = value;
                PropertyChange("DisplayText");
            }
        }

        /// <summary>
        /// Null for files opened outside every project.
        /// </summary>
        public TenProjectViewModel ParentProject { get; private set; }

        #endregion
    }
}
