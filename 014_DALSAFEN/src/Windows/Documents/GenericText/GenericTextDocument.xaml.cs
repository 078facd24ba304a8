using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Properties;
using DALSAFEN.Windows.Documents.Base;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.GenericText
{
    /// <summary>
    /// Interaction logic for GenericTextDocument.xaml
    /// </summary>
    public sealed partial class GenericTextDocument : BaseDocument
    {
        private MainViewModel MainViewModel { get; set; }
        public GenericTextViewModel TextFileViewModel { get; set; }

        #region Initializer

        /// <summary>
        /// Builds the tab around an already loaded view model. The view model's ParentDocument
        /// points back to this tab until CloseDocument clears it.
        /// </summary>
        public GenericTextDocument(MainViewModel mainViewModel, GenericTextViewModel genericTextViewModel,
            TenProjectViewModel parentProject)
        {
            MainViewModel = mainViewModel;
            ParentProject = parentProject;

            TextFileViewModel = genericTextViewModel;
            TextFileViewModel.ParentDocument = this;

            //subscribe textChanged
            TextFileViewModel.TextChanged += GenericTextViewModel_TextChanged;
            InitializeWatcher(TextFileViewModel.Path);

            // Order matters: InitializeComponent creates textEditor, InitializeTextEditor fills
            // it, and DataLoaded runs only once the editor holds the file text.
            InitializeComponent();
            InitializeTextEditor();
            DataLoaded();
        }

        protected override void InitializeTextEditor()
        {
            base.InitializeTextEditor();

            //set the content of the text editor
            textEditor.Text = TextFileViewModel.FileContent;

            //subscribe to text change and selection change
            textEditor.TextChanged += textEditor_TextChanged;
            textEditor.TextArea.SelectionChanged += TextArea_SelectionChanged;

            // Highlighting is chosen after the text is set. Extensions other than .rc, .prop and
            // .sh keep the editor's default uncoloured text.
            SelectSyntaxHighlighter();

            //move the caret to the begining of the text. Removes the annoyance of having a selection in the text editor when it's opened
            if (textEditor.Text.Length > 1)
            {
                textEditor.Select(1, 0);
            }
        }

        private void SelectSyntaxHighlighter()
        {
            // Matching is exact and case-sensitive, so ".RC" or ".Sh" get no colouring. A path
            // without an extension yields an empty string and falls through the same way.
            var extension = Path.GetExtension(TextFileViewModel.Path);

            string resource = null;
            switch (extension)
            {
                case ".rc":
                    resource = Properties.Resources.RcSyntax;
                    break;

                case ".prop":
                    resource = Properties.Resources.PropSyntax;
                    break;

                case ".sh":
                    resource = Properties.Resources.ShSyntax;
                    break;
            }

            //load the custom highlighting syntax
            if (String.IsNullOrEmpty(resource))
            {
                return;
            }

            // Each resource is an XSHD definition held as a string and is parsed every time a tab
            // opens. Passing HighlightingManager.Instance lets the definition resolve references
            // to other registered definitions.
            using (XmlTextReader stream = new XmlTextReader(new StringReader(resource)))
            {
                textEditor.SyntaxHighlighting = HighlightingLoader.Load(stream, HighlightingManager.Instance);
            }
        }

        #endregion Initializer

        #region Event handler

        /// <summary>
        /// Text area selection changed event handler. Notify the commands
        /// to update and evaluate whether they can execute
        /// </summary>
        private void TextArea_SelectionChanged(object sender, EventArgs e)
        {
            MainViewModel.Workspace.UpdateCommands();
        }

        /// <summary>
        /// Text editor text changed event handler. Updates the content of the
        /// ViewModel and notify the commands that text have changed
        /// </summary>
        private void textEditor_TextChanged(object sender, EventArgs e)
        {
            // Keeps FileContent equal to the editor text after every edit, so SaveDocument writes
            // what is on screen.
            TextFileViewModel.FileContent = textEditor.Text;
            MainViewModel.Workspace.UpdateCommands();
        }

        /// <summary>
        /// Text file change event handler. Updates the document
        /// </summary>
        private void GenericTextViewModel_TextChanged()
        {
            IsChanged = true;
        }

        #endregion Event handler

        /// <summary>
        /// Callers cannot await this async void method or observe its exceptions. The file is read
        /// on a pool thread so the UI stays responsive during the read.
        /// </summary>
        public async override void ReloadContent()
        {
            await Task.Run(
                () =>
                {
                    TextFileViewModel.ReloadFile();
                });

            this.Dispatcher.Invoke(
                () =>
                {
                    // Replacing the text raises textEditor_TextChanged, which copies the same text
                    // back into FileContent and refreshes commands.
                    textEditor.Text = TextFileViewModel.FileContent;
                });

            // Base logic runs only after the new text is in the editor.
            base.ReloadContent();
        }

        /// <summary>
        /// Return document name
        /// </summary>
        public override string GetDocumentName()
        {
            return TextFileViewModel.Name;
        }

        /// <summary>
        /// Return document path
        /// </summary>
        public override string GetDocumentPath()
        {
            return TextFileViewModel.Path;
        }

        /// <summary>
        /// Handles remove of reference of GenericTextDocument, GenericTextViewModel object
        /// </summary>
        protected override void CloseDocument()
        {
            /// remove parent, so that it dosen't prevent garbage collection
            TextFileViewModel.TextChanged -= GenericTextViewModel_TextChanged;
            TextFileViewModel.ParentDocument = null;

            MainViewModel.Workspace.RemoveDocumentReference(this);
        }

        /// <summary>
        /// Gets reference to the Text Editor
        /// </summary>
        public override TextEditor GetTextEditor()
        {
            return textEditor;
        }

        public override void SaveDocument()
        {
            if (this.ParentProject != null)
            {
                // The project is notified before the file is written.
                this.ParentProject.ContentsChanged();
            }

            // The watcher is paused so this tab's own write is not taken as an outside change. If
            // SaveFileTo throws, IsChanged stays true and RestartWatcher is not reached.
            PauseWatcher();

            TextFileViewModel.SaveFileTo(TextFileViewModel.Path);
            IsChanged = false;

            RestartWatcher();
        }
    }
}
