namespace DevComponents.WPF.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Linq;

    // A tree node that is both a row, with header or cells, and a host of child nodes. The visual
    // state groups and parts listed here are what templates can provide.
    [TemplateVisualState(GroupName = "CheckedStates", Name = "Unchecked")]
    [TemplateVisualState(GroupName = "SelectionBoxStates", Name = "FullSelectionBox")]
    [TemplateVisualState(GroupName = "SelectionBoxStates", Name = "ContainedSelectionBox")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "CellSelectedInactive")]
    [TemplateVisualState(GroupName = "ColumnStates", Name = "HasColumns")]
    [TemplateVisualState(GroupName = "ColumnStates", Name = "NoColumns")]
    [ContentProperty("Items")]
    [TemplatePart(Name = "HighlightBorder", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "SelectionBorder", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "Editor", Type = typeof(EditingContentControl))]
    [TemplatePart(Name = "CellPanel", Type = typeof(AdvTreeCellPanel))]
    [TemplatePart(Name = "ItemsHost", Type = typeof(ItemsPresenter))]
    [TemplatePart(Name = "Image", Type = typeof(Image))]
    [TemplatePart(Name = "CheckBox", Type = typeof(CheckBox))]
    [TemplatePart(Name = "Expander", Type = typeof(ToggleButton))]
    [TemplateVisualState(GroupName = "HasCellsStates", Name = "HasCells")]
    [TemplateVisualState(GroupName = "HasCellsStates", Name = "NoCells")]
    [TemplateVisualState(GroupName = "HasItemsStates", Name = "HasItems")]
    [TemplateVisualState(GroupName = "HasItemsStates", Name = "NoItems")]
    [TemplateVisualState(GroupName = "FocusStates", Name = "Focused")]
    [TemplateVisualState(GroupName = "FocusStates", Name = "Unfocused")]
    [TemplateVisualState(GroupName = "CheckedStates", Name = "Checked")]
    [TemplateVisualState(GroupName = "CheckedStates", Name = "Indeterminant")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "MouseOver")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Disabled")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "Selected")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "CellSelectedWithin")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "SelectedInactive")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "Unselected")]
    [TemplateVisualState(GroupName = "SelectionBoxStates", Name = "NoSelectionBox")]
    [TemplateVisualState(GroupName = "SelectionBoxStates", Name = "CellSelect")]
    [TemplateVisualState(GroupName = "HighlightStates", Name = "NotHighlighted")]
    [TemplateVisualState(GroupName = "HighlightStates", Name = "IsHighlighted")]
    [TemplateVisualState(GroupName = "ExpandedStates", Name = "Expanded")]
    [TemplateVisualState(GroupName = "ExpandedStates", Name = "Collapsed")]
    [DesignTimeVisible(true)]
    public class AdvTreeNode : AdvRowControl, IItemsControl, IItemsHost, IColumnsOwner
    {
        #region Constructor

        static AdvTreeNode()
        {
            // The default style is looked up by this node type, so derived nodes use the same
            // theme style unless they override it.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvTreeNode), new FrameworkPropertyMetadata(typeof(AdvTreeNode)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvTreeNode"/> class.
        /// </summary>
        public AdvTreeNode()
        {
            // Loaded and Unloaded both re-evaluate the root line adorner, because it depends on
            // IsLoaded.
            Loaded += (a, b) => SetupRootLineAdorner();
            Unloaded += (a, b) => SetupRootLineAdorner();
        }


        #endregion

        #region Properties

        /// <summary>
        /// Gets the expander toggle button.
        /// </summary>
        protected internal ToggleButton Expander { get; private set; }

        /// <summary>
        /// Gets whether node is virtualizing its children.
        /// </summary>
        public bool IsVirtualizing
        {
            get
            {
                // A node without a tree is treated as virtualizing.
                if (ParentTree == null) return true; // We are detached
                return ParentTree.IsVirtualizing;
            }
        }
        #endregion

        #region Virtualization, Items Control Overrides




        /// <summary>
        /// Gets or sets item container manager instance.
        /// </summary>
        public ItemContainerManager ItemContainerManager
        {
            // The container manager is created on first use and kept for the node's lifetime.
            get { return _ItemContainerManager ?? (_ItemContainerManager = new AdvTreeNodeItemContainerManager(this)); }
        }

        /// <summary>
        /// When overridden in a derived class, determines if the specified item 
        /// is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>True if the item is (or is eligible to be) its own container; otherwise, false.</returns>
        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {
            // Only nodes are reused as containers. Any other item gets a new node.
            return item is AdvTreeNode;
        }

        /// <summary>
        /// When overridden in a derived class, creates or identifies the element 
        /// that is used to display the given item.
        /// </summary>
        /// <returns>The element that is used to display the given item.</returns>
        protected virtual DependencyObject GetContainerForItemOverride()
        {
            return new AdvTreeNode();
        }


        /// <summary>
        /// When overridden in a derived class, prepares the specified element to display the specified item. 
        /// </summary>
        /// <param name="container"></param>
        /// <param name="item"></param>
        protected virtual void PrepareContainerForItemOverride(DependencyObject container, object item)
        {
            ((AdvTreeNode)container).Connect(ParentTree, this, item);
        }

        /// <summary>
        /// Clears the specified container that was used to display the specified item. 
        /// </summary>
        /// <param name="container">Container element used to display the specified item.</param>
        /// <param name="item">The item to display.</param>
        protected virtual void ClearContainerForItemOverride(DependencyObject container, object item)
        {
            ((AdvTreeNode)container).Disconnect(false);
        }

        bool IItemsHost.IsItemItsOwnContainer(object item)
        {
            if (IsItemItsOwnContainerOverride(item))
            {
                // A node added directly to Items was made a logical child by HandleItemsChanged.
                // It is detached here before it is hosted as its own container.
                var freItem = item as DependencyObject;
                if (freItem != null && LogicalTreeHelper.GetParent(freItem) == this)
                    RemoveLogicalChild(freItem);

                return true;
            }
            return false;
        }

        FrameworkElement IItemsHost.GetContainerForItem(object item)
        {
            if (item is FrameworkElement)
            {
                // Any element item loses this node as its logical parent. Only AdvTreeNode items
                // are reused. Other elements get a new node container.
                RemoveLogicalChild(item);
                var freItem = item as AdvTreeNode;
                if (freItem != null)
                    return freItem;
            }

            return (FrameworkElement)GetContainerForItemOverride();
        }

        void IItemsHost.PrepareContainer(FrameworkElement container, object item)
        {
            PrepareContainerForItemOverride(container, item);
        }

        void IItemsHost.ClearContainer(FrameworkElement container)
        {
            // This node's own Item is passed. ClearContainerForItemOverride here disconnects the
            // container without reading it.
            ClearContainerForItemOverride(container, Item);
        }

        #endregion


        #region Implementation of IItemsHost

        /// <summary>
        /// Gets the scroll viewer.
        /// </summary>
        public ScrollViewer ScrollViewer
        {
            get { return null; }
        }

        /// <summary>
        /// Gets whether selection should follow focus.
        /// </summary>
        public bool IsSelectionFocusAware { get { return ParentTable.IsSelectionFocusAware; } }

        /// <summary>
        /// Gets whether to highlight selected cell column header.
        /// </summary>
        public bool HighlightSelectedCellColumnHeader { get { return ParentTable.HighlightSelectedCellColumnHeader; } }

        /// <summary>
        /// Gets whether columns can be pinned.
        /// </summary>
        public bool ShowPinnedColumnOrRowSeparator
        {
            get
            { return false; }
        }

        /// <summary>
        /// Gets whether it can group.
        /// </summary>
        public bool CanGroup
        {
            get { return false; }
        }

        /// <summary>
        /// Gets children items
        /// </summary>
        public ItemsCollection Items
        {
            get
            {
                if (_Items == null)
                    _Items = CreateItemsCollection();
                return _Items;
            }
        }

        /// <summary>
        /// Gets the parent tree control.
        /// </summary>
        public AdvTree ParentTree
        {
            get { return ParentTable as AdvTree; }
        }

        /// <summary>
        /// Gets the column header presenter.
        /// </summary>
        public ColumnsPresenter ColumnsPresenter { get; private set; }

        /// <summary>
        /// Gets the column header presenter.
        /// </summary>
        public override ColumnsPresenter CellsColumnsPresenter
        {
            get
            {
                if (ColumnsOwner != null)
                {
                    var ptree = ColumnsOwner as AdvTree;
                    if (ptree != null)
                        return ptree.ColumnsPresenter;

                    return ((AdvTreeNode)ColumnsOwner).ColumnsPresenter;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the parent node.
        /// </summary>
        /// <returns></returns>
        public AdvTreeNode ParentNode { get; internal set; }

        /// <summary>
        /// Gets the previous sibling node.
        /// </summary>
        public AdvTreeNode PreviousSibling
        {
            get
            {
                // Root nodes use the tree's container manager, so ParentTree must be set when
                // ParentNode is null.
                ItemContainerManager containerManager = (ParentNode != null ? ParentNode.ItemContainerManager : ParentTree.ItemContainerManager);
                int prevIndex = containerManager.IndexFromContainer(this) - 1;
                // The first child has no previous sibling, and the last has no next one.
                if (prevIndex >= 0)
                    return (AdvTreeNode)containerManager.ContainerFromIndex(prevIndex, true);
                return null;
            }
        }

        /// <summary>
        /// Gets the next sibling node.
        /// </summary>
        public AdvTreeNode NextSibling
        {
            get
            {
                ItemContainerManager containerManager = (ParentNode != null ? ParentNode.ItemContainerManager : ParentTree.ItemContainerManager);
                int nextIndex = containerManager.IndexFromContainer(this) + 1;
                if (nextIndex < containerManager.ItemCount)
                    return (AdvTreeNode)containerManager.ContainerFromIndex(nextIndex, true);
                return null;
            }
        }

        /// <summary>
        /// Gets the previous logical node.
        /// </summary>
        public AdvTreeNode PreviousNode
        {
            get
            {
                // Indexes are positions in the tree's flattened order of visible nodes, bounded by
                // LogicalExtent.
                int index = ParentTree.IndexOf(this);
                index--;
                if (index >= 0)
                    return ParentTree.GetNodeAt(index, true);
                return null;
            }
        }

        /// <summary>
        /// Gets the next logical node.
        /// </summary>
        public AdvTreeNode NextNode
        {
            get
            {
                int index = ParentTree.IndexOf(this);
                index++;
                if (index < ParentTree.LogicalExtent)
                    return ParentTree.GetNodeAt(index, true);
                return null;
            }
        }

        /// <summary>
        /// Gets the items host.
        /// </summary>
        [Browsable(false)]
        public Panel ItemsHost { get; private set; }

        /// <summary>
        /// Gets the root line adorner when visible.
        /// </summary>
        protected internal IRootLineAdorner RootLineAdorner { get; protected set; }

        /// <summary>
        /// Gets the owner of this node, either AdvTreeNode if node is sub-node of another node, or AdvTree.
        /// </summary>
        internal override IItemsHost ItemOwner { get { return (IItemsHost)ParentNode ?? ParentTree; } }

        /// <summary>
        /// Gets effective column definitions of this node.
        /// </summary>
        internal ColumnDefinitionCollection EffectiveColumnDefinitions
        {
            get { return _EffectiveColumnDefinitions; }
            private set
            {
                if (value != _EffectiveColumnDefinitions)
                {
                    // The old collection stops tracking these items at once, while the new one
                    // starts tracking them only at Render priority.
                    if (_EffectiveColumnDefinitions != null)
                        _EffectiveColumnDefinitions.ColumnedItems.Remove(Items);
                    _EffectiveColumnDefinitions = value;
                    if (_EffectiveColumnDefinitions != null)
                        this.Dispatcher.BeginInvoke(new Action<ItemsCollection>(_EffectiveColumnDefinitions.ColumnedItems.Add), DispatcherPriority.Render, Items);
                }
            }
        }

        /// <summary>
        /// Gets the selected items of the parent tree that belong to this node's items.
        /// </summary>
        private IEnumerable<object> SelectedItems
        {
            get
            {
                // Only selected items that are direct children of this node are returned.
                if (ParentTree.SelectionMode == SelectionMode.Single)
                {
                    var selectedItem = ParentTree.SelectedItem;
                    if (selectedItem != null && Items.Contains(selectedItem))
                        yield return selectedItem;
                }
                else
                {
                    foreach (var selectedItem in ParentTree.SelectedItems)
                    {
                        if (Items.Contains(selectedItem))
                            yield return selectedItem;
                    }
                }
            }
        }


        #endregion
        #region Events

        /// <summary>
        /// Occurs when the Items collection of an ItemsControl changes. 
        /// This event is equivelant to ItemsControl.ItemsChanged however notification is done using routed event in order to propagate it up in the control tree.
        /// </summary>
        public event ItemsChangedRoutedEventHandler ItemsChanged
        {
            add { AddHandler(ItemsChangedEvent, value); }
            remove { RemoveHandler(ItemsChangedEvent, value); }
        }

        /// <summary>
        /// Occurs whenever node header is being sorted by column. This event is only raised when node is attached to the AdvTree and is generally raised
        /// by the column header handled by the AdvTree. Node that initiates sorting can handle this event to override the default column sorting action. To override
        /// one would set the Handled property of the event arguments to True.
        /// </summary>
        public event SortByColumnRequestedEventHandler SortByColumnRequested
        {
            add { AddHandler(SortByColumnRequestedEvent, value); }
            remove { RemoveHandler(SortByColumnRequestedEvent, value); }
        }

        /// <summary>
        /// Occurs when row is collapsing.
        /// </summary>
        public event RoutedEventHandler Collapsed
        {
            add { AddHandler(CollapsedEvent, value); }
            remove { RemoveHandler(CollapsedEvent, value); }
        }

        /// <summary>
        /// Occurs when row is expanding.
        /// </summary>
        public event RoutedEventHandler Expanded
        {
            add { AddHandler(ExpandedEvent, value); }
            remove { RemoveHandler(ExpandedEvent, value); }
        }

        /// <summary>
        /// Occurs when row is checked.
        /// </summary>
        public event RoutedEventHandler Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }

        /// <summary>
        /// Occurs when row is unchecked.
        /// </summary>
        public event RoutedEventHandler Unchecked
        {
            add { AddHandler(UncheckedEvent, value); }
            remove { RemoveHandler(UncheckedEvent, value); }
        }

        /// <summary>
        /// Occurs when node is beginning to enter edit mode.
        /// This event can be handled to prevent edit mode from being entered by
        /// setting event arguments Handled property to True.
        /// </summary>
        public event RoutedEventHandler EditBeginning
        {
            add { AddHandler(EditBeginningEvent, value); }
            remove { RemoveHandler(EditBeginningEvent, value); }
        }

        /// <summary>
        /// Occurs when node is leaving edit mode.
        /// </summary>
        public event RoutedEventHandler EditCommitted
        {
            add { AddHandler(EditCommittedEvent, value); }
            remove { RemoveHandler(EditCommittedEvent, value); }
        }

        /// <summary>
        /// Occurs when the row detects user's request to delete selected items.
        /// This event might occur even if there are no selected items within this row.
        /// To leverage if rows contains selected items and if any can be deleted query
        /// the SelectedItems collection.
        /// </summary>
        public event RoutedEventHandler DeletingSelectedItems
        {
            add { AddHandler(DeletingSelectedItemsEvent, value); }
            remove { RemoveHandler(DeletingSelectedItemsEvent, value); }
        }

        /// <summary>
        /// Occurs whenever ColumnDefinitions property has changed. Note that this event is specific to node
        /// and is not routed and will not get raised by child nodes.
        /// </summary>
        public event DependencyPropertyChangedEventHandler ColumnDefinitionsChanged;
        #endregion
        #region Attached Properties

        /// <summary>
        /// This dependency property contains the number of levels to which
        /// styles alternate. Since DataGrid has the rows and data information,
        /// whether AdvTreeNode or another node has AlternationCount set an
        /// effective alternation count resolves by walking hierarchy up until value
        /// is set. If value is not set on any node, AdvTree's AlternationCount is checked.
        /// </summary>
        public static readonly DependencyProperty AlternationCountProperty = AdvTabularControl.AlternationCountProperty.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the BeginEditTriggerMode attached property.
        /// This property is inherited and only needs to be specified on the node you
        /// are interested in or its parent nodes with value being set to OutsideCell.
        /// </summary>
        public static readonly DependencyProperty BeginEditTriggerModeProperty = AdvCellControl.BeginEditTriggerModeProperty.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the CanHaveItems dependency property.
        /// </summary>
        public static readonly DependencyProperty CanHaveItemsProperty = DependencyProperty.Register("CanHaveItems", typeof(bool), typeof(AdvTreeNode), new UIPropertyMetadata(true));

        /// <summary>
        /// Identifies the CanUserDeleteItem dependency property.
        /// </summary>
        public static readonly DependencyProperty CanUserDeleteItemProperty = AdvTabularControl.CanUserDeleteItemProperty.AddOwner(typeof(AdvTreeNode), new UIPropertyMetadata(false, (s, e) =>
            {
                var node = (AdvTreeNode)s;
                // Turning deletion on adds a Delete key binding for the delete command. Turning it
                // off removes only that matching binding.
                if ((bool)e.NewValue == true)
                {
                    node.InputBindings.Add(new InputBinding(AdvTabularControl.DeleteSelectedCommand, new KeyGesture(Key.Delete)));
                }
                else
                {
                    var deleteBinding = node.InputBindings.OfType<InputBinding>().FirstOrDefault(b => b.Command == AdvTabularControl.DeleteSelectedCommand && b.Gesture is KeyGesture && ((KeyGesture)b.Gesture).Key == Key.Delete);
                    if (deleteBinding != null)
                        node.InputBindings.Remove(deleteBinding);
                }
            }));

        /// <summary>
        /// Identifies the CanUserCollapse dependency property.
        /// </summary>
        public static readonly DependencyProperty CanUserCollapseProperty = DependencyProperty.Register("CanUserCollapse", typeof(bool), typeof(AdvTreeNode), new UIPropertyMetadata(true));

        /// <summary>
        /// Identifies the CellSelect dependency property.
        /// </summary>
        public static readonly DependencyProperty CellSelectProperty = AdvTree.CellSelectProperty.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the CheckBox dependency property.
        /// </summary>
        public static readonly DependencyProperty CheckBoxProperty = DependencyProperty.Register("CheckBox", typeof(AdvTreeNodeCheckBoxType), typeof(AdvTreeNode), new UIPropertyMetadata(AdvTreeNodeCheckBoxType.None, (s, e) => ((AdvTreeNode)s).SetupCheckBox((AdvTreeNodeCheckBoxType)e.NewValue)));

        /// <summary>
        /// Identifies <see cref="ColumnDefinitions"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnDefinitionsProperty = DependencyProperty.Register("ColumnDefinitions", typeof(ColumnDefinitionCollection),
           typeof(AdvTreeNode), new PropertyMetadata((s, e) => ((AdvTreeNode)s).HandleColumnDefinitionsChanged((ColumnDefinitionCollection)e.OldValue, (ColumnDefinitionCollection)e.NewValue)));

        /// <summary>
        /// Identifies the EditorSettings dependency property.
        /// </summary>
        public static readonly DependencyProperty EditorSettingsProperty = DependencyProperty.Register("EditorSettings", typeof(EditorSettings), typeof(AdvTreeNode),
                                                                                                       new UIPropertyMetadata(EditorSettings.Default,
                                                                                                                  (s, e) => ((AdvTreeNode)s).HandleEditorSettingsChanged((EditorSettings)e.OldValue, (EditorSettings)e.NewValue)));

        /// <summary>
        /// Identifies the EditorStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty EditorStyleProperty = DependencyProperty.Register("EditorStyle", typeof(Style), typeof(AdvTreeNode),
                                                                                                   new UIPropertyMetadata(null));


        /// <summary>
        /// Identifies <see cref="EditTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EditTemplateProperty = AdvCellControl.EditTemplateProperty.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the ExpanderButtonStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpanderButtonStyleProperty = DependencyProperty.Register("ExpanderButtonStyle", typeof(Style),
            typeof(AdvTreeNode), new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the ExpanderButtonType dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpanderButtonTypeProperty = DependencyProperty.Register("ExpanderButtonType", typeof(AdvTreeNodeExpanderButtonType),
            typeof(AdvTreeNode), new UIPropertyMetadata(AdvTreeNodeExpanderButtonType.Triangle));

        /// <summary>
        /// Identifies <see cref="Filter"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FilterProperty = AdvTabularControl.FilterProperty.AddOwner(typeof(AdvTreeNode), new UIPropertyMetadata(null, (s, e) => ((AdvTreeNode)s).Items.Filter = (Predicate<object>)e.NewValue));

        // Every HasItems change updates the HasItems/NoItems visual state.
        private static readonly DependencyPropertyKey HasItemsPropertyKey = DependencyProperty.RegisterReadOnly("HasItems", typeof(bool), typeof(AdvTreeNode),
                                                                                                                new FrameworkPropertyMetadata((s, e) => ((AdvTreeNode)s).GoToHasItemsState()));

        /// <summary>
        /// Identifies the HasItems dependency property.
        /// </summary>
        public static readonly DependencyProperty HasItemsProperty = HasItemsPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the Header dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(AdvTreeNode),
                                                                                                new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the HeaderTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(AdvTreeNode),
                                                                                                       new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the HeaderStringFormat dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderStringFormatProperty = DependencyProperty.Register("HeaderStringFormat", typeof(string), typeof(AdvTreeNode),
                                                                                                           new UIPropertyMetadata(null));

        // Disconnected nodes stay at level 0. Connect assigns 1 and deeper.
        private static readonly DependencyPropertyKey HierarchyLevelPropertyKey = DependencyProperty.RegisterReadOnly("HierarchyLevel", typeof(int), typeof(AdvTreeNode), new PropertyMetadata(0));

        /// <summary>
        /// Identifies the HierarchyLevel dependency property.
        /// </summary>
        public static readonly DependencyProperty HierarchyLevelProperty = HierarchyLevelPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the ImageSource dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(AdvTreeNode), new UIPropertyMetadata(null, (s, e) => ((AdvTreeNode)s).SetupImage((ImageSource)e.NewValue)));

        /// <summary>
        /// Identifies the Indent dependency property.
        /// </summary>
        public static readonly DependencyProperty IndentProperty = DependencyProperty.Register("Indent", typeof(double), typeof(AdvTreeNode), new UIPropertyMetadata(double.NaN));

        /// <summary>
        /// Identifies the InheritsColumns dependency property. 
        /// This property is only applicable for data-bound nodes.
        /// </summary>
        public static readonly DependencyProperty InheritsColumnsProperty = DependencyProperty.Register("InheritsColumns", typeof(AdvTreeNodeInheritsColumnsMode),
                                                                                                        typeof(AdvTreeNode),
                                                                                                        new PropertyMetadata(AdvTreeNodeInheritsColumnsMode.IfColumnDataPresent));

        /// <summary>
        /// Identifies the IsChecked dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(AdvTreeNode),
                                                                                                  new UIPropertyMetadata(false, (s, e) => ((AdvTreeNode)s).HandleIsCheckedChanged((bool?)e.NewValue)));

        /// <summary>
        /// Identifies the IsEditable attached property.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty = AdvCellControl.IsEditableProperty.AddOwner(typeof(AdvTreeNode),
                                                                                                                  new UIPropertyMetadata(false, (s, e) => ((AdvTreeNode)s).SetupEditor()));

        /// <summary>
        /// Identifies the IsExpanded dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(AdvTreeNode),
                                                                                                   new UIPropertyMetadata(false, (s, e) => ((AdvTreeNode)s).HandleIsExpandedChanged((bool)e.NewValue),
                                                                                                                          (s, v) =>
                                                                                                                              {
                                                                                                                                  var node = ((AdvTreeNode)s);
                                                                                                                                  // While the node is connected or temporarily
                                                                                                                                  // connected, it cannot be expanded without child
                                                                                                                                  // items, and the value is coerced to false. A
                                                                                                                                  // disconnected node keeps the requested value.
                                                                                                                                  // Connect then resets it at its end if there are
                                                                                                                                  // still no items.
                                                                                                                                  if ((!node.IsConnected && !node.IsConnectedTemporarily) || node.HasItems)
                                                                                                                                      return v;
                                                                                                                                  else
                                                                                                                                      return false;
                                                                                                                              }));



        /// <summary>
        /// Identifies the ItemsSource dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = AdvTabularControl.ItemsSourceProperty.AddOwner(typeof(AdvTreeNode),
                                                                                                                        new UIPropertyMetadata(null, (s, e) => ((AdvTreeNode)s).HandleItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));

        /// <summary>
        /// Identifies the ItemContainerStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemContainerStyleProperty = AdvTabularControl.ItemContainerStyleProperty.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the ItemContainerStyleSelector dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemContainerStyleSelectorProperty = AdvTabularControl.ItemContainerStyleSelectorProperty.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the ItemTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty = AdvTree.ItemTemplateProperty.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the ItemTemplateSelector dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateSelectorProperty = AdvTree.ItemTemplateSelectorProperty.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the PreHeader dependency property.
        /// </summary>
        public static readonly DependencyProperty PreHeaderProperty = DependencyProperty.Register("PreHeader", typeof(object), typeof(AdvTreeNode),
                                                                                                  new FrameworkPropertyMetadata(null, (s, e) => ((AdvTreeNode)s).SetupPreHeader()));

        /// <summary>
        /// Identifies the PreHeaderTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty PreHeaderTemplateProperty = DependencyProperty.Register("PreHeaderTemplate", typeof(DataTemplate), typeof(AdvTreeNode),
                                                                                                          new FrameworkPropertyMetadata(null, (s, e) => ((AdvTreeNode)s).SetupPreHeader()));


        /// <summary>
        /// Identifies the SelectionBoxType dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionBoxTypeProperty = AdvTree.SelectionBoxTypeProperty.AddOwner(typeof(AdvTreeNode),
                                                                                                                       new FrameworkPropertyMetadata(AdvTreeSelectionBoxType.Contained, (s, e) => ((AdvTreeNode)s).GoToSelectionBoxState()));

        /// <summary>
        /// Identifies the ShowRootLines dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowRootLinesProperty = AdvTree.ShowRootLinesProperty.AddOwner(typeof(AdvTreeNode),
                                                                                                                   new FrameworkPropertyMetadata((s, e) => ((AdvTreeNode)s).SetupRootLineAdorner()));

        #endregion

        #region Attached Events

        /// <summary>
        /// Identifies the ItemsChanged routed event.
        /// </summary>
        public static readonly RoutedEvent ItemsChangedEvent = AdvTabularControl.ItemsChangedEvent.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the SortByColumnRequested routed event.
        /// </summary>
        public static readonly RoutedEvent SortByColumnRequestedEvent = AdvTabularControl.SortByColumnRequestedEvent.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the Collapsed routed event.
        /// </summary>
        public static readonly RoutedEvent CollapsedEvent = EventManager.RegisterRoutedEvent("Collapsed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the Expanded routed event.
        /// </summary>
        public static readonly RoutedEvent ExpandedEvent = EventManager.RegisterRoutedEvent("Expanded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the Checked routed event.
        /// </summary>
        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the Unchecked routed event.
        /// </summary>
        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent("Unchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the EditBeginning routed event.
        /// </summary>
        public static readonly RoutedEvent EditBeginningEvent = AdvCellControl.EditBeginningEvent.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the EditCommitted routed event.
        /// </summary>
        public static readonly RoutedEvent EditCommittedEvent = AdvCellControl.EditCommittedEvent.AddOwner(typeof(AdvTreeNode));

        /// <summary>
        /// Identifies the DeletingSelectedItems routed event.
        /// </summary>
        public static readonly RoutedEvent DeletingSelectedItemsEvent = AdvTabularControl.DeletingSelectedItemsEvent.AddOwner(typeof(AdvTreeNode));
        #endregion

        #region Dependency Property Accessors

        /// <summary>
        /// Gets or sets the number of alternating item containers.
        /// </summary>
        public int AlternationCount
        {
            get { return (int)GetValue(AlternationCountProperty); }
            set { SetValue(AlternationCountProperty, value); }
        }

        /// <summary>
        /// Gets or sets what triggers the beginning of the edit mode.
        /// </summary>
        public BeginEditTriggerMode BeginEditTriggerMode
        {
            get { return (BeginEditTriggerMode)GetValue(BeginEditTriggerModeProperty); }
            set { SetValue(BeginEditTriggerModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether node can have child items.
        /// </summary>
        public bool CanHaveItems
        {
            get { return (bool)GetValue(CanHaveItemsProperty); }
            // SetCurrentValue changes the value without removing a binding or style that set it.
            set { SetCurrentValue(CanHaveItemsProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether user can delete child items.
        /// </summary>
        public bool CanUserDeleteItem
        {
            get { return (bool)GetValue(CanUserDeleteItemProperty); }
            set { SetCurrentValue(CanUserDeleteItemProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether user can collapse the node.
        /// </summary>
        public bool CanUserCollapse
        {
            get { return (bool)GetValue(CanUserCollapseProperty); }
            set { SetValue(CanUserCollapseProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether individual cells are selected.
        /// </summary>
        public bool CellSelect
        {
            get { return (bool)GetValue(CellSelectProperty); }
            set { SetValue(CellSelectProperty, value); }
        }

        /// <summary>
        /// Gets or sets the type of check box displayed by the node.
        /// </summary>
        public AdvTreeNodeCheckBoxType CheckBox
        {
            get { return (AdvTreeNodeCheckBoxType)GetValue(CheckBoxProperty); }
            set { SetValue(CheckBoxProperty, value); }
        }

        /// <summary>
        /// Gets or sets the column definitions for child nodes.
        /// </summary>
        public ColumnDefinitionCollection ColumnDefinitions
        {
            get { return (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); }
            set { SetValue(ColumnDefinitionsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the editor settings.
        /// </summary>
        public EditorSettings EditorSettings
        {
            get { return (EditorSettings)GetValue(EditorSettingsProperty); }
            set { SetCurrentValue(EditorSettingsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the editor style.
        /// </summary>
        public Style EditorStyle
        {
            get { return (Style)GetValue(EditorStyleProperty); }
            set { SetCurrentValue(EditorStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template used while editing.
        /// </summary>
        public ControlTemplate EditTemplate
        {
            get { return (ControlTemplate)GetValue(EditTemplateProperty); }
            set { SetValue(EditTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style of the expander button.
        /// </summary>
        public Style ExpanderButtonStyle
        {
            get { return (Style)GetValue(ExpanderButtonStyleProperty); }
            set { SetValue(ExpanderButtonStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the type of the expander button.
        /// </summary>
        public AdvTreeNodeExpanderButtonType ExpanderButtonType
        {
            get { return (AdvTreeNodeExpanderButtonType)GetValue(ExpanderButtonTypeProperty); }
            set { SetValue(ExpanderButtonTypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the filter applied to child items.
        /// </summary>
        public Predicate<object> Filter
        {
            get { return (Predicate<object>)GetValue(FilterProperty); }
            set { SetCurrentValue(FilterProperty, value); }
        }

        /// <summary>
        /// Gets whether node has child items.
        /// </summary>
        public bool HasItems
        {
            get { return (bool)GetValue(HasItemsProperty); }
            private set { SetValue(HasItemsPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the node header.
        /// </summary>
        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetCurrentValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the header template.
        /// </summary>
        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetCurrentValue(HeaderTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the header string format.
        /// </summary>
        public string HeaderStringFormat
        {
            get { return (string)GetValue(HeaderStringFormatProperty); }
            set { SetCurrentValue(HeaderStringFormatProperty, value); }
        }

        /// <summary>
        /// Gets the hierarchy level of the node.
        /// </summary>
        public int HierarchyLevel
        {
            get { return (int)GetValue(HierarchyLevelProperty); }
            internal set { SetValue(HierarchyLevelPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the image displayed by the node.
        /// </summary>
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the indentation of child nodes.
        /// </summary>
        public double Indent
        {
            get { return (double)GetValue(IndentProperty); }
            set { SetValue(IndentProperty, value); }
        }

        /// <summary>
        /// Gets or sets how node inherits columns.
        /// </summary>
        public AdvTreeNodeInheritsColumnsMode InheritsColumns
        {
            get { return (AdvTreeNodeInheritsColumnsMode)GetValue(InheritsColumnsProperty); }
            set { SetValue(InheritsColumnsProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether node is checked.
        /// </summary>
        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether node is editable.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether node is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the source of child items.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetCurrentValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style applied to child containers.
        /// </summary>
        public Style ItemContainerStyle
        {
            get { return (Style)GetValue(ItemContainerStyleProperty); }
            set { SetCurrentValue(ItemContainerStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style selector for child containers.
        /// </summary>
        public StyleSelector ItemContainerStyleSelector
        {
            get { return (StyleSelector)GetValue(ItemContainerStyleSelectorProperty); }
            set { SetCurrentValue(ItemContainerStyleSelectorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template of child items.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetCurrentValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template selector of child items.
        /// </summary>
        public DataTemplateSelector ItemTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); }
            set { SetCurrentValue(ItemTemplateSelectorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the content displayed before the header.
        /// </summary>
        public object PreHeader
        {
            get { return GetValue(PreHeaderProperty); }
            set { SetValue(PreHeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template of the content displayed before the header.
        /// </summary>
        public DataTemplate PreHeaderTemplate
        {
            get { return (DataTemplate)GetValue(PreHeaderTemplateProperty); }
            set { SetValue(PreHeaderTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selection box type.
        /// </summary>
        public AdvTreeSelectionBoxType SelectionBoxType
        {
            get { return (AdvTreeSelectionBoxType)GetValue(SelectionBoxTypeProperty); }
            set { SetCurrentValue(SelectionBoxTypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether root lines are shown.
        /// </summary>
        public bool ShowRootLines
        {
            get { return (bool)GetValue(ShowRootLinesProperty); }
            set { SetValue(ShowRootLinesProperty, value); }
        }
        #endregion


        #region Data Grid Style Properties

        /// <summary>
        /// Identifies the PaddingKey resource.
        /// </summary>
        public static readonly ComponentResourceKey PaddingKey = new ComponentResourceKey(typeof(AdvTreeNode), "PaddingKey");

        /// <summary>
        /// Identifies the ForegroundKey resource.
        /// </summary>
        public static readonly ComponentResourceKey ForegroundKey = new ComponentResourceKey(typeof(AdvTreeNode), "ForegroundKey");

        /// <summary>
        /// Identifies the ErrorTemplateKey resource.
        /// </summary>
        public static readonly ComponentResourceKey ErrorTemplateKey = new ComponentResourceKey(typeof(AdvTreeNode), "ErrorTemplateKey");

        /// <summary>
        /// Identifies the RowErrorTemplateKey resource.
        /// </summary>
        public static readonly ComponentResourceKey RowErrorTemplateKey = new ComponentResourceKey(typeof(AdvTreeNode), "RowErrorTemplateKey");

        /// <summary>
        /// Identifies the VerticalRootLinePenKey resource.
        /// </summary>
        public static readonly ComponentResourceKey VerticalRootLinePenKey = new ComponentResourceKey(typeof(AdvTreeNode), "VerticalRootLinePenKey");

        /// <summary>
        /// Identifies the HorizontalRootLinePenKey resource.
        /// </summary>
        public static readonly ComponentResourceKey HorizontalRootLinePenKey = new ComponentResourceKey(typeof(AdvTreeNode), "HorizontalRootLinePenKey");

        /// <summary>
        /// Identifies the ContainedSelectionBoxBorderStyleKey resource.
        /// </summary>
        public static readonly ComponentResourceKey ContainedSelectionBoxBorderStyleKey = new ComponentResourceKey(typeof(AdvTreeNode), "ContainedSelectionBoxBorderStyleKey");

        /// <summary>
        /// Identifies the ContainedHighlightBoxBorderStyleKey resource.
        /// </summary>
        public static readonly ComponentResourceKey ContainedHighlightBoxBorderStyleKey = new ComponentResourceKey(typeof(AdvTreeNode), "ContainedHighlightBoxBorderStyleKey");

        /// <summary>
        /// Identifies the ContainedSelectionBoxBorderBrushKey resource.
        /// </summary>
        public static readonly ComponentResourceKey ContainedSelectionBoxBorderBrushKey = new ComponentResourceKey(typeof(AdvTreeNode), "ContainedSelectionBoxBorderBrushKey");

        /// <summary>
        /// Identifies the ContainedSelectionBoxBackgroundKey resource.
        /// </summary>
        public static readonly ComponentResourceKey ContainedSelectionBoxBackgroundKey = new ComponentResourceKey(typeof(AdvTreeNode), "ContainedSelectionBoxBackgroundKey");

        /// <summary>
        /// Identifies the ContainedHighlightBoxBorderBrushKey resource.
        /// </summary>
        public static readonly ComponentResourceKey ContainedHighlightBoxBorderBrushKey = new ComponentResourceKey(typeof(AdvTreeNode), "ContainedHighlightBoxBorderBrushKey");

        /// <summary>
        /// Identifies the ContainedHighlightBoxBackgroundKey resource.
        /// </summary>
        public static readonly ComponentResourceKey ContainedHighlightBoxBackgroundKey = new ComponentResourceKey(typeof(AdvTreeNode), "ContainedHighlightBoxBackgroundKey");

        /// <summary>
        /// Identifies the FullSelectionBoxBorderStyleKey resource.
        /// </summary>
        public static readonly ComponentResourceKey FullSelectionBoxBorderStyleKey = new ComponentResourceKey(typeof(AdvTreeNode), "FullSelectionBoxBorderStyleKey");

        /// <summary>
        /// Identifies the FullHighlightBoxBorderStyleKey resource.
        /// </summary>
        public static readonly ComponentResourceKey FullHighlightBoxBorderStyleKey = new ComponentResourceKey(typeof(AdvTreeNode), "FullHighlightBoxBorderStyleKey");

        /// <summary>
        /// Identifies the FullSelectionBoxBorderBrushKey resource.
        /// </summary>
        public static readonly ComponentResourceKey FullSelectionBoxBorderBrushKey = new ComponentResourceKey(typeof(AdvTreeNode), "FullSelectionBoxBorderBrushKey");

        /// <summary>
        /// Identifies the FullHighlightBoxBorderBrushKey resource.
        /// </summary>
        public static readonly ComponentResourceKey FullHighlightBoxBorderBrushKey = new ComponentResourceKey(typeof(AdvTreeNode), "FullHighlightBoxBorderBrushKey");

        /// <summary>
        /// Identifies the FullSelectionBoxBackgroundKey resource.
        /// </summary>
        public static readonly ComponentResourceKey FullSelectionBoxBackgroundKey = new ComponentResourceKey(typeof(AdvTreeNode), "FullSelectionBackgroundKey");

        /// <summary>
        /// Identifies the FullHighlightBoxBackgroundKey resource.
        /// </summary>
        public static readonly ComponentResourceKey FullHighlightBoxBackgroundKey = new ComponentResourceKey(typeof(AdvTreeNode), "FullHighlightBoxBackgroundKey");

        /// <summary>
        /// Identifies the InactiveSelectionBoxBorderBrushKey resource.
        /// </summary>
        public static readonly ComponentResourceKey InactiveSelectionBoxBorderBrushKey = new ComponentResourceKey(typeof(AdvTreeNode), "InactiveSelectionBoxBorderBrushKey");

        /// <summary>
        /// Identifies the InactiveSelectionBoxBackgroundKey resource.
        /// </summary>
        public static readonly ComponentResourceKey InactiveSelectionBoxBackgroundKey = new ComponentResourceKey(typeof(AdvTreeNode), "InactiveSelectionBoxBackgroundKey");

        /// <summary>
        /// Identifies the PlusMinusExpanderToggleButtonStyleKey resource.
        /// </summary>
        public static readonly ComponentResourceKey PlusMinusExpanderToggleButtonStyleKey = new ComponentResourceKey(typeof(AdvTreeNode), "PlusMinusExpanderToggleButtonStyleKey");

        /// <summary>
        /// Identifies the TriangleExpanderToggleButtonStyleKey resource.
        /// </summary>
        public static readonly ComponentResourceKey TriangleExpanderToggleButtonStyleKey = new ComponentResourceKey(typeof(AdvTreeNode), "TriangleExpanderToggleButtonStyleKey");

        /// <summary>
        /// Identifies the PlusMinusExpanderToggleButtonBackgroundKey resource.
        /// </summary>
        public static readonly ComponentResourceKey PlusMinusExpanderToggleButtonBackgroundKey = new ComponentResourceKey(typeof(AdvTreeNode), "PlusMinusExpanderToggleButtonBackgroundKey");
        #endregion

        // Shows the node's validation error template in the tree's adorner layer, or in the node's
        // own layer when the tree has none.
        class ValidationErrorAdorner : Adorner
        {
            private readonly AdvTreeNode _Node;
            private VisualCollection _VisualChildren;
            public ValidationErrorAdorner(AdvTreeNode adornedNode)
                : base(adornedNode)
            {
                _Node = adornedNode;
                // The adorner shows the node's own error template with its ValidationErrors as
                // data. Without a template, nothing is added to any layer.
                var control = new Control { Template = Validation.GetErrorTemplate(_Node) };
                if (control.Template != null)
                {
                    _VisualChildren = new VisualCollection(this);
                    _VisualChildren.Add(control);
                    control.DataContext = _Node.ValidationErrors;
                    var layer = GetAdornerLayer();
                    if (layer != null)
                        layer.Add(this);
                }
            }

            public void Detach()
            {
                var layer = GetAdornerLayer();
                if (layer != null)
                    layer.Remove(this);
            }

            private AdornerLayer GetAdornerLayer()
            {
                // Use parent tree's layer if node has one...
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(_Node.ParentTable);
                if (layer == null) // Try my layer
                    layer = AdornerLayer.GetAdornerLayer(_Node);
                return layer;
            }

            protected override Visual GetVisualChild(int index)
            {
                // There is only one visual child, the error template control.
                return _VisualChildren[0];
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Size MeasureOverride(Size constraint)
            {
                // The error visual covers only the node's own row, using StackingHeight, not its
                // expanded children.
                var size = new Size(_Node.DesiredSize.Width, _Node.StackingHeight);
                var panel = (Control)_VisualChildren[0];
                panel.Width = size.Width;
                panel.Height = size.Height;
                panel.Measure(size);
                return panel.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                ((Control)_VisualChildren[0]).Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
                return finalSize;
            }

        }

        #region ICell AttachedProperty Overrides

        /// <summary>
        /// Called when template is applied to the control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ItemsHost = GetTemplateChild("ItemsHost") as Panel;
            Expander = GetTemplateChild("Expander") as ToggleButton;
            _Highlights = GetTemplateChild("Highlights") as FrameworkElement;
            SetupEditor();
            // The order matters. SetupCheckBox must run before SetupImage because the image's
            // insert index depends on whether a check box instance already exists. SetupPreHeader
            // appends last.
            SetupCheckBox(CheckBox);
            SetupImage(ImageSource);
            SetupPreHeader();
        }

        /// <summary>
        /// Creates cell for specified column.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        protected internal override AdvCellControl CreateCell(ColumnDefinition column)
        {
            return new AdvTreeCell();
        }

        /// <summary>
        /// Hit tests only the node's own row area, excluding its child items.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Children of a collapsed parent are not hit-testable, and points below the row, in
            // the child area, miss.
            if (ParentNode != null && !ParentNode.IsExpanded)
                return null;
            if (hitTestParameters.HitPoint.Y <= StackingHeight)
                return new PointHitTestResult(this, hitTestParameters.HitPoint);
            return null;
        }

        /// <summary>
        /// Hit tests only the node's own row area, excluding its child items.
        /// </summary>
        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            if (ParentNode != null && !ParentNode.IsExpanded)
                return null;
            var hitBounds = hitTestParameters.HitGeometry.Bounds;
            // The row rectangle starts at the node's origin and is StackingHeight tall.
            var rowBounds = new Rect(new Size(ActualWidth, StackingHeight));
            if (hitBounds.IntersectsWith(rowBounds))
                return new GeometryHitTestResult(this, IntersectionDetail.NotCalculated);
            return null;
        }

        /// <summary>
        /// Transition row into connected state (within a tabular control).
        /// In this state row will enable virtualization if bound to collection for
        /// hosting within control and collect and populate data.
        /// </summary>
        /// <param name="parentTable"></param>
        /// <param name="item">Underlying bound item</param>
        protected internal override void Connect(AdvTabularControl parentTable, object item)
        {
            // A row connected directly to the tree is a root node.
            Connect((AdvTree)parentTable, null, item);
        }

        /// <summary>
        /// Transition row back into disconnected state disabling virtualization.
        /// </summary>
        /// <param name="isConnecting"></param>
        protected internal override void Disconnect(bool isConnecting)
        {
            // A node that is neither connected nor temporarily connected has nothing to undo, so
            // repeated calls are harmless.
            if (!IsConnected && !IsConnectedTemporarily)
                return;

            bool wasConnectedTemporarily = IsConnectedTemporarily;

            // Both flags are cleared before OnDisconnecting and the child loop, so handlers fired
            // during teardown see the node as disconnected.
            IsConnected = false;
            IsConnectedTemporarily = false;

            OnDisconnecting();

            // When virtualizing, child containers are managed by the container manager and are not
            // disconnected one by one here.
            if (!IsVirtualizing)
            {
                if (HasItems)
                {
                    // We are not virtualizing so each child needs to disconnect but connect returns if connect is being called because disconnect
                    // we need to do this so cells can be cloned...
                    foreach (var child in GetChildNodes(false, false))
                        child.Disconnect(false);
                }
            }

            // Recreate Logical Tree for WPF tree support
            if (wasConnectedTemporarily)
            {

                // A temporary connect added this node as a logical child of its owner, and that
                // link is removed here.
                if (ParentNode != null)
                    ParentNode.RemoveLogicalChild(this);
                else if (ParentTree != null)
                    ParentTree.RemoveLogicalChildInternal(this);
                IsConnectedTemporarily = false;
            }

            // Setting null removes this node's Items from the previous collection's ColumnedItems.
            EffectiveColumnDefinitions = null;

            // Only externally sourced items are dropped along with their containers. Items added
            // directly to the internal collection stay with the node.
            if (!Items.UsingInternalCollection)
            {
                Items.ClearSourceCollection();
                ItemContainerManager.Clear(true, true);
            }
 

            // Clear all properties set during connect...
            ClearValue(IsCheckedProperty);
            // These are the values Connect or TemporaryConnect may set. Clearing them lets a
            // reused container start from defaults.
            ClearValue(IsExpandedProperty);
            ClearValue(HasItemsPropertyKey);
            ClearValue(TemplateProperty);
            ClearValue(ItemsSourceProperty);

            // Clearing the owner unsubscribes from its ColumnDefinitionsChanged event.
            ColumnsOwner = null;
            // IsConnected is already false, so this detaches any root line adorner.
            SetupRootLineAdorner();
            
            // The base teardown runs last, after this node's own state is reset.
            base.Disconnect(isConnecting);
        }
        #endregion

        // Returns true when there is no previous item or the item type changed, and the new type
        // is neither primitive nor string. For example, string to int gives false because int is
        // primitive, and null to a custom class gives true. newItem must not be null.
        private static bool ShouldCheckForInpliedDataTemplate(object oldItem, object newItem)
        {
            Type newItemType = newItem.GetType();
            bool check = ((oldItem != null) ? (oldItem.GetType() != newItemType) : true);
            if (check)
            {
                check = !newItemType.IsPrimitive && newItemType != typeof(string);
            }
            return check;
        }
 

        /// <summary>
        /// Transition node into connected state (within a tabular control).
        /// In this state node will enable virtualization if bound to collection for
        /// hosting within control and collect and populate data.
        /// </summary>
        /// <param name="parentTree">Reference to parent tabular control</param>
        /// <param name="parentNode">Reference to parent node</param>
        /// <param name="item">Underlying bound item</param>
        protected internal virtual void Connect(AdvTree parentTree, AdvTreeNode parentNode, object item)
        {
            // The previous item is captured before Disconnect. It decides below whether an
            // implicit DataTemplate lookup is needed when the item type changes.
            var orgItem = Item;

            // Only a full connection is torn down first. A temporary connection is replaced by the
            // assignments below.
            if (IsConnected)
                Disconnect(true);

            var isFirstTimeConnect = false;

            // Set this before ClearInheritedProperties since that needs this set
            var nodeChanged = (parentNode != ParentNode);
            ParentNode = parentNode;

            // A null ParentTable marks the first connect. Only then is the tree assigned and the
            // template applied, so template parts exist before cells are connected.
            if (ParentTable == null)
            {
                isFirstTimeConnect = true;
                ParentTable = parentTree;
                if (!_IsTemplateApplied)
                    ApplyTemplate();
                // A ColumnDefinitions value set before the first connect went through
                // HandleColumnDefinitionsChanged while ParentTree was still null, and that handler
                // returned early. It is replayed here now that the tree is known.
                if (ColumnDefinitions != null)
                {
                    HandleColumnDefinitionsChanged(null, ColumnDefinitions);
                }
            }

            IItemsControl container = parentNode ?? (IItemsControl)parentTree;
            // Root nodes are level 1, and each child is its parent's level plus one. For example,
            // a grandchild of a root node is level 3.
            HierarchyLevel = parentNode == null ? 1 : parentNode.HierarchyLevel + 1;

            // We need to ensure inherited properties on first time connect as well
            // because property can be set bidningly or to intiial value.
            bool ensureInherit = isFirstTimeConnect || nodeChanged;
            // On the first connect, nothing inherited exists yet, so only a parent change clears
            // inherited values before they are re-ensured.
            if (ensureInherit && !isFirstTimeConnect)
            {
                // On first connect we only apply set settings.
                ClearInheritedProperties();
            }

            #region ItemContainerStyle

            var itemContainerStyle = container.ItemContainerStyle;
            var styleSelector = container.ItemContainerStyleSelector;
            if (styleSelector != null)
            {
                var style = styleSelector.SelectStyle(item, this);
                if (style != null)
                {
                    itemContainerStyle = style;
                }
            }
            // The container style is reapplied only when it differs from the current Style. The
            // local value is cleared first, and the new style is set only if no other source
            // supplies Style after clearing.
            if (itemContainerStyle != Style)
            {
                var template = this.Template;
                ClearValue(StyleProperty);
                if (DependencyExtensions.IsUnsetValue(StyleProperty, this, true))
                {
                    // A style change on a connect that would not otherwise refresh inherited
                    // values forces a clear-and-ensure pass. Otherwise values set through the old
                    // style would remain.
                    if (!isFirstTimeConnect && !ensureInherit)
                    {
                        // We need to ensure because we need to apply style change
                        ensureInherit = true;
                        ClearInheritedProperties();
                    }
                    SetValue(StyleProperty, itemContainerStyle);
                }

                // Style setter can change the template, do not apply or it will wipe out the setter.
                if (template != Template)
                {
                    // Apply template so all visual states are available
                    // for inheritance setup below.
                    ApplyTemplate();
                }
            }

            #endregion

            #region Data Template

            var itemTemplate = container.ItemTemplate;
            var templateSelector = container.ItemTemplateSelector;
            if (templateSelector != null)
            {
                // A template selector wins over ItemTemplate even when it returns null.
                itemTemplate = templateSelector.SelectTemplate(item, this);
            }

            // When no template is resolved, an implicit DataTemplate keyed by the item's type is
            // looked up. This only happens when ShouldCheckForInpliedDataTemplate allows it.
            // item.GetType() is called, so a null item is not supported on this path.
            if (itemTemplate == null)
            {
                // We only need to do this if previous item was not context type too.
                if (ShouldCheckForInpliedDataTemplate(orgItem, item))
                {
                    // Infer containers data template based on item context.
                    itemTemplate = TryFindResource(new DataTemplateKey(item.GetType())) as DataTemplate;
                    if (itemTemplate != null)
                    {
                        // Clear value since we want to pick up the change to the property later on if not overriden.
                        ClearValue(ItemTemplateProperty);
                    }
                }
            }
            else if (itemTemplate != ItemTemplate)
            {
                // Clear value since we want to pick up the change to the property later on if not overriden.
                ClearValue(ItemTemplateProperty);
                if (DependencyExtensions.IsUnsetValue(ItemTemplateProperty, this, true))
                {
                    ItemTemplate = itemTemplate;
                }
            }
            #endregion

            // Inherited values must be in place before base.Connect, because cell creation and
            // styling in the base may read them.
            if (ensureInherit)
            {
                EnsureInheritedProperties(parentTree, parentNode);
            }

            base.Connect(parentTree, item);
            // base.Connect may leave IsConnected set, so it is forced back to false here and set
            // to true only at the very end. While the rest of the setup runs, handlers that check
            // IsConnected treat the node as not connected. HandleItemsSourceChanged therefore does
            // not push the source, HandleIsExpandedChanged raises no Expanded or Collapsed event,
            // and HandleItemsChanged does not raise ItemsChanged. The sources are pushed
            // explicitly below instead.
            IsConnected = false;

            #region HierarchicalDataTemplate Setup
            var hierarchicalDataTemplate = itemTemplate as HierarchicalDataTemplate;
            if (hierarchicalDataTemplate != null)
                ApplyHierarchicalDataTemplate(hierarchicalDataTemplate);
            #endregion

            #region Items Management/ItemsSource
            // Once an Items collection exists, the source is re-set (possibly to null) when it is
            // externally sourced or when recycling is on. This keeps a recycled container from
            // showing the previous item's children. Otherwise Items is only created when there is
            // an ItemsSource, so leaf nodes never allocate a collection.
            if (_Items != null && (!_Items.UsingInternalCollection || ParentTree.VirtualizingMode == VirtualizingMode.Recycling))
                _Items.SetSourceCollection(ItemsSource);
            else if (ItemsSource != null)// only if has it
                Items.SetSourceCollection(ItemsSource);
            if (ItemsSource == null)
            {
                // ItemsSource is not used, check if provider is used
                var provider = Item as IEnumerableProvider;
                if (provider != null)
                    Items.SetEnumerationProvider(provider);
            }
            #endregion

            #region Columns/Cells Management
            // Create cell panel using ColumnsPresenter
            EnsureColumnsPresenter();

            // NOTE: Do not clone cells on demand!
            // Reason right click handled on row won't appear accurate as cells are created on demand and they
            // very likely, revealed as right click happens would be empty...
            ConnectCells();

            // A row that has cell definitions pushes them to its owner, parent node or tree, as
            // its EffectiveColumnDefinitions. That registers the owner's Items with the
            // collection's ColumnedItems, and the registration is deferred to Render priority.
            if (CellDefinitions != null)
            {
                // Set this right away so our own items get created right away
                if (ParentNode != null)
                {
                    if (ParentNode.EffectiveColumnDefinitions != CellDefinitions)
                        ParentNode.EffectiveColumnDefinitions = CellDefinitions;
                }
                else if (ParentTree.EffectiveColumnDefinitions != CellDefinitions)
                    ParentTree.EffectiveColumnDefinitions = CellDefinitions;
            }
            #endregion

            #region Header and Header Template
            // The header defaults to the bound item only when the item is not the node itself and
            // no cells are shown. On reconnect, the old header is cleared first so a recycled
            // container does not keep showing the previous item.
            if (item != this && !HasCells)
            {
                if (!isFirstTimeConnect)
                    ClearValue(HeaderProperty);
                if (DependencyExtensions.IsUnsetValue(HeaderProperty, this, true))
                    Header = item;
            }
            // HeaderTemplate follows the resolved item template and can become null. A value still
            // present after clearing, such as one from a style or binding, is left untouched.
            if (HeaderTemplate != itemTemplate)
            {
                // Clear value since we want to pick up the change to the property later on if not overriden.
                if (!isFirstTimeConnect)
                    ClearValue(HeaderTemplateProperty);
                if (DependencyExtensions.IsUnsetValue(HeaderTemplateProperty, this, true))
                    HeaderTemplate = itemTemplate;
            }

            #endregion

            // Update has items value
            HasItems = Items.HasItems;

            // A reconnected container may carry IsExpanded from earlier use. A node without items
            // is collapsed so the coercion rule holds.
            if (IsExpanded && !HasItems)
                IsExpanded = false;

            // Set default indent value
            if (!isFirstTimeConnect)
                ClearValue(IndentProperty);
            // Indent is derived from the expander's width unless something else supplies it. This
            // needs the template applied, which happens earlier in Connect.
            if (DependencyExtensions.IsUnsetValue(IndentProperty, this, true))
                SetAutoIndent();

            // Visual states are set before OnConnecting and before IsConnected becomes true. State
            // handlers that skip work for disconnected nodes, such as HandleIsCheckedChanged, get
            // their state applied here instead.
            GoToState();

            OnConnecting();
            IsConnected = true;
        }

        /// <summary>
        /// Transition row into connected state (within tabular control) but not as a child row control. This state is mainly used for 
        /// calculating values within ConnectedRow collection like Max Width.
        /// </summary>
        /// <param name="parentTable">Reference to parent tabular control.</param>
        /// <param name="item"></param>
        /// <param name="addToLogicalTree"></param>
        protected internal override void TemporaryConnect(AdvTabularControl parentTable, object item, bool addToLogicalTree = true)
        {
            TemporaryConnect(parentTable, null, item, addToLogicalTree);
        }

        internal void TemporaryConnect(AdvTabularControl parentTree, AdvTreeNode parentNode, object item, bool addToLogicalTree = true)
        {
            // A repeated temporary connect first clears the values this method sets and drops the
            // logical link, so the calls below start fresh.
            if (IsConnectedTemporarily)
            {
                // Clear all values we are going to set 
                ClearValue(ItemsSourceProperty);
                ClearValue(IsCheckedProperty);
                ClearValue(IsExpandedProperty);
                ClearValue(ItemContainerStyleProperty);
                ClearValue(ItemContainerStyleSelectorProperty);

                // Re-create logical tree if needed
                if (ParentNode != null)
                    ParentNode.RemoveLogicalChild(this);
                else if (ParentTree != null)
                    ParentTree.RemoveLogicalChildInternal(this);
            }

            // The base is told not to touch the logical tree, because that is done here against
            // the parent node or the tree. The flag is then reset until setup completes.
            base.TemporaryConnect(parentTree, item, false);
            IsConnectedTemporarily = false;

            // Re-create logical tree
            if (addToLogicalTree)
            {
                // When requested, the node is attached to its owner's logical tree so that
                // inherited values and resource lookups resolve during measuring.
                if (parentNode != null)
                    parentNode.AddLogicalChild(this);
                else
                    parentTree.AddLogicalChildInternal(this);
            }

            ParentNode = parentNode;

            var container = parentNode != null ? parentNode : (IItemsControl)parentTree;
            ParentNode = parentNode;
            HierarchyLevel = parentNode == null ? 1 : parentNode.HierarchyLevel + 1;

            var itemContainerStyle = container.ItemContainerStyle;
            var styleSelector = container.ItemContainerStyleSelector;
            if (styleSelector != null)
            {
                var style = styleSelector.SelectStyle(item, this);
                if (style != null)
                {
                    itemContainerStyle = style;
                }
            }
            // Unlike Connect, the container style is assigned directly, without checking whether
            // something else supplies Style.
            if (itemContainerStyle != null)
                Style = itemContainerStyle;
            // The owner's ItemContainerStyle is copied only when this node has no value for it, so
            // nested children get the same style.
            if (container.ItemContainerStyle != null && DependencyExtensions.IsUnsetValue(ItemContainerStyleProperty, this, true))
                ItemContainerStyle = container.ItemContainerStyle;

            var itemTemplate = container.ItemTemplate;
            var templateSelector = container.ItemTemplateSelector;

            if (templateSelector != null)
            {
                itemTemplate = templateSelector.SelectTemplate(item, this);
            }

            // The implicit DataTemplate lookup runs on every temporary connect, without the
            // type-change filter that Connect uses. item must not be null here.
            if (itemTemplate == null)
            {
                // Infer containers data template based on item context.
                itemTemplate = TryFindResource(new DataTemplateKey(item.GetType())) as DataTemplate;
                if (itemTemplate != null)
                {
                    // Clear value since we want to pick up the change to the property later on if not overriden.
                    ClearValue(ItemTemplateProperty);
                }
            }
            else if (itemTemplate != ItemTemplate)
            {
                // Clear value since we want to pick up the change to the property later on if not overriden.
                ClearValue(ItemTemplateProperty);
                if (DependencyExtensions.IsUnsetValue(ItemTemplateProperty, this, true))
                {
                    ItemTemplate = itemTemplate;
                }
            }

            var template = itemTemplate as HierarchicalDataTemplate;
            if (template != null)
                ApplyHierarchicalDataTemplate(template);

            #region Items Management/ItemsSource
            if (_Items != null && (!_Items.UsingInternalCollection || ParentTree.VirtualizingMode == VirtualizingMode.Recycling))
                _Items.SetSourceCollection(ItemsSource);
            else if (ItemsSource != null)// only if has it
                Items.SetSourceCollection(ItemsSource);
            if (ItemsSource == null)
            {
                // ItemsSource is not used, check if provider is used
                var provider = item as IEnumerableProvider;
                if (provider != null)
                    Items.SetEnumerationProvider(provider);
            }
            #endregion

            // IsConnectedTemporarily becomes true only after OnConnecting, mirroring how Connect
            // sets IsConnected.
            OnConnecting();

            IsConnectedTemporarily = true;
        }

        // Template values flow to the children. ItemsSource is bound, so each child item resolves
        // its own collection.
        private void ApplyHierarchicalDataTemplate(HierarchicalDataTemplate hierarchicalDataTemplate)
        {
            if (hierarchicalDataTemplate.ItemsSource != null)
                this.SetBinding(ItemsSourceProperty, hierarchicalDataTemplate.ItemsSource);
            if (hierarchicalDataTemplate.ItemTemplateSelector != null)
                ItemTemplateSelector = hierarchicalDataTemplate.ItemTemplateSelector;
            if (hierarchicalDataTemplate.ItemTemplate != null)
                ItemTemplate = hierarchicalDataTemplate.ItemTemplate;
            if (hierarchicalDataTemplate.ItemContainerStyle != null)
                ItemContainerStyle = hierarchicalDataTemplate.ItemContainerStyle;
            // Only a positive count is copied, so a template that leaves AlternationCount at 0
            // does not override an inherited value.
            if (hierarchicalDataTemplate.AlternationCount > 0)
                AlternationCount = hierarchicalDataTemplate.AlternationCount;
        }

        private void EnsureInheritedProperties(AdvTree parentTree, AdvTreeNode parentNode)
        {
            // The parent node is the inheritance source when present, otherwise the tree. Each
            // property is looked up on it by the name string given, so the strings must match the
            // container's property names exactly.
            var container = (object)parentNode ?? parentTree;

            EnsureInheritedProperty(CellSelectProperty, container, "CellSelect");
            EnsureInheritedProperty(ShowRootLinesProperty, container, "ShowRootLines");
            EnsureInheritedProperty(ItemContainerStyleProperty, container, "ItemContainerStyle");
            EnsureInheritedProperty(ItemContainerStyleSelectorProperty, container, "ItemContainerStyleSelector");
            EnsureInheritedProperty(ItemTemplateSelectorProperty, container, "ItemTemplateSelector");
            EnsureInheritedProperty(SelectionBoxTypeProperty, container, "SelectionBoxType");
            EnsureInheritedProperty(CanUserDeleteItemProperty, container, "CanUserDeleteItem");

            // The tree exposes the plural "ShowHorizontalGridLines" while nodes expose
            // "ShowHorizontalGridLine". The name string therefore depends on which kind of
            // container is the source.
            if (parentNode == null)
                EnsureInheritedProperty(ShowHorizontalGridLineProperty, container, "ShowHorizontalGridLines");
            else
                EnsureInheritedProperty(ShowHorizontalGridLineProperty, container, "ShowHorizontalGridLine");

            EnsureInheritedProperty(HorizontalGridLineHeightProperty, container, "HorizontalGridLineHeight");
            EnsureInheritedProperty(HorizontalGridLineBrushProperty, container, "HorizontalGridLineBrush");

            base.EnsureInheritedProperties(parentTree);
        }

        // This must clear the same set of properties that EnsureInheritedProperties sets.
        // Otherwise values from a previous parent survive re-parenting.
        protected override void ClearInheritedProperties()
        {
            ClearValue(CellSelectProperty);
            ClearValue(ShowRootLinesProperty);
            ClearValue(ItemContainerStyleProperty);
            ClearValue(ItemContainerStyleSelectorProperty);
            ClearValue(ItemTemplateSelectorProperty);
            ClearValue(SelectionBoxTypeProperty);
            ClearValue(CanUserDeleteItemProperty);
            ClearValue(ShowHorizontalGridLineProperty);
            ClearValue(HorizontalGridLineHeightProperty);
            ClearValue(HorizontalGridLineBrushProperty);
            base.ClearInheritedProperties();
        }

        /// <summary>
        /// Returns information about node.
        /// </summary>
        /// <returns>A System.String containing node index within parent ItemCollection.</returns>
        public override string ToString()
        {
            if (IsConnected)
            {
                // Root nodes report their index in the tree's container manager, and child nodes
                // their index in the parent's.
                var containerManager = ParentNode != null ? ParentNode.ItemContainerManager : ParentTree.ItemContainerManager;
                int index = containerManager.IndexFromItem(Item);
                var item = Item;
                if (item == this)
                    item = "Item is Node";
                return string.Format("AdvTreeNode: Item Index = {0}, Item = {1}", index, item);
            }
            return "Disconnected Node";
        }

        /// <summary>
        /// Gets the effective ColumnDefinitions for this node. If this node does not have own column definitions this method will return ColumnDefinitions of it's parent.
        /// </summary>
        /// <returns>Instance of <see cref="ColumnDefinitionCollection"/>.</returns>
        protected internal override ColumnDefinitionCollection GetEffectiveCellDefinitions()
        {
            // The nearest ancestor with its own ColumnDefinitions wins, with the tree as the last
            // fallback. With Never, no columns are used at all.
            ColumnDefinitionCollection columnDefinitions = null;
            if (InheritsColumns != AdvTreeNodeInheritsColumnsMode.Never)
            {
                AdvTreeNode parent = ParentNode;
                while (columnDefinitions == null && parent != null)
                {
                    columnDefinitions = parent.ColumnDefinitions;
                    // ColumnsOwner is set as a side effect, which moves the
                    // ColumnDefinitionsChanged subscription to the owner found.
                    if (columnDefinitions != null)
                        ColumnsOwner = parent;
                    else
                        parent = parent.ParentNode;
                }
                if (columnDefinitions == null && ParentTree != null)
                {
                    columnDefinitions = ParentTree.ColumnDefinitions;
                    ColumnsOwner = ParentTree;
                }

                // In IfColumnDataPresent mode, inherited columns are dropped when none of them
                // resolves against this node's data.
                if (columnDefinitions != null && InheritsColumns == AdvTreeNodeInheritsColumnsMode.IfColumnDataPresent && !VerifyHasCellData(columnDefinitions))
                    columnDefinitions = null;
            }
            // An empty collection counts as no columns. The cell panel is collapsed and the owner
            // link is cleared.
            if (columnDefinitions != null && columnDefinitions.Count > 0)
            {
                if (CellPanel != null)
                    CellPanel.Visibility = Visibility.Visible;
            }
            else
            {
                if (CellPanel != null)
                    CellPanel.Visibility = Visibility.Collapsed;
                ColumnsOwner = null;
            }

            GoToHasCellsState();

            return columnDefinitions;
        }

        private void HandleColumnsOwnerColumnsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Cells are reconnected against the owner's new columns after the old ones are
            // released.
            if (CellPanel == null)
                return;
            if (e.OldValue != null)
                CellPanel.Disconnect((ColumnDefinitionCollection)e.OldValue);
            ConnectCells();
        }

        internal ColumnsPresenter GetEffectiveColumnsPresenter()
        {
            if (ColumnsOwner == null)
                return null;
            var node = ColumnsOwner as AdvTreeNode;
            if (node != null)
                return node.ColumnsPresenter;
            // Any owner that is not a node is the tree.
            return ParentTree.ColumnsPresenter;
        }

        /// <summary>
        /// Verifies if row bound object has any cell data if cell binding path or binding is defined.
        /// </summary>
        /// <returns></returns>
        internal bool VerifyHasCellData(ColumnDefinitionCollection cellDefinitions)
        {
            // Returns true at the first column whose path resolves, or at the first column that
            // has no usable path at all. Returns false for a null DataContext, an empty
            // collection, or when no path matches. For example, with columns bound to "Name" and
            // "Size" and data that has only Size, the second column gives true.
            var DataContext = this.DataContext;
            if (DataContext == null)
                return false;
            DataRowView dataRow = DataContext as DataRowView;
            foreach (ColumnDefinition cell in cellDefinitions)
            {
                string path = cell.BindingMemberPath;
                // A Binding's path is used only when it has no RelativeSource and its Source is
                // unset or is the DataContext itself. Any other binding would not read from the
                // row item.
                if (string.IsNullOrEmpty(path))
                {
                    // No binding set
                    if (cell.Binding != null && cell.Binding.Path != null && cell.Binding.RelativeSource == null)
                    {
                        if (cell.Binding.Source == null || cell.Binding.Source == this.DataContext)
                            path = cell.Binding.Path.Path;
                    }
                }
                if (!string.IsNullOrEmpty(path))
                {
                    // For a DataRowView, the path is matched against the table's column names
                    // rather than against CLR properties.
                    if (dataRow != null)
                    {
                        if (dataRow.DataView.Table.Columns[path] != null)
                            return true; // Col found
                    }
                    else
                    {
                        if (DataContext.HasProperty(path))
                            return true; // prop found
                    }
                    // No match...
                }
                else
                {
                    // no path... do not check...
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Gets effective AlternationCount setting by going up the hierarchy.
        /// </summary>
        /// <param name="alternationRoot">Gets the node (either parent or tree) where alternation setting is present.</param>
        /// <returns>Effective value of AlternationCount property based on hierarchy.</returns>
        protected internal int GetEffectiveAlternationCount(out AdvTreeNode alternationRoot)
        {
            // The nearest node that has its own value wins. alternationRoot is null when the value
            // comes from the tree.
            if (!DependencyExtensions.IsUnsetValue(AlternationCountProperty, this, true))
            {
                alternationRoot = this;
                return AlternationCount;
            }
            if (ParentNode != null)
                return ParentNode.GetEffectiveAlternationCount(out alternationRoot);
            alternationRoot = null;
            return ParentTree.AlternationCount;
        }

        private void HandleDeleteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!Items.CanRemove)
                return;

            // An explicit parameter removes just that item. Without one, the selected children are
            // deleted.
            if (e.Parameter != null)
            {
                Items.Remove(e.Parameter);
                e.Handled = true;
            }
            else
            {
                e.Handled = DeleteSelected();
            }
        }

        private void HandleDeleteCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Items.CanRemove;
            if (!e.CanExecute)
                return;

            // The query is left unhandled when this node has no removable selected children, so it
            // can keep routing to an enclosing node or the tree.
            e.CanExecute = SelectedItems.HasItems(); // We have selected items
            e.Handled = e.CanExecute;
        }

        private void HandleValidationErrorEvent(object sender, ValidationErrorEventArgs e)
        {
            // Only errors raised by this node's editor are mirrored onto the Header binding. Cell
            // editors and child nodes are ignored.
            if (e.OriginalSource != _Editor)
                return;

            var b = GetBindingExpression(HeaderProperty);
            if (b == null)
                return;

            // An added error marks the Header binding invalid. A removed error re-runs the
            // binding's rules without updating the source.
            if (e.Action == ValidationErrorEventAction.Added)
                Validation.MarkInvalid(b, e.Error);
            else
                b.ValidateWithoutUpdate();
        }


        // Indent is the expander's width including horizontal margins, and 0 when there is no
        // expander or it is collapsed. For example, a 16 wide expander with 2 margin on each side
        // gives 20.
        private void SetAutoIndent()
        {
            // For big screen resolution around 120 DPI measure may not work because control has been measured already
            // and does not change size with future measure calls. To deal with this potential issue we measure the control
            // always unless it has valid measure already to determine it's desired size.
            if (Expander == null || Expander.Visibility == Visibility.Collapsed)
                Indent = 0;
            else if (Expander.IsMeasureValid)
                Indent = Expander.RenderSize.Width + Expander.Margin.Left + Expander.Margin.Right;
            else
            {
                Expander.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // DesiredSize already includes the margins that the rendered path adds by hand.
                Indent = Expander.DesiredSize.Width;
            }

        }

        // Only realized child nodes in ItemsHost are inspected. A single child that uses the
        // columns, always or through matching data, is enough.
        private bool ShouldSortItemsByColumn()
        {
            if (ItemsHost == null)
                return false;
            foreach (var cell in ItemsHost.Children.OfType<AdvTreeNode>())
            {
                if (cell.InheritsColumns == AdvTreeNodeInheritsColumnsMode.Always)
                    return true;
                if (cell.InheritsColumns == AdvTreeNodeInheritsColumnsMode.IfColumnDataPresent && cell.VerifyHasCellData(ColumnDefinitions))
                    return true;
            }
            return false;
        }

        private void SetupRootLineAdorner()
        {
            // The adorner exists only while all four conditions hold. Loaded, Unloaded, expand,
            // disconnect and ShowRootLines changes all call this method, so it attaches, refreshes
            // or detaches accordingly.
            if (ShowRootLines && IsExpanded && IsConnected && IsLoaded)
            {
                if (RootLineAdorner == null)
                {
                    RootLineAdorner = CreateRootLineAdorner();
                }
                else
                {
                    RootLineAdorner.Refresh();
                }
            }
            else if (RootLineAdorner != null)
            {
                RootLineAdorner.Detatch();
                RootLineAdorner = null;
            }
        }
        /// <summary>
        /// Creates an instance of <see cref="RootLineAdorner"/>. This method can be
        /// overriden in order to provide your own root line adorner implementation.
        /// </summary>
        /// <returns>Instance of root line adorner.</returns>
        protected virtual IRootLineAdorner CreateRootLineAdorner()
        {
            return new RootLineAdorner(this);
        }

        private void GoToState()
        {
            // These state groups are independent, so their order does not matter.
            GoToSelectionBoxState();
            GoToExpandedState();
            GoToHasItemsState();
            GoToIsCheckedState();
            GoToHasCellsState();
        }

        private FrameworkElement _Highlights;

        private CheckBox _CheckBoxInstance;
        private Image _ImageInstance;
        private ContentPresenter _PreHeaderPresenter;
        private EditingContentControl _Editor;

        private ItemContainerManager _ItemContainerManager;
        private bool IsEditableInternal
        {
            // Header editing applies only to nodes without cells that have a Header value.
            get { return IsEditable && CellDefinitions == null && !DependencyExtensions.IsUnsetValue(HeaderProperty, this, true); }
        }

        private void SetupImage(ImageSource imageSource)
        {
            // Before the template is applied, the call is skipped. OnApplyTemplate repeats it with
            // the current value.
            if (!_IsTemplateApplied)
                return;
            if (imageSource != null)
            {
                if (_ImageInstance == null)
                {
                    // A template part named "Image" takes precedence. An image is created only
                    // when the template offers "OptionalElementPanel".
                    _ImageInstance = GetTemplateChild("Image") as Image;
                    if (_ImageInstance == null)
                    {
                        var panel = GetTemplateChild("OptionalElementPanel") as Panel;
                        if (panel != null)
                        {
                            _ImageInstance = new Image();
                            // The margin is taken from Padding at creation time and does not
                            // follow later Padding changes.
                            _ImageInstance.Margin = new Thickness(Padding.Left, Padding.Top, 0, Padding.Bottom);
                            _ImageInstance.Bind(FrameworkElement.VerticalAlignmentProperty, this, "VerticalContentAlignment");
                            _ImageInstance.Bind(Image.SourceProperty, this, "ImageSource");
                            // The image goes right after the check box when one exists, otherwise
                            // first. For this reason OnApplyTemplate runs SetupCheckBox before
                            // SetupImage.
                            var insertIndex = _CheckBoxInstance == null ? 0 : 1;
                            panel.Children.Insert(insertIndex, _ImageInstance);
                        }
                    }
                }
                if (_ImageInstance != null)
                    _ImageInstance.Visibility = Visibility.Visible;
            }
            else if (_ImageInstance != null)
                _ImageInstance.Visibility = Visibility.Collapsed;
        }

        private void SetupCheckBox(AdvTreeNodeCheckBoxType checkBoxType)
        {
            if (!_IsTemplateApplied)
                return;
            if (checkBoxType != AdvTreeNodeCheckBoxType.None)
            {
                if (_CheckBoxInstance == null)
                {
                    // A template part named "CheckBox" takes precedence over a created one.
                    _CheckBoxInstance = GetTemplateChild("CheckBox") as CheckBox;
                    if (_CheckBoxInstance == null)
                    {
                        var panel = GetTemplateChild("OptionalElementPanel") as Panel;
                        if (panel != null)
                        {
                            _CheckBoxInstance = new CheckBox();
                            _CheckBoxInstance.Bind(FrameworkElement.VerticalAlignmentProperty, this, "VerticalContentAlignment");
                            // The binding is two-way so that clicking the box updates IsChecked
                            // and raises Checked or Unchecked.
                            _CheckBoxInstance.Bind(ToggleButton.IsCheckedProperty, this, "IsChecked", BindingMode.TwoWay);
                            _CheckBoxInstance.Margin = new Thickness(Padding.Left, Padding.Top, 0, Padding.Bottom);
                            // The check box always goes first in the optional panel.
                            panel.Children.Insert(0, _CheckBoxInstance);
                        }
                    }
                }
                if (_CheckBoxInstance != null)
                {
                    _CheckBoxInstance.Visibility = Visibility.Visible;
                    // Only the ThreeState type allows the indeterminate (null) value from the box
                    // itself.
                    _CheckBoxInstance.IsThreeState = checkBoxType == AdvTreeNodeCheckBoxType.ThreeState;
                }
            }
            else if (_CheckBoxInstance != null)
                _CheckBoxInstance.Visibility = Visibility.Collapsed;
        }

        private void SetupPreHeader()
        {
            // The presenter is created at most once and is never removed. Later changes flow
            // through its bindings.
            if (!_IsTemplateApplied || _PreHeaderPresenter != null)
                return;

            if (PreHeader == null && PreHeaderTemplate == null)
                return;

            var panel = GetTemplateChild("OptionalElementPanel") as Panel;
            if (panel == null)
                return;
            _PreHeaderPresenter = new ContentPresenter();
            _PreHeaderPresenter.Bind(ContentPresenter.ContentProperty, this, "PreHeader");
            _PreHeaderPresenter.Bind(ContentPresenter.ContentTemplateProperty, this, "PreHeaderTemplate");
            _PreHeaderPresenter.Bind(FrameworkElement.VerticalAlignmentProperty, this, "VerticalContentAlignment");
            // Appended last, so it follows any check box or image inserted at the front.
            panel.Children.Add(_PreHeaderPresenter);
        }

        private void HandleColumnDefinitionsChanged(ColumnDefinitionCollection oldCollection, ColumnDefinitionCollection newCollection)
        {
            // Changes are ignored until the node knows its tree. Connect replays the current value
            // on the first connect.
            if (ParentTree == null) return;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= HandleColumnDefinitionsCollectionChanged;
                oldCollection.ColumnedItems.Remove(Items);
            }
            if (newCollection != null)
            {
                // A collection without a logical parent is added to the tree's logical tree and
                // bound to its DataContext, so bindings inside column definitions resolve.
                if (newCollection.Parent == null)
                {
                    ParentTree.AddLogicalChildInternal(newCollection); // IMPORTANT: So DataContext is inherited
                    newCollection.Bind(FrameworkContentElement.DataContextProperty, ParentTree, FrameworkElement.DataContextProperty);
                }
                newCollection.CollectionChanged += HandleColumnDefinitionsCollectionChanged;
                EffectiveColumnDefinitions = newCollection;
            }
            else if (EffectiveColumnDefinitions == oldCollection)
            {
                EffectiveColumnDefinitions = null;
            }

            var h = ColumnDefinitionsChanged;
            if (h != null)
                h(this, new DependencyPropertyChangedEventArgs(ColumnDefinitionsProperty, oldCollection, newCollection));

            // The header presenter and items host layout follow the new columns.
            EnsureColumnsPresenter();
        }

        private void HandleColumnSortChanged(object sender, ColumnSortChangingEventArgs e)
        {
            // A column that is None or Unsortable reports Descending, but isUnsortedDirection
            // marks the request as removing the sort.
            var direction = e.Column.ColumnSort == ColumnSort.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
            var isUnsortedDirection = e.Column.ColumnSort == ColumnSort.None || e.Column.ColumnSort == ColumnSort.Unsortable;

            var args = new SortByColumnRequestedEventArgs(SortByColumnRequestedEvent, e.Column, e.Column.GetPropertyNameForSortDescription(), direction, isUnsortedDirection, this);
            RaiseEvent(args);

            // The column's sort change is cancelled unless some handler of SortByColumnRequested
            // marks it handled.
            e.Cancel = !args.Handled;
        }


        private void HandleColumnDefinitionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Column collection changes are ignored until the template exists and the node is
            // connected.
            if (!_IsTemplateApplied || !IsConnected)
                return;
            EnsureColumnsPresenter();
        }

        private void EnsureColumnsPresenter()
        {
            // The presenter is only set up for expanded nodes. HandleIsExpandedChanged calls this
            // again on expand.
            if (!_IsTemplateApplied || !IsExpanded) return;
            if (ColumnDefinitions != null)
            {
                if (ColumnsPresenter == null)
                {
                    ColumnsPresenter = GetTemplateChild("ColumnsPresenter") as ColumnsPresenter;
                    if (ColumnsPresenter != null)
                    {
                        ColumnsPresenter.ColumnsOwner = this;
                        // The header presenter shows and hides together with the child items host.
                        ColumnsPresenter.Bind(VisibilityProperty, ItemsHost, "Visibility");
                        ColumnsPresenter.HeaderHeightChanged += HandleColumnsPresenterHeaderHeightChanged;
                        // The items host is offset only once the header has a height. Otherwise
                        // HeaderHeightChanged does it later.
                        if (ColumnsPresenter.HeaderHeight > 0)
                            SetupItemsHostForColumnsPresenter(ColumnsPresenter);
                    }
                }
                else
                {
                    ColumnsPresenter.Bind(VisibilityProperty, ItemsHost, "Visibility");
                }
            }
            else
            {
                // After columns are removed, the items host margin and width bindings are reset
                // before the header is hidden. SetupItemsHostForColumnsPresenter sees no
                // ColumnDefinitions here and clears them.
                if (ColumnsPresenter != null)
                {
                    SetupItemsHostForColumnsPresenter(ColumnsPresenter);
                    ColumnsPresenter.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void HandleColumnsPresenterHeaderHeightChanged(object sender, EventArgs e)
        {
            var presenter = (ColumnsPresenter)sender;
            SetupItemsHostForColumnsPresenter(presenter);
        }

        private void SetupItemsHostForColumnsPresenter(ColumnsPresenter columnsPresenter)
        {
            var itemsHost = ItemsHost;
            if (itemsHost == null) return;
            if (ColumnDefinitions != null)
            {
                // The items host is pushed below the header and inside the presenter's border. For
                // example, header height 24, label height 0 and top border 1 add 25 to the top
                // margin.
                var m = columnsPresenter.Margin;
                m.Top += (columnsPresenter.HeaderHeight + columnsPresenter.LabelHeight + columnsPresenter.BorderThickness.Top);
                m.Left += columnsPresenter.BorderThickness.Left;
                m.Bottom += columnsPresenter.BorderThickness.Bottom;
                m.Right += columnsPresenter.BorderThickness.Right;
                itemsHost.Margin = m;
                itemsHost.ClipToBounds = true;
                itemsHost.Bind(FrameworkElement.HorizontalAlignmentProperty, columnsPresenter, "HorizontalAlignment");
                // Width follows the presenter's items panel when there is one, so children line up
                // with the header cells.
                var widthSource = columnsPresenter.ItemsHost ?? (DependencyObject)columnsPresenter;
                // ActualWidth may be critical here as items host might be using star sizing based on
                // size of columns presenter... so we want to deal with that setting width as much as we can.
                // Ideally Width == ActualWidth when bound, and can be dynamically something we can adjust as needed.
                itemsHost.Bind(FrameworkElement.WidthProperty, widthSource, "ActualWidth");
            }
            else
            {
                itemsHost.ClearValue(MarginProperty);
                itemsHost.ClearValue(WidthProperty);
                itemsHost.ClearValue(HorizontalAlignmentProperty);
                itemsHost.ClearValue(ClipToBoundsProperty);
            }
        }

        private void SetupEditor()
        {
            if (!IsEditable)
                return;
            // Nodes with cells edit through their cells, so no header editor is wired.
            if (HasCells)
                return; // Do not individually edit.
            // The editor is wired only once, so the handlers below and the Validation.ErrorEvent
            // handler are never added twice.
            if (_Editor != null)
                return;

            _Editor = GetTemplateChild("Editor") as EditingContentControl;
            if (_Editor == null)
                return;
            _Editor.IsKeyboardFocusWithinChanged += (a, b) =>
            {
                // Losing keyboard focus commits the edit. When focus must be kept on errors, the
                // commit happens only if validation passes.
                if (!_Editor.IsKeyboardFocusWithin)
                {
                    bool cancommit = true;
                    if (KeepKeyboardFocusWhenHasErrorInternal)
                        cancommit = Validate();
                    if (cancommit)
                        CommitEdit(true);
                }
            };
            _Editor.IsEditingChanged += (a, b) => IsEditing = _Editor.IsEditing;
            _Editor.IsDirtyChanged += (a, b) => IsDirty = _Editor.IsDirty;

            _Editor.EditCommitted += (a, b) => OnEditCommitted();
            AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(HandleValidationErrorEvent));
        }

        private void HandleItemsSourceChanged(IEnumerable oldList, IEnumerable newList)
        {
            // HasItems is updated even while disconnected. The source itself is pushed only when
            // connected, because Connect pushes it otherwise.
            HasItems = newList != null && newList.HasItems();
            if (IsConnected)
                Items.SetSourceCollection(newList);
        }

        private void HandleItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Elements added directly to the internal collection become logical children of this
            // node. They are removed again when they are used as their own containers.
            if (Items.UsingInternalCollection && e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var newItem in e.NewItems.OfType<FrameworkElement>())
                    this.AddLogicalChild(newItem);
            }
            HasItems = Items.HasItems;

            if (IsConnected)
                OnItemsChanged(e);
            if (RootLineAdorner != null)
            {
                // Root lines are refreshed after layout settles, at ApplicationIdle. The adorner
                // is checked again because it may have been detached in the meantime.
                Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (RootLineAdorner != null)
                            RootLineAdorner.Refresh();
                        foreach (var child in GetChildNodes(true, false))
                        {
                            if (child.RootLineAdorner != null)
                                child.RootLineAdorner.Refresh();
                        }
                    }), DispatcherPriority.ApplicationIdle);
            }
        }

        private ItemsCollection CreateItemsCollection()
        {
            // Every change to Items, including filter and source changes, goes through
            // HandleItemsChanged.
            var items = new ItemsCollection(this);
            ((INotifyCollectionChanged)items).CollectionChanged += HandleItemsChanged;
            return items;
        }

        private void HandleEditorSettingsChanged(EditorSettings oldSettings, EditorSettings newSettings)
        {
            // Any local EditorStyle is replaced by the one from the new settings unless another
            // source supplies it. newSettings must not be null.
            ClearValue(EditorStyleProperty);
            if (DependencyExtensions.IsUnsetValue(EditorStyleProperty, this, true))
                EditorStyle = newSettings.GetEditorStyle(this);
        }

        private void HandleIsExpandedChanged(bool newIsExpanded)
        {
            // Expanded and Collapsed are raised only for connected nodes. The visual state is
            // updated in every case.
            if (IsConnected || IsConnectedTemporarily)
            {
                if (newIsExpanded)
                {
                    EnsureColumnsPresenter();
                    OnExpanded();
                }
                else
                {
                    OnCollapsed();
                }
                SetupRootLineAdorner();
                InvalidateMeasure();// Force re-measure after expand. This is needed when 2nd level nodes are expanded differently.
            }
            GoToExpandedState();
        }

        private ItemsCollection _Items;
        private ColumnDefinitionCollection _EffectiveColumnDefinitions;

        private void HandleIsCheckedChanged(bool? newIsChecked)
        {
            // Disconnected nodes skip both the events and the visual state. Connect applies the
            // state through GoToState.
            if (!IsConnected && !IsConnectedTemporarily)
                return;

            // A null (indeterminate) value raises neither Checked nor Unchecked.
            if (newIsChecked != null)
            {
                if (newIsChecked == true)
                    OnChecked();
                else
                    OnUnchecked();
            }
            GoToIsCheckedState();
        }

        private void GoToExpandedState()
        {
            VisualStateManager.GoToState(this, (IsExpanded ? "Expanded" : "Collapsed"), true);
        }

        private void GoToSelectionBoxState()
        {
            if (ParentTree == null)
                return;

            // The state follows the tree's SelectionBoxType. This node's own SelectionBoxType
            // change only triggers the refresh.
            AdvTreeSelectionBoxType selectionBoxType = ParentTree.SelectionBoxType;
            string state;
            if (selectionBoxType == AdvTreeSelectionBoxType.None)
                state = "NoSelectionBox";
            else if (selectionBoxType == AdvTreeSelectionBoxType.Contained)
                state = "ContainedSelectionBox";
            else
                state = "FullSelectionBox";

            VisualStateManager.GoToState(this, state, false);
            SetupSelectionBox();
        }

        private void GoToHasItemsState()
        {
            // Before the template is applied there are no states to go to. OnApplyTemplate and
            // Connect call this again later.
            if (!_IsTemplateApplied)
                return;
            VisualStateManager.GoToState(this, (HasItems ? "HasItems" : "NoItems"), false);
        }

        private void GoToHasCellsState()
        {
            VisualStateManager.GoToState(this, (HasCells ? "HasCells" : "NoCells"), false);
        }

        private void GoToIsCheckedState()
        {
            // The state names must match the TemplateVisualState declarations on the class,
            // including the "Indeterminant" spelling.
            if (IsChecked != null)
                VisualStateManager.GoToState(this, (IsChecked.Value ? "Checked" : "Unchecked"), true);
            else
                VisualStateManager.GoToState(this, "Indeterminant", true);
        }

        private void SetupBackgroundBorder()
        {
            var background = GetTemplateChild("BackgroundBorder") as Border;
            if (background == null)
                return;

            // The background extends left over the indentation by the node's tree indent. For
            // example, a TreeIndent of 20 gives a margin of -20. A NaN indent, from Indent's NaN
            // default, falls back to 0.
            var left = -TreeIndent;
            if (double.IsNaN(left))
                left = 0;
            background.Margin = new Thickness(left, 0, 0, 0);
        }

        private void SetupSelectionBox()
        {
            SetupBackgroundBorder();

            if (_Highlights == null)
                return;

            double left = 0;
            double right = 0;
            
            // Only the Full box type stretches the highlight across the indentation.
            if (ParentTree.SelectionBoxType == AdvTreeSelectionBoxType.Full)
            {
                left = -TreeIndent;
                if (double.IsNaN(left))
                    left = 0;
            }

            var cellDefinitions = CellDefinitions;
            // When grid lines are shown, the highlight stops 1 unit short on the right so the line
            // stays visible.
            if (cellDefinitions != null && cellDefinitions.ShowGridLines)
                right = 1;
            _Highlights.Margin = new Thickness(left, 0, right, 0);
        }

        #region IColumnsOwner Members

        internal IItemsHost ColumnsOwner
        {
            get { return _ColumnsOwner; }
            set
            {
                if (value == _ColumnsOwner)
                    return;

                // The owner is always either the tree or a node, and the subscription follows the
                // owner so column changes reconnect the cells.
                if (_ColumnsOwner != null)
                {
                    var p = _ColumnsOwner as AdvTree;
                    if (p != null)
                        p.ColumnDefinitionsChanged -= HandleColumnsOwnerColumnsChanged;
                    else
                        ((AdvTreeNode)_ColumnsOwner).ColumnDefinitionsChanged -= HandleColumnsOwnerColumnsChanged;
                }
                _ColumnsOwner = value;
                if (_ColumnsOwner != null)
                {
                    var p = _ColumnsOwner as AdvTree;
                    if (p != null)
                        p.ColumnDefinitionsChanged += HandleColumnsOwnerColumnsChanged;
                    else
                        ((AdvTreeNode)_ColumnsOwner).ColumnDefinitionsChanged += HandleColumnsOwnerColumnsChanged;
                }
            }
        }

        private IItemsHost _ColumnsOwner;

        #endregion

        /// <summary>
        /// Gets the height that control has once rendered.
        /// If control is not rendered it will evaluate desired height.
        /// </summary>
        /// <returns>Gets the overall height the node has.</returns>
        protected internal override double StackingHeight
        {
            get
            {
                double height;
                // This is the height of the node's own row, without its expanded children. Render
                // sizes of 2 or less count as not rendered. For example, a render height of 80
                // with no margins and an items host of 50 gives 30.
                if (IsMeasureValid && RenderSize.Height > 2)
                {
                    height = RenderSize.Height + Margin.Top + Margin.Bottom;
                    if (ItemsHost != null && ItemsHost.RenderSize.Height > 0)
                        height -= ItemsHost.RenderSize.Height;
                }
                else
                {
                    // The fallback measures the node with unlimited size, which is a layout side
                    // effect. The items host's margins stay in the row height, because they hold
                    // the column header area. For example, a desired height of 120 with an items
                    // host desired height of 100 and top margin 25 gives 120 - 75 = 45.
                    Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    height = DesiredSize.Height;
                    if (ItemsHost != null && ItemsHost.DesiredSize.Height > 0)
                        height -= (ItemsHost.DesiredSize.Height - ItemsHost.Margin.Top - ItemsHost.Margin.Bottom);
                }
                return height;
            }
        }

        /// <summary>
        /// Gets node indentation based on it's level.
        /// </summary>
        internal double TreeIndent
        {
            get
            {
                // Children that use their parent's own columns start at 0, because they sit under
                // that parent's header. Otherwise the indent accumulates per level. For example,
                // tree padding 4 and parent Indent 20 give a child 24. NaN propagates and is
                // handled by callers.
                if (ParentNode != null)
                {
                    if (ColumnsOwner == ParentNode)
                        return 0;
                    return ParentNode.TreeIndent + ParentNode.Indent;
                }
                return ParentTree.Padding.Left;
            }
        }

        internal FrameworkElement SelectionBoxContainer
        {
            get { return _Highlights; }
        }

        internal void InvalidateSelectionBoxState()
        {
            GoToSelectionBoxState();
            // The refresh recurses only into realized children of expanded nodes that have items.
            if (!HasItems)
                return;
            var panel = ItemsHost;
            if (panel == null)
                return;
            foreach (var node in panel.Children.OfType<AdvTreeNode>())
                node.InvalidateSelectionBoxState();
        }

        #region Event Handling Methods
        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            GoToHasItemsState();

            var args = new ItemsChangedRoutedEventArgs(ItemsChangedEvent, e, this);
            RaiseEvent(args);
        }

        protected virtual void OnExpanded()
        {
            var args = new RoutedEventArgs(ExpandedEvent, this);
            RaiseEvent(args);
        }

        protected virtual void OnCollapsed()
        {
            var args = new RoutedEventArgs(CollapsedEvent, this);
            RaiseEvent(args);
        }

        protected virtual void OnChecked()
        {
            var args = new RoutedEventArgs(CheckedEvent, this);
            RaiseEvent(args);
        }

        protected virtual void OnUnchecked()
        {
            var args = new RoutedEventArgs(UncheckedEvent, this);
            RaiseEvent(args);
        }

        /// <summary>
        /// Called when editing of node is beginning.
        /// </summary>
        /// <param name="args">Instance of routed event arguments.</param>
        protected virtual void OnEditBeginning(RoutedEventArgs args)
        {
            RaiseEvent(args);
        }

        /// <summary>
        /// Called when editing of node has ended.
        /// </summary>
        protected virtual void OnEditCommitted()
        {
            var args = new RoutedEventArgs(EditCommittedEvent, this);
            RaiseEvent(args);
        }

        /// <summary>
        /// Called when node processes the delete selected command.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnDeletingSelectedItems(RoutedEventArgs args)
        {
            RaiseEvent(args);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Removes specified item from the child items if it can be removed.
        /// </summary>
        /// <param name="item">Item to remove.</param>
        public void Remove(object item)
        {
            // Items that are not children, or a collection that cannot remove, make this a silent
            // no-op.
            if (Items.Contains(item) && Items.CanRemove)
                Items.Remove(item);
        }

        /// <summary>
        /// Deletes the selected items that belong to this node.
        /// </summary>
        /// <returns>True if any item was removed.</returns>
        public bool DeleteSelected()
        {
            if (!Items.CanRemove || ParentTree == null)
                return false;

            var args = new RoutedEventArgs(DeletingSelectedItemsEvent, this);
            OnDeletingSelectedItems(args);
            // A handler that marks the event handled cancels the deletion.
            if (args.Handled)
                return false;

            bool removed = false;
            if (ParentTree.SelectionMode == SelectionMode.Single)
            {
                var selectedItem = ParentTree.SelectedItem;
                if (selectedItem != null && Items.Contains(selectedItem))
                {
                    Items.Remove(selectedItem);
                    removed = true;
                }
            }
            else
            {
                // The selection is copied first, because removing items can change SelectedItems
                // during enumeration.
                foreach (var selectedItem in ParentTree.SelectedItems.OfType<object>().ToArray())
                {
                    if (Items.Contains(selectedItem))
                    {
                        Items.Remove(selectedItem);
                        removed = true;
                    }
                }
            }
            return removed;
        }

        /// <summary>
        /// Sorts child items by specified column.
        /// </summary>
        /// <param name="column">Column to sort by.</param>
        /// <param name="direction">Sort direction.</param>
        /// <param name="clear">Whether to clear existing sorting.</param>
        public virtual void SortByColumn(ColumnDefinition column, ListSortDirection direction, bool clear = false)
        {
            // Sorting requires this node's own ColumnDefinitions, not inherited ones.
            if (ColumnDefinitions == null)
                throw new InvalidOperationException("Cannot sort by column, there are no column definitions.");

            if (direction == ListSortDirection.Ascending)
                column.ColumnSort = ColumnSort.Ascending;
            else
                column.ColumnSort = ColumnSort.Descending;
            // Priority 1 makes this column the primary sort key.
            column.SortPriorityLevel = 1;
        }

        /// <summary>
        /// Gets the child nodes of this node.
        /// </summary>
        /// <param name="includeDescendents">True to include all descendant nodes.</param>
        /// <param name="includeUnRealized">True to include containers that are not visible.</param>
        /// <returns>Child nodes.</returns>
        public IEnumerable<AdvTreeNode> GetChildNodes(bool includeDescendents, bool includeUnRealized)
        {
            // Without an items host there are no realized children to report, even when unrealized
            // ones are requested.
            if (ItemsHost == null)
                yield break;

            IEnumerable containers;
            if (includeUnRealized)
                containers = ItemContainerManager.AllContainers;
            else
                containers = ItemContainerManager.VisibleContainers;

            foreach (var node in containers.Cast<AdvTreeNode>())
            {
                // Order is depth-first: each node comes before its descendants.
                yield return node;
                if (includeDescendents)
                {
                    foreach (var descendant in node.GetChildNodes(true, includeUnRealized))
                        yield return descendant;
                }
            }
        }

        /// <summary>
        /// Begins editing session with specified initial value.
        /// </summary>
        /// <param name="initialValue">Initial editor value.</param>
        /// <returns>True if editing has begun.</returns>
        public bool BeginEdit(string initialValue)
        {
            if (!IsEditable || _Editor == null || IsEditing)
                return false;

            var args = new RoutedEventArgs(EditBeginningEvent, this);
            OnEditBeginning(args);
            if (args.Handled)
                return false;

            // The editing template is reset each time, so an EditTemplate removed since the last
            // edit no longer applies.
            _Editor.ClearValue(EditingContentControl.EditingTemplateProperty);
            if (EditTemplate != null)
                _Editor.EditingTemplate = EditTemplate;
            _Editor.BeginEdit(initialValue);
            return true;
        }

        /// <summary>
        /// Expands this node and its children down to specified hierarchy level.
        /// </summary>
        /// <param name="level">Hierarchy level to expand to, 0 expands all levels.</param>
        public void ExpandToLevel(int level = 0)
        {
            // Level 0 expands the whole subtree. Otherwise nodes deeper than level are left as
            // they are. For example, ExpandToLevel(2) on a level 1 node expands it and its level 2
            // children, which then stop.
            if (!HasItems || (HierarchyLevel > level && level > 0))
                return;

            IsExpanded = true;
            if (HierarchyLevel == level)
                return;

            var containerManager = ItemContainerManager as AdvTreeNodeItemContainerManager;
            if (containerManager == null)
                return;
            foreach (AdvTreeNode node in containerManager.AllContainersTemporary)
            {
                if (node.HasItems)
                    node.ExpandToLevel(level);
            }
        }

        /// <summary>
        /// Collapses this node and optionally all of its expanded descendants.
        /// </summary>
        /// <param name="deep">True to collapse expanded descendants as well.</param>
        public void Collapse(bool deep)
        {
            if (deep)
            {
                var containerManager = ParentTree.ItemContainerManager as AdvTreeItemContainerManager;
                if (containerManager != null)
                {
                    // Expanded descendants are collapsed before this node, and each one recurses
                    // with deep as well.
                    foreach (AdvTreeNode node in containerManager.GetExpandedNodes(this, true))
                        node.Collapse(deep);
                }
            }
            IsExpanded = false;
        }
        #endregion

        #region MouseClick / Keyboard Overrides

        /// <summary>
        /// Occurs when the left mouse button is clicked while the mouse pointer is over the row control. Left click can also
        /// be performed by a keyboard.
        /// </summary>
        protected override void HandleClick(MouseButtonEventArgs e)
        {
            // Clicks below the node's own row, in the child area, are ignored.
            if (!HitTestRow(e.GetPosition(this)))
                return;
            if (IsEditing || IsCellEditingWithin)
                return;
            if (e.Handled && !SelectOnHandledMouseEvent)
                return;

            // A real click lets the active item follow focus again, undoing the flag set on mouse
            // down.
            ParentTable.ActiveItemHelper.ActiveItemShouldNotFollowFocus = false;

            bool wasSelected = IsSelected;
            base.HandleClick(e);
            if (IsSelected)
            {
                var f = Keyboard.FocusedElement as AdvTreeNode;
                // Focus inside the node, such as in its editor or check box, counts as the node
                // having focus.
                if (f == null && Keyboard.FocusedElement != null)
                    f = ((DependencyObject)Keyboard.FocusedElement).GetVisualParent<AdvTreeNode>(null, true);
                // When focus cannot be set right away, one more attempt is posted to the
                // dispatcher.
                if (f != this && !Focus())
                {
                    Dispatcher.BeginInvoke(new Func<bool>(base.Focus));
                }
            }

            if (!IsEditableInternal)
                return; // It's not editable right now...

            // With an editor, the click must land inside it. Without one, anywhere in the row
            // counts.
            bool hitEditor = _Editor != null ? _Editor.IsPointWithin(e.GetPosition(_Editor)) : HitTestRow(e.GetPosition(this));

            if (!hitEditor)
                return; // Cannot begin edit here...
            // wasSelected is the state before base.HandleClick, so a trigger mode that needs a
            // second click on a selected node behaves correctly.
            hitEditor = AdvCellControl.CanBeginEdit(e.RoutedEvent, BeginEditTriggerMode, wasSelected);
            if (!hitEditor)
                return;

            // Mouse capture is released so the editor can receive input.
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            e.Handled = true;
            BeginEdit();
        }

        /// <summary>
        /// Called before the PreviewMouseLeftButtonDown event occurs.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // Nodes with cells leave edit handling to their cells.
            if (HasCells)
                return;
            if (!IsEditableInternal || IsEditing)
                return;
            // Mouse buttons that the tree's MouseSelectMode does not use for selection are
            // ignored.
            if (ParentTable.MouseSelectMode == MouseSelectMode.LeftUp && e.LeftButton != MouseButtonState.Pressed)
                return;
            if (ParentTable.MouseSelectMode == MouseSelectMode.Right && e.RightButton != MouseButtonState.Pressed)
                return;

            if (!HitTestRow(e.GetPosition(this)))
                return;

            var activeRow = ParentTable.GetActiveRow();
            // Another row's pending edit is committed before this node takes over. If that row
            // must keep focus because of an error, the press is swallowed so this node is not
            // selected.
            if (activeRow != this && activeRow != null)
            {
                if (activeRow.IsDirty)
                    activeRow.CommitEdit(DataGridEditingUnit.Row, true);
                if (activeRow.KeepKeyboardFocusWhenHasErrorInternal)
                {
                    if (Validation.GetHasError(activeRow) || activeRow.HasError) // focus not changed because of error
                        e.Handled = true;
                    // Mark event handled so click event doesn't occur on this item
                    // This prevents select/deselect operation from getting performed.
                }
            }

            // When the press goes through, the active item stops following focus unless selection
            // on handled mouse events is enabled.
            if (!e.Handled)
                ParentTable.ActiveItemHelper.ActiveItemShouldNotFollowFocus = !SelectOnHandledMouseEvent;

        }

        /// <summary>
        /// Called before the MouseDoubleClick event occurs.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (IsEditing || IsCellEditingWithin)
                return;
            if (!HitTestRow(e.GetPosition(this)))
                return;


            // Check if click is not on expander button...
            if (Expander != null)
            {
                // Double clicks on the expander button are left to the button.
                if (Expander.IsPointWithin(e.GetPosition(Expander)))
                    return;
            }
            if (IsEditableInternal && AdvCellControl.CanBeginEdit(e.RoutedEvent, BeginEditTriggerMode, IsSelected))
            {
                if (_Editor == null || _Editor.IsPointWithin(e.GetPosition(_Editor)))
                {
                    e.Handled = true;
                    BeginEdit();
                }
            }

            // Beginning an edit consumes the double click, so it never also toggles expansion.
            if (e.Handled || !ParentTree.DoubleClickExpandsNode)
                return;
            // Expanding is always allowed. Collapsing needs CanUserCollapse.
            if (!(HasItems && (!IsExpanded || CanUserCollapse)))
                return;

            // In cell-select mode on a selectable node, the double click is left for the cells.
            if (!CellSelect || !IsSelectable)
            {
                IsExpanded = !IsExpanded;
                e.Handled = true;
            }

        }

        /// <summary>
        /// Called when a key is pressed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys are processed only when not editing, and only when they come from this node
            // rather than from a nested child node.
            bool keyHandled = !IsEditing;
            if (keyHandled)
            {
                // Make sure source is this node, not child node.
                var node = e.OriginalSource as AdvTreeNode;
                if (node == null)
                    node = ((DependencyObject)e.OriginalSource).GetVisualParent<AdvTreeNode>(null, true);
                keyHandled = node == this;
            }

            if (keyHandled)
            {
                // In Multiple selection mode, Enter toggles selection instead of expansion.
                if (e.Key == Key.Return)
                {
                    // Expansion command is only processed if there are children
                    // and the CanUserCollapse property is true.

                    if (CanUserCollapse && HasItems && ParentTree.SelectionMode != SelectionMode.Multiple)
                    {
                        // toggle expansion
                        IsExpanded = !IsExpanded;
                        e.Handled = true;
                    }
                    else if (IsSelectableInternal && ParentTable.SelectionMode == SelectionMode.Multiple)
                    {
                        // toggle selection
                        IsSelected = !IsSelected;
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Space)
                {
                    if (CheckBox != AdvTreeNodeCheckBoxType.None && !AreCellsSelectable)
                    {
                        // A null value stays null. Otherwise the value is flipped: true becomes
                        // false and false becomes true.
                        IsChecked = IsChecked == null ? (bool?)null : !(bool)IsChecked;
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Right)
                {
                    // Right and Left are left to cell navigation when the node has cells and
                    // CellSelect is on.
                    if (HasItems && !IsExpanded && CanUserCollapse && (!HasCells || !CellSelect))
                    {
                        IsExpanded = true;
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Left)
                {
                    if (HasItems && IsExpanded && CanUserCollapse)
                    {
                        if (!HasCells || !CellSelect)
                        {
                            IsExpanded = false;
                            e.Handled = true;
                        }
                    }
                }
            }
            // Keys not consumed here fall through to row navigation in the base class.
            if (!e.Handled)
                base.OnKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            if (IsEditing)
                return;
            // Only process input that originates from this node.
            var node = e.OriginalSource as AdvTreeNode;
            if (node == null)
                node = ((DependencyObject)e.OriginalSource).GetVisualParent<AdvTreeNode>(null, true);
            if (node != this)
                return;
            // Input is marked handled whenever non-whitespace text can begin an edit, even when
            // the check below then prevents the edit.
            e.Handled = IsEditable && !string.IsNullOrWhiteSpace(e.Text) && AdvCellControl.CanBeginEdit(e.RoutedEvent, BeginEditTriggerMode, IsSelected);
            if (e.Handled)
            {
                string initialValue = e.Text;
                if (string.IsNullOrWhiteSpace(initialValue))
                    initialValue = null;
                // isWhiteSpace stays true only when every character is a letter, digit or
                // punctuation. For example, "a" begins an edit, while "+" (a symbol) is swallowed
                // without one.
                var isWhiteSpace = true;
                foreach (char c in initialValue)
                {
                    if (!(char.IsLetterOrDigit(c) || char.IsPunctuation(c)))
                        isWhiteSpace = false;
                }
                if (isWhiteSpace)
                    BeginEdit(initialValue);
            }
        }

        /// <summary>
        /// Called when whether keyboard focus is within our tree, changes.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            // Only do need to commit or cancel changes for nodes that do not contain cells
            // because this state only applies to header.

            if (!IsKeyboardFocusWithin)
            {
                // Leaving the node commits a dirty header edit and cancels a clean one.
                if (IsEditing && !HasCells)
                {
                    if (IsDirty)
                        CommitEdit(true);
                    else
                        CancelEdit();
                }
            }
        }
        #endregion

        #region NodeControl Common Overrides

        /// <summary>
        /// Initializes item with CellDefinitions or Cells collection. Note that while using CellDefinitions and columns return false
        /// OnHandledMouseClick needs to be overriden by test cell selection mouse arguments as right clicking on selected cells must preserve
        /// active row.
        /// </summary>
        protected internal override bool AreCellsSelectable
        {
            get
            {
                // Cells are selectable only for a selectable node with CellSelect on and at least
                // one cell definition.
                return IsSelectable && CellSelect && CellDefinitions != null && CellDefinitions.Count > 0;
            }
        }

        /// <summary>
        /// Moves focus from current node to specific node as a result of user navigation. Current implementation
        /// also selects or deselects the node and all row cells depending on whether user is extending selection.
        /// </summary>
        /// <param name="navigatingDirection">Indicates node navigation direction.</param>
        /// <param name="updateSelection">True if extending selection.</param>
        /// <param name="shouldDoExtendedSelection">Indicates whether selection should be extended.</param>
        protected internal override void NavigateTo(NavigationDirection navigatingDirection, bool updateSelection, bool shouldDoExtendedSelection = false)
        {
            bool navigationHandled = true;
            // With a check box in cell-select mode, moving right or arriving with no focused
            // column first puts focus on the check box, and the base navigation is skipped.
            if (AreCellsSelectable && CheckBox != AdvTreeNodeCheckBoxType.None && _CheckBoxInstance != null)
            {
                if (navigatingDirection != NavigationDirection.Left)
                {
                    if (navigatingDirection == NavigationDirection.Right || CellDefinitions.FocusedColumn == null)
                    {
                        _CheckBoxInstance.Focus();
                        CellDefinitions.FocusedColumn = null;
                        navigationHandled = false;
                    }
                }
            }
            if (navigationHandled)
                base.NavigateTo(navigatingDirection, updateSelection, shouldDoExtendedSelection);
        }

        /// <summary> 
        /// Moves focus to a node that is to the left of the current node, if one exists,
        /// otherwise, it does nothing. 
        /// </summary>
        /// <param name="navigationMode">
        /// The keyboard navigation mode
        /// </param>
        /// <param name="updateSelection">
        /// Updates selection. True if updating is enabled.
        /// </param>
        /// <param name="shouldDoExtendedSelection"></param>
        /// <returns></returns>
        public override bool NavigateLeft(KeyboardNavigationMode navigationMode, bool updateSelection, bool shouldDoExtendedSelection)
        {
            if (AreCellsSelectable && CheckBox != AdvTreeNodeCheckBoxType.None && _CheckBoxInstance != null)
            {
                // From the check box, Left moves to the previous row and continues leftward there.
                if (_CheckBoxInstance.IsFocused)
                {
                    // Move to previous node
                    var previousNode = (AdvTreeNode)ParentTable.GetNextRowForKeyboardNavigation(this, NavigationDirection.Up, navigationMode);
                    if (previousNode != null)
                    {
                        previousNode.NavigateTo(NavigationDirection.Left, updateSelection, shouldDoExtendedSelection);
                        return true;
                    }
                    return false;
                }

                // No focused column counts as index 0, so Left goes back to the check box.
                int index = CellDefinitions.FocusedColumn != null ? CellDefinitions.IndexOf(CellDefinitions.FocusedColumn) : 0;
                // Check if we are at the first cell in which case move focus back to check box..
                if (index == 0)
                {
                    // Put focus onto check-box
                    _CheckBoxInstance.Focus();
                    CellDefinitions.FocusedColumn = null;
                    return true;
                }
            }
            return base.NavigateLeft(navigationMode, updateSelection, shouldDoExtendedSelection);
        }
        #endregion

        #region IEditableObject Overrides

        /// <summary>
        /// Begins editing session.
        /// </summary>
        /// <returns></returns>
        public override bool BeginEdit()
        {
            // A node without cells edits its header, with no initial text.
            if (HasCells)
                return base.BeginEdit();
            return BeginEdit(null);
        }

        /// <summary>
        /// Cancels editing discarding any changes.
        /// </summary>
        public override void CancelEdit()
        {
            if (HasCells)
            {
                base.CancelEdit();
                return;
            }
            if (_Editor != null)
            {
                // Focus returns to the node when the editor held it, so keyboard navigation
                // continues from the node.
                bool focus = _Editor.IsKeyboardFocusWithin;
                _Editor.EndEdit(EditEndingAction.Cancel);
                if (focus)
                    Focus();
            }
        }

        /// <summary>
        /// Cancels editing discarding any changes.
        /// </summary>
        /// <param name="editingUnit">
        /// Determines if called from Cell or Row editing unit.
        /// Since node has not own cell but rather represents one, this parameter has no meaning.
        /// </param>
        public override void CancelEdit(DataGridEditingUnit editingUnit)
        {
            if (HasCells)
            {
                base.CancelEdit(editingUnit);
                return;
            }
            // Header editing has a single unit, so the row form simply cancels.
            CancelEdit();
        }

        /// <summary>
        /// Commits edit while optionally allowing to leave editing session active.
        /// </summary>
        /// <param name="exitEditingMode"></param>
        /// <returns>False if commiting caused error. Error must be resolved before proceeding.</returns>
        public override bool CommitEdit(bool exitEditingMode)
        {
            // Nodes with cells commit through their cells.
            if (HasCells)
                return base.CommitEdit(exitEditingMode);
            if (_Editor == null)
                return true;

            // hadError holds true when HasError was false on entry. When validation fails now and
            // the node had no error before, the commit stops and returns false. When an error was
            // already present, the commit goes on so the editor value can still be pushed.
            var hadError = !HasError;
            if (!Validate())
            {
                if (hadError)
                    return false;
            }
            // The editor is ended or committed when it is dirty or still editing, so EndEdit
            // always runs for an active session.
            if (_Editor.IsDirty ||                             // Is dirty 
                _Editor.IsEditing)                             // Should be in edit mode so EndEdit is called.
            {
                if (exitEditingMode)
                    _Editor.EndEdit(EditEndingAction.Commit);
                else
                    _Editor.CommitPendingChanges();
                // This editor might error on end-edit...
                if (!hadError)
                    return Validate();// Reflect validity of editor binding here as well..
            }

            // HasError is refreshed from the Validation state when nothing was pushed.
            HasError = Validation.GetHasError(this);
            return !HasError;
        }

        /// <summary>
        /// Commits edit while optionally allowing to leave editing session active.
        /// </summary>
        /// <param name="editingUnit">Determines what editing unit to assume when commiting.</param>
        /// <param name="exitEditingMode">True to end editing session.</param>
        /// <returns>False if commiting caused error. Error must be resolved before proceeding.</returns>
        public override bool CommitEdit(DataGridEditingUnit editingUnit, bool exitEditingMode)
        {
            // The editing unit is ignored for header editing.
            if (HasCells)
                return base.CommitEdit(editingUnit, exitEditingMode);
            // This implementation ignores Editing Unit.
            return CommitEdit(exitEditingMode);
        }
        #endregion

        #region Validation

        protected internal override bool Validate()
        {
            // Nodes with cells validate their cells.
            if (HasCells)
                return base.Validate();

            // Update Editor binding source
            if (Validation.GetHasError(this))
            {
                // An existing error re-runs the Header binding's rules without pushing a value.
                var b = GetBindingExpression(HeaderProperty);
                if (b != null)
                    b.ValidateWithoutUpdate();
            }


            object editContent;
            BindingExpression headerBindingExpression;
            if (_Editor != null)
            {
                // The editor text is pushed into its content first, so the rules below see the
                // current value.
                _Editor.UpdateContentStringSource(true);
                editContent = _Editor.Content;
                headerBindingExpression = _Editor.GetBindingExpression(ContentPresenter.ContentProperty);
                if (headerBindingExpression != null && headerBindingExpression.HasError)
                    headerBindingExpression.ValidateWithoutUpdate();
            }
            else
            {
                editContent = Header;
                headerBindingExpression = GetBindingExpression(HeaderProperty);
            }

            // Without a Header binding there is nothing to validate, and the node counts as valid.
            if (headerBindingExpression == null)
                return true;

            var error = false;
            // Evaluate binding rules
            var validationRules = ValidationRules;
            if (validationRules != null)
            {
                // Every failing rule marks the binding invalid, so several errors can be recorded
                // in one pass.
                foreach (var rule in validationRules)
                {
                    var result = rule.Validate(editContent, System.Globalization.CultureInfo.CurrentUICulture);
                    if (!result.IsValid)
                    {
                        Validation.MarkInvalid(headerBindingExpression, new ValidationError(rule, headerBindingExpression, result.ErrorContent, null));
                        error = true;
                    }
                }
            }
            // Check explicit errors
            if (!error)
            {
                // Errors from the binding itself or set in code also count, even when all rules
                // pass.
                if (headerBindingExpression.HasError || Validation.GetHasError(this)) // We have bound/programatic error
                    error = true;
            }

            HasError = error;
            return !error;
        }

        protected override void SetupValidationErrorAdorner()
        {
            // The adorner is created only for the ErrorTemplate notification type and is removed
            // once the error clears.
            if (HasError && _ValidationErrorAdorner == null && ErrorNotification == ValidationErrorNotificationType.ErrorTemplate)
            {
                _ValidationErrorAdorner = new ValidationErrorAdorner(this);
            }
            else if (!HasError && _ValidationErrorAdorner != null)
            {
                _ValidationErrorAdorner.Detach();
                _ValidationErrorAdorner = null;
            }
        }
        private ValidationErrorAdorner _ValidationErrorAdorner;
        #endregion
    }
}
