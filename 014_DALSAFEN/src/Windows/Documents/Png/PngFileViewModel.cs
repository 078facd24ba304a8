using LogFramework;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.Png
{
    /// <summary>
    /// File view model for PNG files.
    /// </summary>
    public class PngFileViewModel : FileViewModel
    {
        /// <summary>
        /// PNG file view model constructor
        /// </summary>
        /// <param name="mainViewModel">The MainViewModel instance to use</param>
        /// <param name="filePath">File path of this file</param>
        /// <param name="parentProject">TenProjectViewModel parent project instance</param>
        public PngFileViewModel(MainViewModel mainViewModel, string filePath, TenProjectViewModel parentProject)
            : base(mainViewModel, filePath, TenFileType.Png, parentProject)
        {
        }

        /// <summary>
        /// Loads contents on document open
        /// </summary>
        public override void LoadContentsOnOpen()
        {
            // Nothing is read here, so the flag is only set to satisfy the open sequence; the
            // image is presented without parsing its bytes.
            HasLoadedContents = true;
        }

        /// <summary>
        /// Dummy method to override the base FileViewModel's version.
        /// Saving PNG files is NOT implemented nor supported.
        /// This method just logs an error.
        /// </summary>
        public override void SaveFileTo(string path)
        {
            // Nothing is written to the path; only a fatal error is logged, so callers get no
            // exception and no file.
            Logger.LogFatalError("Saving PngFileViewModels is NOT supported!!!");
        }
    }
}
