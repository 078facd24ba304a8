/*
 * Shows a PNG file from a project as a document, backed by a file view model it receives along
 * with the main view model and the owning project. The constructor links the file view model back
 * to this document, passes its path to InitializeWatcher, builds the XAML controls and then calls
 * DataLoaded. Reloading and closing work through that file view model, and two buttons set the
 * image grid's background.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Windows.Documents.Base;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.Png
{
    /// <summary>
    ///     Interaction logic for PngDocument.xaml
    /// </summary>
    public partial class PngDocument : BaseDocument
    {
        private MainViewModel MainViewModel { get; set; }
        public PngFileViewModel PngFileViewModel { get; private set; }

        public PngDocument(MainViewModel mainViewModel, PngFileViewModel pngFileViewModel, TenProjectViewModel parentProject)
        {
            MainViewModel = mainViewModel;
            ParentProject = parentProject;
            PngFileViewModel = pngFileViewModel;
            // The file view model points back at this document until CloseDocument sets this to
            // null.
            PngFileViewModel.ParentDocument = this;
            InitializeWatcher(PngFileViewModel.Path);
            InitializeComponent();
            DataLoaded();
        }

        public override string GetDocumentName()
        {
            return PngFileViewModel.Name;
        }

        public override string GetDocumentPath()
        {
            return PngFileViewModel.Path;
        }

        public override async void ReloadContent()
        {
            await Task.Run((() =>
            {
                // The path is kept in temp so that, after being set to null, Path ends on its
                // original value.
                var temp = (string) PngFileViewModel.Path.Clone();
                PngFileViewModel.Path = null;
                PngFileViewModel.Path = temp;
            }));
            // The base reload runs only after the worker task has reset the path.
            base.ReloadContent();
        }

        protected override void CloseDocument()
        {
            PngFileViewModel.ParentDocument = null;
            MainViewModel.Workspace.RemoveDocumentReference(this);
        }

        public override void DisposeObject()
        {
            // Base disposal runs first, then the file view model is disposed.
            base.DisposeObject();
            PngFileViewModel.DisposeObject();
        }


        private void btnBlack_OnClick(object sender, RoutedEventArgs e)
        {
            // Together with btnWhite_Click, this sets the colour shown behind the image.
            imageGrid.Background = Brushes.Black;
        }

        private void btnWhite_Click(object sender, RoutedEventArgs e)
        {
            imageGrid.Background = Brushes.White;
        }
    }
}
