/*
 * Shows a window whose glass frame is extended over its area, with a thickness of -1 on every
 * side, once its native window source is initialized.
 */
using System;
using System.Windows;
using Utilities;

namespace DALSAFEN.Windows.Misc
{
    /// <summary>
    /// Interaction logic for ShoutOutWindow.xaml
    /// </summary>
    public partial class ShoutOutWindow : Window
    {
        public ShoutOutWindow()
        {
            InitializeComponent();
        }

        private void Window_SourceInitialized_1(object sender, EventArgs e)
        {
            GlassHelper.ExtendGlassFrame(this, new Thickness(-1));
        }
    }
}
