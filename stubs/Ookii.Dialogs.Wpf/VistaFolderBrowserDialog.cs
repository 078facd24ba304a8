// Stand-in for Ookii.Dialogs.Wpf's VistaFolderBrowserDialog, which no registry here serves: it wraps the
// folder picker of Windows Forms. Called members only.
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; }
        public string SelectedPath { get; set; }

        /// <summary>
        /// Shows the folder picker; true when a folder was chosen, which is then in SelectedPath.
        /// </summary>
        public bool? ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { Description = Description, SelectedPath = SelectedPath })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
