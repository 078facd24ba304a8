using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Windows.Documents.Base;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.Java
{
    /// <summary>
    /// Interaction logic for JavaDocument.xaml
    /// </summary>
    public sealed partial class JavaDocument : BaseDocument
    {
        /// <summary>
        /// FoldingManager is attached to this editor's TextArea. FoldingStrategy computes the fold
        /// regions from the document.
        /// </summary>
        private FoldingManager FoldingManager;
        private XmlFoldingStrategy FoldingStrategy;

        private MainViewModel MainViewModel { get; set; }
        public JavaFileViewModel JavaFileViewModel { get; private set; }

        #region Initializer

        public JavaDocument(MainViewModel mainViewModel, JavaFileViewModel javaFileViewModel,
            TenProjectViewModel parentProject)
        {
            MainViewModel = mainViewModel;
            ParentProject = parentProject;

            //assign file & parent
            this.JavaFileViewModel = javaFileViewModel;
            this.JavaFileViewModel.ParentDocument = this;

            // InitializeComponent must run before InitializeTextEditor, because it creates
            // textEditor.
            InitializeComponent();
            InitializeTextEditor();
            DataLoaded();
        }

        protected override void InitializeTextEditor()
        {
            base.InitializeTextEditor();

            //set the content of the text editor
            textEditor.Text = this.JavaFileViewModel.FileContent;

            //subscribe to text change and selection change
            textEditor.TextArea.SelectionChanged += TextArea_SelectionChanged;

            //set the highlight mode
            textEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition("Java");

            //load folding manager and strategy
            FoldingManager = FoldingManager.Install(textEditor.TextArea);
            // The manager must be installed first, since UpdateFoldings writes into it. Folds are
            // computed here from the text just loaded.
            FoldingStrategy = new XmlFoldingStrategy();
            FoldingStrategy.UpdateFoldings(FoldingManager, textEditor.Document);

            //move the caret to the begining of the text. Removes the annoyance of having a selection in the text editor when it's opened
            if (textEditor.Text.Length > 1)
            {
                textEditor.Select(1, 0);
            }
        }

        #endregion Initializer

        #region Event Handler

        /// <summary>
        /// Text area selection changed event handler. Notify the commands
        /// to update and evaluate whether they can execute
        /// </summary>
        private void TextArea_SelectionChanged(object sender, EventArgs e)
        {
            MainViewModel.Workspace.UpdateCommands();
        }

        #endregion Event Handler

        /// <summary>
        /// Callers cannot await this async void method or observe its exceptions. The file is read
        /// on a pool thread, and the editor is updated through the Dispatcher, which owns it.
        /// </summary>
        public async override void ReloadContent()
        {
            await Task.Run(
                () =>
                {
                    this.JavaFileViewModel.ReloadFile();
                });

            this.Dispatcher.Invoke(
                () =>
                {
                    textEditor.Text = this.JavaFileViewModel.FileContent;
                });

            // Base logic runs only after the new text is in the editor.
            base.ReloadContent();
        }

        /// <summary>
        /// Return document name
        /// </summary>
        public override string GetDocumentName()
        {
            return this.JavaFileViewModel.Name;
        }

        /// <summary>
        /// Return document path
        /// </summary>
        public override string GetDocumentPath()
        {
            return this.JavaFileViewModel.Path;
        }

        /// <summary>
        /// Gets reference to the Text Editor
        /// </summary>
        public override TextEditor GetTextEditor()
        {
            return textEditor;
        }

        /// <summary>
        /// Handles remove of reference of JavaDocument, JavaFileViewModel object
        /// </summary>
        protected override void CloseDocument()
        {
            /// remove parent, so that it dosen't prevent garbage collection
            this.JavaFileViewModel.ParentDocument = null;

            MainViewModel.Workspace.RemoveDocumentReference(this);
        }

        public override void DisposeObject()
        {
            // Base cleanup runs first, while the fields are still set. Afterwards
            // JavaFileViewModel is null, so GetDocumentName, GetDocumentPath and ReloadContent
            // would throw; this must be the last call on the tab.
            base.DisposeObject();

            FoldingManager = null;
            FoldingStrategy = null;

            this.JavaFileViewModel.DisposeObject();
            this.JavaFileViewModel = null;
        }
    }
}
