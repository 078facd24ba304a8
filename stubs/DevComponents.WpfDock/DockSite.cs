// Stand-in for the DotNetBar for WPF docking library (not served by any registry here): a dock
// site with split panels docked at its sides and a document group in the middle; dock windows are
// tabs of their groups. The site saves and restores its arrangement as a layout string. Floating,
// tearing off and dragging windows between groups are left out.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace DevComponents.WpfDock
{
    public enum eDockVisualStyle { VistaGlass, Office2010Blue, Office2010Silver, Office2010Black }

    public class CancelSourceRoutedEventArgs : RoutedEventArgs
    {
        public CancelSourceRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
        public bool Cancel { get; set; }
    }

    public delegate void CancelSourceRoutedEventHandler(object sender, CancelSourceRoutedEventArgs e);

    /// <summary>Holds split panels docked at its sides and its Content (a document group) in the middle.</summary>
    [ContentProperty("SplitPanels")]
    public class DockSite : Control
    {
        public static readonly DependencyProperty DockProperty = DependencyProperty.RegisterAttached("Dock", typeof(Dock), typeof(DockSite), new FrameworkPropertyMetadata(Dock.Left, (d, e) => DockPanel.SetDock((UIElement)d, (Dock)e.NewValue)));

        public static Dock GetDock(DependencyObject d) { return (Dock)d.GetValue(DockProperty); }
        public static void SetDock(DependencyObject d, Dock value) { d.SetValue(DockProperty, value); }

        readonly DockPanel root = new DockPanel { LastChildFill = true };
        readonly List<DockWindow> known = new List<DockWindow>();
        DockWindowGroup content;

        public DockSite()
        {
            AddVisualChild(root);
            AddLogicalChild(root);
            SplitPanels.CollectionChanged += (s, e) => Arrange();
        }

        public ObservableCollection<SplitPanel> SplitPanels { get; } = new ObservableCollection<SplitPanel>();

        public DockWindowGroup Content
        {
            get { return content; }
            set { content = value; Arrange(); }
        }

        public eDockVisualStyle VisualStyle { get; private set; }

        // Side panels first (with a splitter each), the content group last so it fills the middle.
        void Arrange()
        {
            root.Children.Clear();
            foreach (var panel in SplitPanels)
            {
                var dock = GetDock(panel);
                bool vertical = dock == Dock.Left || dock == Dock.Right;
                panel.Rows = vertical ? 0 : 1;
                panel.Columns = vertical ? 1 : 0;
                if (vertical && double.IsNaN(panel.Width)) panel.Width = 250;
                if (!vertical && double.IsNaN(panel.Height)) panel.Height = 200;
                DockPanel.SetDock(panel, dock);
                root.Children.Add(panel);
                var splitter = new SideSplitter(panel, dock);
                DockPanel.SetDock(splitter, dock);
                root.Children.Add(splitter);
            }
            if (content != null) root.Children.Add(content);
        }

        IEnumerable<DockWindowGroup> Groups
        {
            get
            {
                foreach (var p in SplitPanels)
                    foreach (var g in p.Children.OfType<DockWindowGroup>()) yield return g;
                if (content != null) yield return content;
            }
        }

        /// <summary>All dock windows of the site, closed ones included.</summary>
        public IEnumerable<DockWindow> GetDockWindows()
        {
            foreach (var w in Groups.SelectMany(g => g.Items.OfType<DockWindow>()))
                if (!known.Contains(w)) known.Add(w);
            // Closed documents and windows taken out of their group by other means are forgotten.
            known.RemoveAll(w => w.ParentGroup == null && (w.LastGroup == null || w.CanDockAsDocument));
            return known.ToList();
        }

        /// <summary>
        /// In this stub, the scheme is only stored in VisualStyle, which nothing here reads. The
        /// only visible change is to the site's own Background. The library's ChangeColorScheme
        /// restyles its dock controls in the chosen scheme. This overload clears Background back to
        /// its default.
        /// </summary>
        public void ChangeColorScheme(eDockVisualStyle style)
        {
            VisualStyle = style;
            ClearValue(BackgroundProperty);
        }

        public void ChangeColorScheme(eDockVisualStyle style, Color baseColor)
        {
            VisualStyle = style;
            // Background becomes a solid tint three quarters of the way from the base colour to
            // white. With integer division, a channel of 0 gives 0 + 255 * 3 / 4 = 191, and a
            // channel of 255 stays 255. Only the site itself is tinted, not its groups, tabs or
            // splitters.
            Background = new SolidColorBrush(Color.FromArgb(255, (byte)(baseColor.R + (255 - baseColor.R) * 3 / 4), (byte)(baseColor.G + (255 - baseColor.G) * 3 / 4), (byte)(baseColor.B + (255 - baseColor.B) * 3 / 4)));
        }

        /// <summary>
        /// The arrangement as XML: per side panel its size and groups, per group its windows (by Name)
        /// in tab order with their auto-hide and closed state, and the selected one. Setting it moves
        /// the named windows back; windows without a name (documents) stay where they are. A string
        /// that is not such a layout throws.
        /// </summary>
        public string Layout
        {
            get
            {
                var windows = GetDockWindows();
                var x = new XElement("DockLayout");
                var groups = Groups.ToList();
                foreach (var p in SplitPanels)
                    x.Add(new XElement("Panel", new XAttribute("Dock", GetDock(p)), new XAttribute("Width", Num(p.Width)), new XAttribute("Height", Num(p.Height)),
                        p.Children.OfType<DockWindowGroup>().Select(g => GroupElement(g, groups.IndexOf(g), windows))));
                if (content != null) x.Add(new XElement("Content", GroupElement(content, groups.IndexOf(content), windows)));
                return x.ToString(SaveOptions.DisableFormatting);
            }
            set
            {
                var x = XElement.Parse(value);
                if (x.Name != "DockLayout") throw new FormatException("Not a dock layout.");
                var windows = GetDockWindows().Where(w => !string.IsNullOrEmpty(w.Name)).ToDictionary(w => w.Name);
                var groups = Groups.ToList();
                var panels = x.Elements("Panel").ToList();
                for (int i = 0; i < panels.Count && i < SplitPanels.Count; i++)
                {
                    SplitPanels[i].Width = Parse((string)panels[i].Attribute("Width"));
                    SplitPanels[i].Height = Parse((string)panels[i].Attribute("Height"));
                }
                foreach (var g in x.Descendants("Group"))
                {
                    int index = (int)g.Attribute("Index");
                    if (index < 0 || index >= groups.Count) throw new FormatException("The layout names a group the site does not have.");
                    var group = groups[index];
                    foreach (var w in g.Elements("Window"))
                    {
                        DockWindow window;
                        if (!windows.TryGetValue((string)w.Attribute("Name"), out window)) continue;
                        window.MoveTo(group);
                        window.IsAutoHide = (bool)w.Attribute("AutoHide");
                        if ((bool)w.Attribute("Closed")) window.CloseWithoutEvent();
                    }
                    var selected = (string)g.Attribute("Selected");
                    DockWindow sel;
                    if (selected != null && windows.TryGetValue(selected, out sel) && group.Items.Contains(sel)) group.SelectedItem = sel;
                }
                foreach (var group in groups) { group.UpdateTabVisibility(); group.UpdateVisibility(); }
            }
        }

        static XElement GroupElement(DockWindowGroup g, int index, IEnumerable<DockWindow> windows)
        {
            var selected = g.SelectedItem as DockWindow;
            var e = new XElement("Group", new XAttribute("Index", index));
            if (selected != null && !string.IsNullOrEmpty(selected.Name)) e.Add(new XAttribute("Selected", selected.Name));
            // Open windows in tab order, then those closed while in this group.
            var members = g.Items.OfType<DockWindow>().Concat(windows.Where(w => w.IsClosed && w.LastGroup == g));
            foreach (var w in members.Where(w => !string.IsNullOrEmpty(w.Name)))
                e.Add(new XElement("Window", new XAttribute("Name", w.Name), new XAttribute("AutoHide", w.IsAutoHide), new XAttribute("Closed", w.IsClosed)));
            return e;
        }

        static string Num(double d) { return d.ToString("R", CultureInfo.InvariantCulture); }
        static double Parse(string s) { return s == null ? double.NaN : double.Parse(s, CultureInfo.InvariantCulture); }

        protected override System.Collections.IEnumerator LogicalChildren { get { yield return root; } }
        protected override int VisualChildrenCount { get { return 1; } }
        protected override Visual GetVisualChild(int index) { return root; }
        protected override Size MeasureOverride(Size constraint) { root.Measure(constraint); return root.DesiredSize; }
        protected override Size ArrangeOverride(Size arrangeBounds) { root.Arrange(new Rect(arrangeBounds)); return arrangeBounds; }

        /// <summary>Resizes a side panel by dragging.</summary>
        sealed class SideSplitter : Thumb
        {
            public SideSplitter(SplitPanel panel, Dock dock)
            {
                bool vertical = dock == Dock.Left || dock == Dock.Right;
                if (vertical) { Width = 4; Cursor = Cursors.SizeWE; } else { Height = 4; Cursor = Cursors.SizeNS; }
                var border = new FrameworkElementFactory(typeof(Border));
                border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
                Template = new ControlTemplate(typeof(Thumb)) { VisualTree = border };
                DragDelta += (s, e) =>
                {
                    double sign = dock == Dock.Left || dock == Dock.Top ? 1 : -1;
                    if (vertical) panel.Width = Math.Max(40, panel.ActualWidth + sign * e.HorizontalChange);
                    else panel.Height = Math.Max(40, panel.ActualHeight + sign * e.VerticalChange);
                };
            }
        }
    }

    /// <summary>A side panel of the dock site; its groups share it evenly.</summary>
    public class SplitPanel : UniformGrid
    {
    }

    /// <summary>Shows its dock windows as tabs headed by their Header.</summary>
    public class DockWindowGroup : TabControl
    {
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is TabItem; }

        /// <summary>Hidden while it shows no window; a side panel is hidden while all its groups are.</summary>
        public void UpdateVisibility()
        {
            Visibility = Items.OfType<UIElement>().Any(i => i.Visibility == Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;
            var panel = Parent as SplitPanel;
            if (panel != null)
                panel.Visibility = panel.Children.OfType<UIElement>().Any(g => g.Visibility == Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Auto-hidden windows lose their tab; the selection moves to a shown one.</summary>
        public void UpdateTabVisibility()
        {
            foreach (var w in Items.OfType<DockWindow>()) w.Visibility = w.IsAutoHide && !w.AutoHideOpen ? Visibility.Collapsed : Visibility.Visible;
            var selected = SelectedItem as UIElement;
            if (selected == null || selected.Visibility != Visibility.Visible)
                SelectedItem = Items.OfType<UIElement>().FirstOrDefault(i => i.Visibility == Visibility.Visible);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var w = SelectedItem as DockWindow;
            if (w != null && e.AddedItems.Contains(w)) w.Activate();
        }
    }

    /// <summary>A window of the dock site: a tab of its group.</summary>
    public class DockWindow : TabItem
    {
        public static readonly RoutedEvent ActivatedEvent = EventManager.RegisterRoutedEvent("Activated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DockWindow));
        public static readonly RoutedEvent DeactivatedEvent = EventManager.RegisterRoutedEvent("Deactivated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DockWindow));
        public static readonly RoutedEvent ClosingEvent = EventManager.RegisterRoutedEvent("Closing", RoutingStrategy.Bubble, typeof(CancelSourceRoutedEventHandler), typeof(DockWindow));

        static DockWindow active;
        bool isAutoHide, autoHideOpen;

        public event RoutedEventHandler Activated { add { AddHandler(ActivatedEvent, value); } remove { RemoveHandler(ActivatedEvent, value); } }
        public event RoutedEventHandler Deactivated { add { AddHandler(DeactivatedEvent, value); } remove { RemoveHandler(DeactivatedEvent, value); } }
        public event CancelSourceRoutedEventHandler Closing { add { AddHandler(ClosingEvent, value); } remove { RemoveHandler(ClosingEvent, value); } }

        public bool CanAutoHide { get; set; } = true;
        public bool CanClose { get; set; } = true;
        /// <summary>
        /// This stub stores CanFloat, CanTearOff and the four CanDock flags, but nothing in it
        /// reads them, because it has no floating or dragging. The library uses them to limit what
        /// the user may do with the window.
        /// </summary>
        public bool CanFloat { get; set; } = true;
        public bool CanTearOff { get; set; } = true;
        public bool CanDockBottom { get; set; } = true;
        public bool CanDockLeft { get; set; } = true;
        public bool CanDockRight { get; set; } = true;
        public bool CanDockTop { get; set; } = true;
        public bool CanDockAsDocument { get; set; }

        /// <summary>An auto-hidden window keeps its place but shows its tab only while AutoHideOpen.</summary>
        public bool IsAutoHide
        {
            get { return isAutoHide; }
            set { if (value && !CanAutoHide) return; isAutoHide = value; if (!value) autoHideOpen = false; Refresh(); }
        }

        public bool AutoHideOpen
        {
            get { return autoHideOpen; }
            set { autoHideOpen = value; Refresh(); }
        }

        public DockWindowGroup ParentGroup { get { return ItemsControl.ItemsControlFromItemContainer(this) as DockWindowGroup; } }
        internal DockWindowGroup LastGroup { get; private set; }
        public bool IsClosed { get { return ParentGroup == null && LastGroup != null; } }

        void Refresh()
        {
            var g = ParentGroup;
            if (g == null) return;
            g.UpdateTabVisibility();
            g.UpdateVisibility();
        }

        /// <summary>Shows the window again in the group it was closed from.</summary>
        public void Open()
        {
            if (ParentGroup == null && LastGroup != null) MoveTo(LastGroup);
            var g = ParentGroup;
            if (g == null) return;
            g.UpdateTabVisibility();
            g.UpdateVisibility();
            IsSelected = true;
        }

        /// <summary>Raises Closing and, unless cancelled, takes the window out of its group.</summary>
        public void Close()
        {
            if (ParentGroup == null) return;
            var e = new CancelSourceRoutedEventArgs(ClosingEvent, this);
            RaiseEvent(e);
            if (e.Cancel) return;
            CloseWithoutEvent();
        }

        internal void CloseWithoutEvent()
        {
            var g = ParentGroup;
            if (g == null) return;
            LastGroup = g;
            g.Items.Remove(this);
            g.UpdateTabVisibility();
            g.UpdateVisibility();
            if (this == active) Deactivate();
        }

        internal void MoveTo(DockWindowGroup group)
        {
            var g = ParentGroup;
            if (g == group) return;
            if (g != null) g.Items.Remove(this);
            group.Items.Add(this);
            LastGroup = group;
        }

        public void FocusContent()
        {
            IsSelected = true;
            var element = Content as UIElement;
            if (element == null || !element.Focus()) MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        internal void Activate()
        {
            if (active == this) return;
            var previous = active;
            active = this;
            if (previous != null) previous.RaiseEvent(new RoutedEventArgs(DeactivatedEvent, previous));
            RaiseEvent(new RoutedEventArgs(ActivatedEvent, this));
        }

        void Deactivate()
        {
            active = null;
            RaiseEvent(new RoutedEventArgs(DeactivatedEvent, this));
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if ((bool)e.NewValue) Activate();
        }
    }
}
