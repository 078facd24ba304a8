/*
 * Editor document for HTML files. The constructor links the file view model back to this document,
 * builds the XAML, then fills the AvalonEdit editor with the file's text and HTML highlighting. A
 * reload reads the file on a worker thread and puts the new text into the editor through the
 * dispatcher. Closing clears the back-reference and removes the document from the workspace;
 * disposing also disposes the file view model.
 */
using System;
using System.Threading.Tasks;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Windows.Documents.Base;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.Html
{
    /// <summary>
    /// Interaction logic for HtmlDocument.xaml
    /// </summary>
    public sealed partial class HtmlDocument : BaseDocument
    {
        private MainViewModel MainViewModel { get; set; }
        public HtmlFileViewModel HtmlFileViewModel { get; private set; }

        #region Initializer

        public HtmlDocument(MainViewModel mainViewModel, HtmlFileViewModel htmlFileViewModel,
            TenProjectViewModel parentProject)
        {
            MainViewModel = mainViewModel;
            ParentProject = parentProject;

            //assign file & parent
            HtmlFileViewModel = htmlFileViewModel;
            HtmlFileViewModel.ParentDocument = this;

            // Must run before InitializeTextEditor, because textEditor is created by the XAML.
            InitializeComponent();
            InitializeTextEditor();
            DataLoaded();
        }

        protected override void InitializeTextEditor()
        {
            base.InitializeTextEditor();

            textEditor.Text = HtmlFileViewModel.FileContent;
            textEditor.TextArea.SelectionChanged += TextArea_SelectionChanged;
            textEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition("HTML");
        }

        #endregion Initializer

        private void TextArea_SelectionChanged(object sender, EventArgs e)
        {
            MainViewModel.Workspace.UpdateCommands();
        }

        public async override void ReloadContent()
        {
            // The file is read off the UI thread; the editor text can only be set on the
            // dispatcher, as on the next line.
            await Task.Run(() => HtmlFileViewModel.ReloadFile());

            Dispatcher.Invoke(() => { textEditor.Text = HtmlFileViewModel.FileContent; });

            // Called after the new text is in place.
            base.ReloadContent();
        }

        public override string GetDocumentName()
        {
            return HtmlFileViewModel.Name;
        }

        public override string GetDocumentPath()
        {
            return HtmlFileViewModel.Path;
        }

        public override TextEditor GetTextEditor()
        {
            return textEditor;
        }

        protected override void CloseDocument()
        {
            HtmlFileViewModel.ParentDocument = null;
            MainViewModel.Workspace.RemoveDocumentReference(this);
        }

        public override void DisposeObject()
        {
            base.DisposeObject();

            HtmlFileViewModel.DisposeObject();
            // After this, members that read HtmlFileViewModel would throw, so the document must
            // not be used again.
            HtmlFileViewModel = null;
        }
    }
}
