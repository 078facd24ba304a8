/*
 * A modal dialog lets the user pick one project preset from a sorted list and hands it back, or
 * null if the user cancels. RequestPresetFromUser builds the window, blocks on ShowDialog, and
 * then reads SelectedPreset. The cancel button clears the selection before closing. OK and
 * double-click close the window with the selection kept. Both properties raise PropertyChanged so
 * the list bindings follow changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Utilities;
using DALSAFEN.Logic.TenSolution.TenProject.Presets;

namespace DALSAFEN.Windows.Misc
{
    /// <summary>
    /// Interaction logic for ProjectPresetSelectionWindow.xaml
    /// </summary>
    public partial class ProjectPresetSelectionWindow : Window, INotifyPropertyChanged
    {
        private ThreadSafeObservableCollection<TenProjectPresetViewModel> _Presets;
        private TenProjectPresetViewModel _SelectedPreset;

        public ThreadSafeObservableCollection<TenProjectPresetViewModel> Presets
        {
            get { return _Presets; }
            set
            {
                _Presets = value;
                OnPropertyChanged();
            }
        }
        public TenProjectPresetViewModel SelectedPreset
        {
            get { return _SelectedPreset; }
            set
            {
                _SelectedPreset = value;
                OnPropertyChanged();
            }
        }

        public static TenProjectPresetViewModel RequestPresetFromUser(IEnumerable<TenProjectPresetViewModel> possiblePresets)
        {
            // The presets are copied and sorted in the constructor, so the caller's sequence is
            // enumerated once here.
            var window = new ProjectPresetSelectionWindow(possiblePresets);
            window.ShowDialog();
            // This is read only after the dialog closes. It is null after cancel; any other way of
            // closing leaves the current selection unchanged.
            return window.SelectedPreset;
        }

        public ProjectPresetSelectionWindow(IEnumerable<TenProjectPresetViewModel> possiblePresets)
        {
            Presets = new ThreadSafeObservableCollection<TenProjectPresetViewModel>();
            foreach (var pre in possiblePresets.OrderBy(p => p.ProjectType).ThenBy(p => p.PresetName))
            {
                Presets.Add(pre);
            }
            InitializeComponent();
            // This preselects the first preset by ProjectType, then PresetName. With no presets,
            // First throws InvalidOperationException, so callers must pass at least one.
            SelectedPreset = Presets.First();
        }

        #region Events
        private void lblPresetItem_OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click closes the dialog only when something is selected, so it never
            // returns null the way cancel does.
            if (SelectedPreset == null)
                return;

            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            SelectedPreset = null;
            Close();
        }

        private void btnOkay_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region Event Definitions 

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local first so that an unsubscribe between the null check
            // and the call cannot leave it null.
            var handler = this.PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
