/*
 * Find and replace window. Searches inside the editor go to the FindReplaceMgr passed in, which is
 * also the binding DataContext. The in-files buttons read the directory, file filter and option
 * boxes straight from the controls and hand them to FindInFiles. Escape closes the window, and the
 * glass frame is extended once the native window exists.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using DALSAFEN.Windows.MainWindow.ViewModel;
using Utilities;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.Forms.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace DALSAFEN.Windows.FindReplace
{
    public partial class FindReplaceDialog : Window
    {
        #region Variables
        /// <summary>
        /// The same object as DataContext, kept so the click handlers act on the instance the XAML
        /// is bound to.
        /// </summary>
        readonly FindReplaceMgr TheVM;

        #endregion

        public MainViewModel MainViewModel { get; private set; }

        #region Constructor
        public FindReplaceDialog(FindReplaceMgr theVM)
        {
            // Taken from the shared Instance before InitializeComponent, so it is already set when
            // the XAML bindings first read it.
            MainViewModel = MainViewModel.Instance;
            InitializeComponent();
            // Set after InitializeComponent, so the bindings built by the XAML resolve against the
            // manager.
            DataContext = TheVM = theVM;
        }
        #endregion

        #region Events
        private void FindNextClick(object sender, RoutedEventArgs e)
        {
            TheVM.FindNext(false);
        }

        private void ReplaceClick(object sender, RoutedEventArgs e)
        {
            TheVM.Replace();
        }

        private void ReplaceAllClick(object sender, RoutedEventArgs e)
        {
            TheVM.ReplaceAll(true);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // SourceInitialized is the first point where the window has a native handle, which the
            // frame extension works on.
            GlassHelper.ExtendGlassFrame(this, new Thickness(-1));
        }

        private void FindAllInFilesClick(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so a box that is unset or indeterminate counts as
            // false. For example, null gives HasValue false and the option is off.
            FindInFiles.Find(TheVM.TextToFind, cbxSearchDir.Text, tbxFileFilter.Text, 
                chkRegexInFiles.IsChecked.HasValue && chkRegexInFiles.IsChecked.Value, 
                chkCaseSensitiveInFiles.IsChecked.HasValue && chkCaseSensitiveInFiles.IsChecked.Value,
                chkWholeWordInFiles.IsChecked.HasValue && chkWholeWordInFiles.IsChecked.Value,
                chkWildcardsInFiles.IsChecked.HasValue && chkWildcardsInFiles.IsChecked.Value,
                rbtnAllDirs.IsChecked.HasValue && rbtnAllDirs.IsChecked.Value);
        }

        private void ReplaceAllInFilesClick(object sender, RoutedEventArgs e)
        {
            // Uses the same option mapping as FindAllInFilesClick, plus the replacement text taken
            // from the manager.
            FindInFiles.Replace(TheVM.TextToFind, TheVM.ReplacementText, cbxSearchDir.Text, tbxFileFilter.Text,
                chkRegexInFiles.IsChecked.HasValue && chkRegexInFiles.IsChecked.Value,
                chkCaseSensitiveInFiles.IsChecked.HasValue && chkCaseSensitiveInFiles.IsChecked.Value,
                chkWholeWordInFiles.IsChecked.HasValue && chkWholeWordInFiles.IsChecked.Value,
                chkWildcardsInFiles.IsChecked.HasValue && chkWildcardsInFiles.IsChecked.Value,
                rbtnAllDirs.IsChecked.HasValue && rbtnAllDirs.IsChecked.Value);
        }

        private void btnChooseSearchDir_Click(object sender, RoutedEventArgs e)
        {
            // If the typed text is not an existing directory, the folder browser gets an empty
            // start path instead of a missing folder.
            string startingPath = Directory.Exists(cbxSearchDir.Text) ? cbxSearchDir.Text : "";
            var res = FileSystem.ShowFolderBrowserDialog("", startingPath);
            // The text changes only when the dialog reports success; cancelling keeps the previous
            // directory.
            if (res.Result)
                cbxSearchDir.Text = res.Path;
        }

        /// <summary>
        /// Selecting all on focus lets new typing replace the previous search term in one step.
        /// </summary>
        private void txtFind_GotFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }

        #endregion
    }
}
