/*
 * Code-behind of the solution explorer dock window. A double-click on a file in the solution tree
 * opens it through OpenSolutionFileCommand.
 */
using System.Windows.Input;
using DevComponents.WpfDock;
using DALSAFEN.Logic.Commands.TenSolution.TenProject.FileFolder;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;

namespace DALSAFEN.Windows.MainWindow.DockWindows.SolutionExplorer
{
    /// <summary>
    /// Interaction logic for SolutionExplorerDockWindow.xaml
    /// </summary>
    public partial class SolutionExplorerDockWindow : DockWindow
    {
        public SolutionExplorerDockWindow()
        {
            InitializeComponent();
        }

        private void SolutionTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var file = solutionTree.SelectedItem as FileViewModel;
            // With no selection, or a selected item that is not a FileViewModel, the handler
            // returns and leaves the event unhandled.
            if (file == null) return;

            OpenSolutionFileCommand.Instance.Execute(file);
            // Marking the event handled stops further processing of the double-click after the
            // file is opened.
            e.Handled = true;
        }
    }
}
