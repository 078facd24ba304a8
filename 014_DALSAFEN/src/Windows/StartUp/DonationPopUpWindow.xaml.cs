using System.Windows;

namespace DALSAFEN.Windows.StartUp
{
    /// <summary>
    /// The prompt the licence check shows when no valid licence is found.
    /// </summary>
    public partial class DonationPopUpWindow : Window
    {
        public DonationPopUpWindow()
        {
            InitializeComponent();
        }
    }
}
