using DevComponents.WpfRibbon;
using System.Windows;

namespace DALSAFEN.Windows.MainWindow.Backstage
{
    /// <summary>
    /// Interaction logic for RecentTab.xaml
    /// </summary>
    public partial class RecentTab : BackstageTab
    {
        /// <summary>
        /// Holds no logic of its own; everything on this page comes from the XAML.
        /// </summary>
        public RecentTab()
        {
            InitializeComponent();
        }
    }
}
