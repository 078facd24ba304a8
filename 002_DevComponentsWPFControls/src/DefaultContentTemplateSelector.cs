/*
 * Picks a data template for content. Null items and Visual items get none, primitives and strings
 * get DefaultTemplate, and any other item gets the template keyed by its runtime type.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    public class DefaultContentTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }

        public override DataTemplate SelectTemplate( object item, DependencyObject container )
        {
            if ( item == null || item is Visual )
                return null;

            var found = this.DefaultTemplate;

            Type itemType = item.GetType();
            if ( !itemType.IsPrimitive && itemType != typeof( string ) )
            {
                FrameworkElement element = container as FrameworkElement;
                if ( element == null )
                {
                    element = container.GetVisualParent<FrameworkElement>( null, true );
                }

                // This replaces the default, so a non-primitive item whose type has no keyed
                // template reachable from the element yields null rather than DefaultTemplate.
                found = element.TryFindResource(new DataTemplateKey( item.GetType() )) as DataTemplate;
            }

            return found;
        }
    }
}
