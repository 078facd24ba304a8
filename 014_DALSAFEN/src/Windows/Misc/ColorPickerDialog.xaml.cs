/*
 * A modal WPF window that keeps an initial and a selected color as dependency properties, both set
 * from the constructor argument. The OK and Cancel handlers set DialogResult and close, so a
 * caller of ShowDialog gets true or false and reads SelectedColor afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DALSAFEN.Windows.Misc
{
    /// <summary>
    /// Interaction logic for ColorPickerDialog.xaml
    /// </summary>
    public partial class ColorPickerDialog : Window
    {
        public ColorPickerDialog(System.Windows.Media.Color initialColor)
        {
            InitializeComponent();
            this.InitialColor = initialColor;
            // Starting SelectedColor equal to the initial color means pressing OK without a change
            // returns the original color.
            this.SelectedColor = initialColor;
        }

        #region Public Properties

        /// <summary>
        /// Gets/Sets initial color.
        /// </summary>
        public System.Windows.Media.Color InitialColor
        {
            get { return (Color)GetValue(InitialColorProperty); }
            set { SetValue(InitialColorProperty, value); }
        }

        /// <summary>
        /// Gets/Sets selected color.
        /// </summary>
        public System.Windows.Media.Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        #endregion Public Properties

        #region Public Statics

        /// <summary>
        /// The registered default is a default Color struct, which the constructor always
        /// overwrites before the window is shown.
        /// </summary>
        public static readonly DependencyProperty InitialColorProperty =
            DependencyProperty.Register("InitialColor", typeof(System.Windows.Media.Color), typeof(ColorPickerDialog), new PropertyMetadata(new System.Windows.Media.Color() { }));

        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(System.Windows.Media.Color), typeof(ColorPickerDialog), new PropertyMetadata(new System.Windows.Media.Color() { }));

        #endregion Public Statics

        private void btnOkay_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult can only be set on a window opened with ShowDialog; elsewhere WPF
            // throws InvalidOperationException.
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // False lets the caller tell a cancel apart and ignore SelectedColor.
            DialogResult = false;
            Close();
        }
    }
}
