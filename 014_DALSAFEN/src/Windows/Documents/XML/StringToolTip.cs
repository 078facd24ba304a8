/*
 * Shows plain text in a SuperToolTip, wrapped at a maximum width of 500 device-independent units.
 * Text is write-only, and each assignment replaces the shown text.
 */
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using DALSAFEN.Windows.Misc;

namespace DALSAFEN.Windows.Documents.XML
{
    public class StringToolTip : SuperToolTip
    {
        private readonly TextBlock TextBlock;
        public StringToolTip()
        {
            this.TextBlock = new TextBlock();
            this.TextBlock.TextWrapping = TextWrapping.Wrap;
            this.TextBlock.MaxWidth = 500;
            this.Content = this.TextBlock;
        }
        public string Text
        {
            set
            {
                SetText(value);
            }
        }
        private void SetText(string text)
        {
            this.TextBlock.Text = text;
        }
    }
}
