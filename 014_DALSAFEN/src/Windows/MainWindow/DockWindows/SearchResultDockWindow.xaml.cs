/*
 * Code-behind of the dock window for search-in-files results. A double-click on a single match in
 * the result tree opens it through OpenSearchResultCommand.
 */
using System.Windows.Input;
using DevComponents.WpfDock;
using DALSAFEN.Logic.Commands.SearchResults;
using DALSAFEN.Windows.FindReplace;

namespace DALSAFEN.Windows.MainWindow.DockWindows
{
    /// <summary>
    /// Interaction logic for SearchResultDockWindow.xaml: the results of the searches in files.
    /// </summary>
    public partial class SearchResultDockWindow : DockWindow
    {
        public SearchResultDockWindow()
        {
            InitializeComponent();
        }

        private void ResultTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var entry = resultTree.SelectedItem as SearchResultEntryViewModel;
            // With no selection, or a selected node that is not a SearchResultEntryViewModel, such
            // as a file node, the click is left unhandled.
            if (entry == null) return;

            OpenSearchResultCommand.Instance.Execute(entry);
            // Marking the event handled stops it travelling further once the result is opened.
            e.Handled = true;
        }
    }
}
