using DevComponents.WpfDock;

namespace DALSAFEN.Windows.MainWindow.DockWindows
{
    /// <summary>
    /// Interaction logic for RegistersDockWindow.xaml: the registers where the debugger stopped.
    /// </summary>
    public partial class RegistersDockWindow : DockWindow
    {
        public RegistersDockWindow()
        {
            InitializeComponent();
        }
    }
}
