// Stand-in for the DotNetBar for WPF ribbon library (not served by any registry here), built on
// the ribbon of the .NET Framework (System.Windows.Controls.Ribbon): the ribbon window, the ribbon
// with its application button and context groups, backstage pages and the super tooltip.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DevComponents.WpfRibbon
{
    public enum eRibbonVisualStyle { VistaGlass, Office2010Blue, Office2010Silver, Office2010Black }

    public class RibbonWindow : System.Windows.Controls.Ribbon.RibbonWindow
    {
    }

    public class Ribbon : System.Windows.Controls.Ribbon.Ribbon
    {
        object applicationButton;

        /// <summary>The content behind the application button, shown in the application menu.</summary>
        public object ApplicationButton
        {
            get { return applicationButton; }
            set
            {
                applicationButton = value;
                var menu = new System.Windows.Controls.Ribbon.RibbonApplicationMenu();
                if (value != null) menu.Items.Add(value);
                ApplicationMenu = menu;
            }
        }

        public Collection<System.Windows.Controls.Ribbon.RibbonContextualTabGroup> ContextGroups
        {
            get { return ContextualTabGroups; }
        }

        public eRibbonVisualStyle VisualStyle { get; private set; }

        public void ChangeColorScheme(eRibbonVisualStyle style)
        {
            VisualStyle = style;
            ClearValue(BackgroundProperty);
        }

        /// <summary>Tints the ribbon with the base colour.</summary>
        public void ChangeColorScheme(eRibbonVisualStyle style, Color baseColor)
        {
            VisualStyle = style;
            // In this stub, the scheme is only stored in VisualStyle, and the base colour only
            // paints the ribbon Background. It uses a top-to-bottom gradient from a tint two
            // thirds of the way to white (a channel of 0 gives 170) down to the base colour. The
            // library restyles the whole ribbon.
            Background = new LinearGradientBrush(Color.FromArgb(255, Lighten(baseColor.R), Lighten(baseColor.G), Lighten(baseColor.B)), baseColor, 90);
        }

        static byte Lighten(byte c) { return (byte)(c + (255 - c) * 2 / 3); }
    }

    public class ContextGroup : System.Windows.Controls.Ribbon.RibbonContextualTabGroup
    {
    }

    /// <summary>A page of the backstage: a header and its content.</summary>
    public class BackstageTab : HeaderedContentControl
    {
    }

    /// <summary>A tooltip with a header above and a footer below its content.</summary>
    public class SuperToolTip : ToolTip
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(SuperToolTip), new PropertyMetadata(null));
        public static readonly DependencyProperty FooterProperty = DependencyProperty.Register("Footer", typeof(object), typeof(SuperToolTip), new PropertyMetadata(null));

        static readonly ControlTemplate template = CreateTemplate();

        public SuperToolTip()
        {
            Template = template;
        }

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        public object Footer { get { return GetValue(FooterProperty); } set { SetValue(FooterProperty, value); } }

        static ControlTemplate CreateTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.SetValue(Border.PaddingProperty, new Thickness(6));
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            border.AppendChild(panel);
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            header.SetValue(TextElement.FontWeightProperty, FontWeights.Bold);
            header.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 0, 4));
            panel.AppendChild(header);
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));
            panel.AppendChild(content);
            var footer = new FrameworkElementFactory(typeof(ContentPresenter));
            footer.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(FooterProperty));
            footer.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 4, 0, 0));
            footer.SetValue(TextElement.FontStyleProperty, FontStyles.Italic);
            panel.AppendChild(footer);
            return new ControlTemplate(typeof(SuperToolTip)) { VisualTree = border };
        }
    }
}
