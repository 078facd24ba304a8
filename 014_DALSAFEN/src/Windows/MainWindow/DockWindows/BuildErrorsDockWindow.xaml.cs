using DevComponents.WpfDock;

namespace DALSAFEN.Windows.MainWindow.DockWindows
{
    /// <summary>
    /// Interaction logic for BuildErrorsDockWindow.xaml: the errors of the last build.
    /// </summary>
    public partial class BuildErrorsDockWindow : DockWindow
    {
        public BuildErrorsDockWindow()
        {
            InitializeComponent();
        }
    }
}
