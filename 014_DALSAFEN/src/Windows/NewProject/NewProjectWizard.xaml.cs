/*
 * Shows the new-project wizard defined in its markup. The project type, smali and import pages
 * raise commit events into handlers here that take no action, so committing a page only follows
 * the wizard control's own flow.
 */
using System.Windows;
using AvalonWizard;

namespace DALSAFEN.Windows.NewProject
{
    /// <summary>
    /// Interaction logic for NewProjectWizard.xaml
    /// </summary>
    public partial class NewProjectWizard : Window
    {
        public NewProjectWizard()
        {
            InitializeComponent();
        }

        private void PageProjectType_OnCommit(object sender, WizardPageConfirmEventArgs e)
        {
        }

        private void PageSmali_OnCommit(object sender, WizardPageConfirmEventArgs e)
        {
        }

        private void PageImport_OnCommit(object sender, WizardPageConfirmEventArgs e)
        {
        }
    }
}
