using System.Windows;
using System.Linq.Expressions;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// PropertyGridVisualStyleDictionary is a ResourceDictionary containing templates which can be overridden.
    /// </summary>
    public class PropertyGridVisualStyleDictionary : ResourceDictionary
    {
    }
}
