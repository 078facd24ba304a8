using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmaliStructure2.SmaliHelp;

namespace DALSAFEN.Windows.SmaliHelp
{
    /// <summary>
    /// Lists the opcodes that have help and shows the help of the selected one.
    /// </summary>
    public partial class SmaliHelpWindow : Window
    {
        public SmaliHelpWindow()
        {
            InitializeComponent();
            opcodeList.ItemsSource = SmaliHelpResources.Names.ToList();
        }

        private void opcodeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var name = opcodeList.SelectedItem as string;
            helpViewer.Document = name == null ? null : SmaliHelpResources.GetHelpResource(name).ToolTipDocument;
        }
    }
}
