/*
 * Builds a property grid style resource dictionary, optionally merging a shared style dictionary
 * before loading its XAML-defined resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DevComponents.WPF.Controls
{
    public partial class PropertyGridVS2010Style : PropertyGridVisualStyleDictionary
    {
        public PropertyGridVS2010Style(bool mergeCommon)
        {
            // When mergeCommon is false, only the resources loaded by InitializeComponent are
            // present.
            if(mergeCommon)
                this.MergedDictionaries.Add(new VisualStylesDictionary());
            this.InitializeComponent();
        }
    }
}
