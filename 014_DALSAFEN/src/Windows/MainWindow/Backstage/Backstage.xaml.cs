using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Media;

namespace DALSAFEN.Windows.MainWindow.Backstage
{
    /// <summary>
    /// Interaction logic for Backstage.xaml: the page behind the ribbon's application button.
    /// </summary>
    public partial class Backstage : UserControl
    {
        public Backstage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens or closes the application menu that shows the backstage.
        /// </summary>
        public bool IsPopupOpen
        {
            get
            {
                RibbonApplicationMenu menu = FindMenu();
                return menu != null && menu.IsDropDownOpen;
            }
            set
            {
                RibbonApplicationMenu menu = FindMenu();
                if (menu != null)
                    menu.IsDropDownOpen = value;
            }
        }

        private RibbonApplicationMenu FindMenu()
        {
            DependencyObject current = this;
            while (current != null && !(current is RibbonApplicationMenu))
            {
                current = LogicalTreeHelper.GetParent(current) ?? (current is Visual ? VisualTreeHelper.GetParent(current) : null);
            }
            return current as RibbonApplicationMenu;
        }
    }
}
