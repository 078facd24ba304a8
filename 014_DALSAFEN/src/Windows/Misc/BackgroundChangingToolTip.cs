using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevComponents.WpfRibbon;

namespace DALSAFEN.Windows.Misc
{
    /// <summary>
    /// A very simple tooltip that allows changing the ToolTip's Background binding the keyboard
    /// </summary>
    public class BackgroundChangingToolTip : SuperToolTip
    {
        /// <summary>
        /// Single constructor
        /// </summary>
        public BackgroundChangingToolTip()
        {
            Opened += BackgroundChangingToolTip_Opened;
        }

        /// <summary>
        /// Picks a black background while a Ctrl key is held, white otherwise
        /// </summary>
        private void BackgroundChangingToolTip_Opened(object sender, RoutedEventArgs e)
        {
            // Chosen once per opening; pressing or releasing Ctrl while the tooltip is shown has
            // no effect until it opens again.
            Background = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ? Brushes.Black : Brushes.White;
        }
    }
}
