// Stand-in for the DotNetBar for WPF editors library (not served by any registry here): the tab
// control and its tabs, on WPF's own TabControl.
using System.Windows.Controls;

namespace DevComponents.WpfEditors
{
    public class SuperTabControl : TabControl
    {
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is SuperTabItem; }
        protected override System.Windows.DependencyObject GetContainerForItemOverride() { return new SuperTabItem(); }
    }

    public class SuperTabItem : TabItem
    {
    }
}
