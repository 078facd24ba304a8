using System.Windows;

namespace DALSAFEN
{
    /// <summary>
    /// Interaction logic for App.xaml. The main window (StartupUri) does the start-up work in its
    /// constructor.
    /// </summary>
    public partial class App : Application
    {
    }
}
