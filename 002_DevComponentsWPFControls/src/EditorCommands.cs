/*
 * Declares three routed UI commands for beginning, committing and cancelling an edit, each
 * registered with AdvTabularControl as its owner type so command bindings can refer to them.
 */
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
    public static class EditorCommands
    {
        public static RoutedUICommand BeginEditCommand = new RoutedUICommand( "Begin Edit", "BeginEdit", typeof( AdvTabularControl ) );

        public static RoutedUICommand CommitEditCommand = new RoutedUICommand( "Commit Edit", "CommitEdit", typeof( AdvTabularControl ) );

        public static RoutedUICommand CancelEditCommand = new RoutedUICommand( "Cancel Edit", "CancelEdit", typeof( AdvTabularControl ) );
    }
}
