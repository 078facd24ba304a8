/*
 * Keeps two panes in step with the workspace: a tree built from the current M10 document's file
 * content, and a list of the current smali document's members. A workspace PropertyChanged handler
 * picks which file view model each pane follows. The window then listens to that file's
 * TextChanged event (M10) or to its SmaliFile property change (smali) and rebuilds the pane on
 * each. Rebuilds are posted to the dispatcher with the file captured at call time. Selecting a
 * tree element, or double-clicking an error or member, runs a jump command for it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevComponents.WpfDock;
using LogFramework;
using M10Structure2;
using M10Structure2.Contents;
using SmaliStructure2.Base;
using DALSAFEN.Logic.Commands.Documents.Smali;
using DALSAFEN.Logic.Commands.M10.Error;
using DALSAFEN.Logic.Commands.M10.Structure;
using DALSAFEN.Windows.Documents.M10;
using DALSAFEN.Windows.Documents.Smali;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.MainWindow.DockWindows
{
    /// <summary>
    /// Interaction logic for StructureDockWindow.xaml: the structure and errors of the current M10
    /// document and the members of the current smali document.
    /// </summary>
    public partial class StructureDockWindow : DockWindow
    {
        /// <summary>
        /// Hold the file view models whose events this window is subscribed to. They are swapped
        /// only in ShowM10Document and ShowSmaliDocument, so there is at most one subscription of
        /// each kind.
        /// </summary>
        private M10FileViewModel ShownM10File;
        private SmaliFileViewModel ShownSmaliFile;

        public StructureDockWindow()
        {
            InitializeComponent();
            MainViewModel.Instance.Workspace.PropertyChanged += Workspace_PropertyChanged;
        }

        private void Workspace_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentM10Document")
                ShowM10Document(MainViewModel.Instance.Workspace.CurrentM10Document);
            else if (e.PropertyName == "CurrentSmaliDocument")
                ShowSmaliDocument(MainViewModel.Instance.Workspace.CurrentSmaliDocument);
        }

        #region M10

        private void ShowM10Document(M10Document doc)
        {
            M10FileViewModel file = doc == null ? null : doc.M10FileViewModel;
            // The same file again, including null followed by null, keeps the subscription and the
            // tree, so repeated workspace notifications do not rebuild.
            if (file == ShownM10File) return;

            // The old file is unsubscribed first; otherwise edits in a document no longer shown
            // would still rebuild the tree.
            if (ShownM10File != null) ShownM10File.TextChanged -= LoadM10Structure;
            ShownM10File = file;
            if (ShownM10File != null) ShownM10File.TextChanged += LoadM10Structure;
            // A direct load shows the new file, or clears the tree for null, without waiting for
            // its first text change.
            LoadM10Structure();
        }

        /// <summary>
        /// The file view model gets the text only while it has no syntax errors, so the tree
        /// follows the last valid state.
        /// </summary>
        private void LoadM10Structure()
        {
            // The file is captured now, so the posted rebuild uses it even if ShownM10File changes
            // before the rebuild runs.
            M10FileViewModel file = ShownM10File;
            Dispatcher.BeginInvoke((Action) (() =>
            {
                if (file == null)
                {
                    m10Tree.DataContext = null;
                    return;
                }

                var m10File = new M10File();
                try
                {
                    m10File.LoadFromXmlData(file.FileContent);
                }
                catch (Exception ex)
                {
                    // A failed load is only logged at debug level; the tree still receives the
                    // M10File in whatever state the failed load left it.
                    Logger.LogDebug("Can't read M10 structure of " + file.Path + ": " + ex.Message);
                }
                m10Tree.DataContext = m10File;
            }));
        }

        private void M10Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selections of nodes that are not an FxElement, or a cleared selection, trigger no
            // jump.
            var element = e.NewValue as FxElement;
            if (element != null)
                JumpToSelectedM10ObjectCommand.Instance.Execute(element);
        }

        private void M10Errors_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (m10Errors.SelectedItem != null)
                JumpToM10ErrorCommand.Instance.Execute(m10Errors.SelectedItem);
        }

        #endregion

        #region Smali

        private void ShowSmaliDocument(SmaliDocument doc)
        {
            SmaliFileViewModel file = doc == null ? null : doc.SmaliFileViewModel;
            // The same early return as for M10 keeps repeated notifications from resubscribing or
            // reloading.
            if (file == ShownSmaliFile) return;

            if (ShownSmaliFile != null) ShownSmaliFile.PropertyChanged -= SmaliFile_PropertyChanged;
            ShownSmaliFile = file;
            if (ShownSmaliFile != null) ShownSmaliFile.PropertyChanged += SmaliFile_PropertyChanged;
            LoadSmaliMembers();
        }

        private void SmaliFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a new SmaliFile object on the view model rebuilds the list; other property
            // changes are ignored.
            if (e.PropertyName == "SmaliFile")
                LoadSmaliMembers();
        }

        private void LoadSmaliMembers()
        {
            SmaliFileViewModel file = ShownSmaliFile;
            Dispatcher.BeginInvoke((Action) (() =>
            {
                // A shown file whose SmaliFile is still null clears the list, just as having no
                // file does.
                if (file == null || file.SmaliFile == null)
                {
                    smaliMembers.ItemsSource = null;
                    return;
                }
                // Fields are listed before methods. ToList takes a snapshot, so the list changes
                // only on the next rebuild.
                smaliMembers.ItemsSource = file.SmaliFile.SmaliFields.Concat(file.SmaliFile.SmaliMethods).ToList();
            }));
        }

        private void SmaliMembers_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var element = smaliMembers.SelectedItem as SmaliBaseElement;
            if (element != null)
                JumpToSmaliLineCommand.Instance.Execute(element);
        }

        #endregion
    }
}
