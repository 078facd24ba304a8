using DevComponents.WpfDock;

namespace DALSAFEN.Windows.MainWindow.DockWindows
{
    /// <summary>
    /// Interaction logic for TaskDockWindow.xaml: the running and finished tasks of the
    /// TaskManager.
    /// </summary>
    public partial class TaskDockWindow : DockWindow
    {
        public TaskDockWindow()
        {
            InitializeComponent();
        }
    }
}
