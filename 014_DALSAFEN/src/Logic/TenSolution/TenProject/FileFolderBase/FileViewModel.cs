using System;
using System.IO;
using LogFramework;
using DALSAFEN.Windows.Documents.Base;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase
{
    /// <summary>
    /// Tree node for a file; holds the text that its open document edits and saves.
    /// </summary>
    public class FileViewModel : FileFolderViewModel
    {
        private string _FileContent;

        public FileViewModel(MainViewModel mainViewModel, string path, TenFileType fileType, TenProjectViewModel parentProject)
            : base(mainViewModel, path, parentProject)
        {
            FileType = fileType;
        }

        #region Properties

        public TenFileType FileType { get; private set; }

        /// <summary>
        /// The open document of this file, null while none is open.
        /// </summary>
        public BaseDocument ParentDocument { get; set; }

        protected bool HasLoadedContents { get; set; }

        /// <summary>
        /// Set by the document on every edit; a changed value raises TextChanged. Loading and
        /// reloading from disk don't.
        /// </summary>
        public string FileContent
        {
            get { return _FileContent; }
            set
            {
                if (_FileContent == value)
                    return;

                _FileContent = value;
                PropertyChange("FileContent");
                if (TextChanged != null)
                    TextChanged();
            }
        }

        #endregion

        public event Action TextChanged;

        public override void Initialize()
        {
            Name = DisplayText = System.IO.Path.GetFileName(Path);
        }

        /// <summary>
        /// Reads the file unless its document is open, so unsaved edits are kept.
        /// </summary>
        public virtual void LoadContentsOnOpen()
        {
            if (ParentDocument != null && HasLoadedContents)
                return;

            ReloadFile();
        }

        public void ReloadFile()
        {
            try
            {
                _FileContent = File.ReadAllText(Path);
                HasLoadedContents = true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Can't read file: " + Path + ", exception: " + ex.Message);
                _FileContent = "";
                HasLoadedContents = false;
            }
        }

        public virtual void SaveFileTo(string path)
        {
            File.WriteAllText(path, FileContent ?? "");
        }

        public override void DisposeObject()
        {
            ParentDocument = null;
            _FileContent = null;
            base.DisposeObject();
        }
    }
}
