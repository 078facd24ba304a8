using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Automation;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents a row in an <see cref="AdvGrid"/>
    /// </summary>
    [DesignTimeVisible(true)]
    public class AdvGridRow : AdvRowControl
    {
        #region Styles Keys

        /// <summary>
        /// Resource key for the style applied to new item placeholder row's.
        /// </summary>
        public static readonly ComponentResourceKey NewItemPlaceholderStyleKey = new ComponentResourceKey(typeof(AdvGridRow), "NewItemPlaceholderStyleKey");

        /// <summary>
        /// Resource key for the template applied to new item placeholder row's
        /// <see cref="AdvGridRow.HeaderTemplate" /> property. 
        /// </summary>
        public static readonly ComponentResourceKey NewItemPlaceholderHeaderTemplateKey = new ComponentResourceKey(typeof(AdvGridRow), "NewItemPlaceholderHeaderTemplateKey");

        /// <summary>
        /// Resource key to the template applied to rows 
        /// <see cref="AdvGridRow.HeaderTemplate" /> property when the rows
        /// item is dirty.
        /// </summary>
        public static readonly ComponentResourceKey IsDirtyHeaderTemplateKey = new ComponentResourceKey(typeof(AdvGridRow), "IsDirtyHeaderTemplateKey");

        /// <summary>
        /// Resource key for the <see cref="Pen"/> object used for drawing the root line for the <see cref="AdvGridRow.DetailsTemplate" />
        /// </summary>
        public static readonly ComponentResourceKey DetailsRootLinePenKey = new ComponentResourceKey(typeof(AdvGridRow), "DetailsRootLinePenKey");

        /// <summary>
        /// Resource key to the default error presentation provided for the <see cref="AdvGrid"/> when a
        /// row contains an error but does not have a display template of its own.
        /// </summary>
        public static readonly ComponentResourceKey RowErrorTemplateKey = new ComponentResourceKey(typeof(AdvGridRow), "RowErrorTemplateKey");

        /// <summary>
        /// Resource key for the <see cref="DataTemplate"/> to use for the <see cref="AdvGridRow.DetailsTemplate" />
        /// that is visible when the setting<see cref="AdvGrid.DataLoadingMessageBehavior"/> property is set
        /// to <c>True</c>
        /// </summary>
        public static readonly ComponentResourceKey DataLoadingMessageStringKey = new ComponentResourceKey(typeof(AdvGridRow), "DataLoadingMessageStringKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl"/>s padding
        /// </summary>
        public static readonly ComponentResourceKey HeaderPaddingKey = new ComponentResourceKey(typeof(AdvGridRow), "HeaderPaddingKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl"/>s background
        /// </summary>
        public static readonly ComponentResourceKey HeaderBackgroundKey = new ComponentResourceKey(typeof(AdvGridRow), "HeaderBackgroundKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl "/>s foreground
        /// </summary>
        public static readonly ComponentResourceKey HeaderForegroundKey = new ComponentResourceKey(typeof(AdvGridRow), "HeaderForegroundKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl"/>s border brush
        /// </summary>
        public static readonly ComponentResourceKey HeaderBorderBrushKey = new ComponentResourceKey(typeof(AdvGridRow), "HeaderBorderBrushKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl"/>s selection glyph style
        /// </summary>
        public static readonly ComponentResourceKey HeaderSelectedGlyphStyleKey = new ComponentResourceKey(typeof(AdvGridRow), "HeaderSelectedGlyphStyleKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl "/>s foreground when the row is selected
        /// </summary>
        public static readonly ComponentResourceKey RowSelectedHeaderForegroundKey = new ComponentResourceKey(typeof(AdvGridRow), "RowSelectedHeaderForegroundKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl "/>s background when the row is selected
        /// </summary>
        public static readonly ComponentResourceKey RowSelectedHeaderBackgroundKey = new ComponentResourceKey(typeof(AdvGridRow), "RowSelectedHeaderBackgroundKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl"/>s border brush when the row is selected
        /// </summary>
        public static readonly ComponentResourceKey RowSelectedHeaderBorderBrushKey = new ComponentResourceKey(typeof(AdvGridRow), "RowSelectedHeaderBorderBrushKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl "/>s foreground when the cell is selected
        /// </summary>
        public static readonly ComponentResourceKey CellSelectedHeaderForegroundKey = new ComponentResourceKey(typeof(AdvGridRow), "CellSelectedHeaderForegroundKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl "/>s background when the cell is selected
        /// </summary>
        public static readonly ComponentResourceKey CellSelectedHeaderBackgroundKey = new ComponentResourceKey(typeof(AdvGridRow), "CellSelectedHeaderBackgroundKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl"/>s border brush when the cell is selected
        /// </summary>
        public static readonly ComponentResourceKey CellSelectedHeaderBorderBrushKey = new ComponentResourceKey(typeof(AdvGridRow), "CellSelectedHeaderBorderBrushKey");

        /// <summary>
        /// Resource key for the background of the <see cref="AdvGridCell"/> when it's <see cref="AdvGridCell.IsSelected"/>
        /// is set to <c>True</c>
        /// </summary>
        public static readonly ComponentResourceKey SelectedBackgroundKey = new ComponentResourceKey(typeof(AdvGridRow), "SelectedBackgroundKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl "/>s foreground when the <see cref="AdvGridRow.IsHighlighted"/>
        /// property is set to <c>True</c>
        /// </summary>
        public static readonly ComponentResourceKey HighlightHeaderForegroundKey = new ComponentResourceKey(typeof(AdvGridRow), "HighlightHeaderForegroundKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl "/>s background when the <see cref="AdvGridRow.IsHighlighted"/>
        /// property is set to <c>True</c>
        /// </summary>
        public static readonly ComponentResourceKey HighlightHeaderBackgroundKey = new ComponentResourceKey(typeof(AdvGridRow), "HighlightHeaderBackgroundKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl"/>s border brush when the <see cref="AdvGridRow.IsHighlighted"/>
        /// property is set to <c>True</c>
        /// </summary>
        public static readonly ComponentResourceKey HighlightHeaderBorderBrushKey = new ComponentResourceKey(typeof(AdvGridRow), "HighlightHeaderBorderBrushKey");

        /// <summary>
        /// Resource key for the background of the <see cref="AdvGridCell"/> when it's <see cref="AdvGridCell.IsHighlighted"/>
        /// is set to <c>True</c>
        /// </summary>
        public static readonly ComponentResourceKey HighlightBackgroundKey = new ComponentResourceKey(typeof(AdvGridRow), "HighlightBackgroundKey");

        /// <summary>
        /// Resource key for the foreground <see cref="AdvGridCell"/> when it's <see cref="AdvGridCell.IsSelected"/>
        /// but the cell is not active
        /// </summary>
        public static readonly ComponentResourceKey SelectedInactiveForegroundKey = new ComponentResourceKey(typeof(AdvGridRow), "SelectedInactiveForegroundKey");

        /// <summary>
        /// Resource key for the background <see cref="AdvGridCell"/> when it's <see cref="AdvGridCell.IsSelected"/>
        /// but the cell is not active
        /// </summary>
        public static readonly ComponentResourceKey SelectedInactiveBackgroundKey = new ComponentResourceKey(typeof(AdvGridRow), "SelectedInactiveBackgroundKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl "/>s background when the cell or row is selected
        /// </summary>
        public static readonly ComponentResourceKey SelectedInactiveHeaderBackgroundKey = new ComponentResourceKey(typeof(AdvGridRow), "SelectedInactiveHeaderBackgroundKey");

        /// <summary>
        /// Resource key for the <see cref="AdvGridRow.HeaderControl"/>s border brush when the cell or row is selected
        /// </summary>
        public static readonly ComponentResourceKey SelectedInactiveHeaderBorderBrushKey = new ComponentResourceKey(typeof(AdvGridRow), "SelectedInactiveHeaderBorderBrushKey");

        #endregion

        #region ShowDetailsCommand

        /// <summary>
        /// Command that toggles the details section of the row.
        /// </summary>
        public static readonly RoutedCommand ShowDetailsCommand = new RoutedCommand("ShowDetails", typeof(AdvGridRow));
        #endregion

        #region Static constructor
        static AdvGridRow()
        {
            // Points the default style key at AdvGridRow so the theme style registered for this
            // type is used instead of the base type's style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvGridRow), new FrameworkPropertyMetadata(typeof(AdvGridRow)));
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="AdvGridRow"/> class.
        /// </summary>
        public AdvGridRow()
        {
            // The binding is made per instance, so ShowDetailsCommand routed to this row toggles
            // only this row's details.
            this.CommandBindings.Add(new CommandBinding(ShowDetailsCommand,
                         this.HandleShowDetailsCommandExecuted, this.HandleShowDetailsCommandCanExecute));

            this.Loaded += delegate
            {
                // SetupRootLineAdorner does nothing while the row is not loaded. The current open
                // state is therefore applied here, in case the details were opened before the row
                // was loaded.
                SetupRootLineAdorner(this.IsDetailsSectionOpen);
                // The grouping offset is computed only on Loaded, when the visual position
                // relative to ColumnsPresenter can be measured.
                EnsureOffsetForGroupPadding();
            };

            this.Unloaded += delegate
            {
                // Passing false always detaches and discards the adorner, so an unloaded row holds
                // no adorner. Loading again creates a fresh one.
                SetupRootLineAdorner(false);
            };
        }
        #endregion

        #region HeaderControl

        /// <summary>
        /// Gets a reference to the <see cref="AdvGridRowHeader"/> that corresponds with this row.
        /// </summary>
        public AdvGridRowHeader HeaderControl { get; private set; }
        #endregion

        #region ParentGrid

        /// <summary>
        /// Gets the <see cref="AdvGrid"/> that this row belongs to. If the row is not a child of
        /// a data grid this property returns null.
        /// </summary>
        public AdvGrid ParentGrid
        {
            get { return this.ParentTable as AdvGrid; }
        }
        #endregion

        #region DetailsPresenter

        /// <summary>
        /// Gets a reference to the <see cref="ContentPresenter"/> we are using to present
        /// the <see cref="AdvGridRow.IsDetailsSectionOpen"/> property.
        /// </summary>
        public ContentPresenter DetailsPresenter { get; private set; }
        #endregion

        #region RootLineAdorner

        /// <summary>
        /// Gets the <see cref="IRootLineAdorner"/> instance used to visualize the root line.
        /// </summary>
        protected internal IRootLineAdorner RootLineAdorner { get; protected set; }
        #endregion

        #region IsDetailsSectionOpenChanged routed event

        /// <summary>
        /// Identifies the 
        /// <see cref="DevComponents.WPF.Controls.AdvGridRow.IsDetailsSectionOpenChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent IsDetailsSectionOpenChangedEvent =
            EventManager.RegisterRoutedEvent("IsDetailsSectionOpenChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvGridRow));

        /// <summary>
        /// Occurs when the <see cref="AdvGridRow.IsDetailsSectionOpen"/> property of a 
        /// particular cell has changed.
        /// </summary>
        public event RoutedEventHandler IsDetailsSectionOpenChanged
        {
            add { this.AddHandler(IsDetailsSectionOpenChangedEvent, value); }
            remove { this.RemoveHandler(IsDetailsSectionOpenChangedEvent, value); }
        }
        #endregion

        #region DetailsTemplate

        /// <summary>
        /// Identifies the <see cref="AdvGridRow.DetailsTemplate"/> property. This field is read-only.
        /// </summary>
        public static readonly DependencyProperty DetailsTemplateProperty =
                DependencyProperty.Register("DetailsTemplate",
                                            typeof(DataTemplate),
                                            typeof(AdvGridRow),
                                            new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the data template used to display the <see cref="AdvGridRow"/> details section.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The <see cref="DataTemplate"/> to use the <see cref="AdvGridRow"/> details section. See Remarks.
        /// The default is null.
        /// </para>
        /// <para>
        /// A <see cref="DataTemplate"/> can be used to customize the appearance of all data represented by the DataGridRow. For example, you
        /// can use a DataTemplate to display details about a data item. In that case, create a template that includes the
        /// ContentControl.ContentProperty and any UI elements you wish to use to display the details. These UI elements can then be bound to
        /// any properties available on the data item. 
        /// </para>
        /// </remarks>
        public DataTemplate DetailsTemplate
        {
            get { return (DataTemplate)GetValue(AdvGridRow.DetailsTemplateProperty); }
            set { SetCurrentValue(AdvGridRow.DetailsTemplateProperty, value); }
        }
        #endregion

        #region DetailsToggleButtonStyle

        /// <summary>
        /// Identifies the <see cref="AdvGridRow.DetailsToggleButtonStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DetailsToggleButtonStyleProperty =
                DependencyProperty.Register("DetailsToggleButtonStyle",
                                            typeof(Style),
                                            typeof(AdvGridRow),
                                            new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the Style that is applied to the <see cref="AdvGridRow"/> details section.
        /// </summary>
        /// <remarks>
        /// <para>                                    
        /// The Style to apply to the <see cref="AdvGridRow"/> details section. The default is null.
        /// </para>
        /// <para>
        /// This property can be set to a <see cref="Style"/>. This style applies only to an <see cref="AdvGridRow"/> and not to the
        /// <see cref="AdvGrid"/> that created the <see cref="AdvGridRow"/>. Use the DetailsRowStyleSelector property to customize the Style depending on properties of the underlying data object being displayed in
        /// that row.
        /// </para>
        /// <para>
        /// For more information about styles, see <see cref="http://msdn2.microsoft.com/en-us/library/ms745683.aspx"/> in the Windows
        /// Presentation Foundation documentation.</para>
        /// </remarks>
        public Style DetailsToggleButtonStyle
        {
            get { return (Style)GetValue(AdvGridRow.DetailsToggleButtonStyleProperty); }
            set { SetCurrentValue(AdvGridRow.DetailsToggleButtonStyleProperty, value); }
        }
        #endregion

        #region HeaderBackground

        /// <summary>
        /// Identifies the <see cref="AdvGridRow.HeaderBackground"/> property. This field is read-only.
        /// </summary>
        public static readonly DependencyProperty HeaderBackgroundProperty =
                DependencyProperty.Register("HeaderBackground",
                                            typeof(Brush),
                                            typeof(AdvGridRow),
                                            new UIPropertyMetadata(null));


        /// <summary>
        /// Gets or sets the color of the <see cref="AdvGridRowHeader"/>.
        /// </summary>
        public Brush HeaderBackground
        {
            get { return (Brush)GetValue(AdvGridRow.HeaderBackgroundProperty); }
            set { SetCurrentValue(AdvGridRow.HeaderBackgroundProperty, value); }
        }
        #endregion

        #region Header

        /// <summary>
        /// Identifies the <see cref="AdvGridRow.Header"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
                DependencyProperty.Register("Header",
                                            typeof(object),
                                            typeof(AdvGridRow),
                                            new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the data for a <see cref="AdvGridRow"/>.
        /// </summary>
        public object Header
        {
            get { return GetValue(AdvGridRow.HeaderProperty); }
            set { SetCurrentValue(AdvGridRow.HeaderProperty, value); }
        }
        #endregion

        #region HeaderTemplate

        /// <summary>
        /// Identifies the <see cref="AdvGridRow.HeaderTemplate"/> property. This field is read-only.
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty =
                DependencyProperty.Register("HeaderTemplate",
                                            typeof(DataTemplate),
                                            typeof(AdvGridRow),
                                            new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the data template used to display the content of the 
        /// <see cref="AdvGridRowHeader" />.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The template of the <see cref="AdvGridRowHeader"/>. The default is null.
        /// </para>
        /// <para>
        /// By default, the <see cref="AdvGridRowHeader" /> displays an indicator for
        /// that row. You can use a <see cref="DataTemplate" /> to display other
        /// content that is relevant to your application. For example, you could
        /// display an alert symbol if a value needs to be validated.
        /// </para>
        /// </remarks>
        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(AdvGridRow.HeaderTemplateProperty); }
            set { SetCurrentValue(AdvGridRow.HeaderTemplateProperty, value); }
        }
        #endregion

        #region HeaderPadding

        /// <summary>
        /// Identifies the <see cref="HeaderPadding"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderPaddingProperty =
            DependencyProperty.Register("HeaderPadding", typeof(Thickness), typeof(AdvGridRow));

        /// <summary>
        /// Gets or sets the padding on the <see cref="AdvGridRow.HeaderControl" />.
        /// </summary>
        public Thickness HeaderPadding
        {
            get { return (Thickness)GetValue(AdvGridRow.HeaderPaddingProperty); }
            set { SetCurrentValue(AdvGridRow.HeaderPaddingProperty, value); }
        }
        #endregion

        #region IsDetailsSectionOpen

        /// <summary>
        /// Identifies the <see cref="AdvGridRow.IsDetailsSectionOpen"/> property.
        /// </summary>
        public static readonly DependencyProperty IsDetailsSectionOpenProperty =
            DependencyProperty.Register("IsDetailsSectionOpen", typeof(bool), typeof(AdvGridRow), new UIPropertyMetadata(false,
                delegate(DependencyObject s, DependencyPropertyChangedEventArgs e) { ((AdvGridRow)s).HandleIsDetailsSectionOpenChanged((bool)e.NewValue); },
                delegate(DependencyObject s, object v) { return ((bool)v && ((AdvGridRow)s).DetailsTemplate == null) ? false : v; }));

        /// <summary>
        /// Gets or sets a value indicating whether this section is open.
        /// </summary>
        public bool IsDetailsSectionOpen
        {
            get { return (bool)GetValue(AdvGridRow.IsDetailsSectionOpenProperty); }
            set { SetCurrentValue(AdvGridRow.IsDetailsSectionOpenProperty, value); }
        }
        #endregion

        #region RowNumber

        /// <summary>
        /// Identifies the <see cref="AdvGridRow.RowNumber"/> property. This field is read-only.
        /// </summary>
        private static readonly DependencyPropertyKey RowNumberPropertyKey =
                DependencyProperty.RegisterReadOnly("RowNumber",
                                                    typeof(int),
                                                    typeof(AdvGridRow),
                                                    new UIPropertyMetadata(-1));

        /// <summary>
        /// Identifies the <see cref="AdvGridRow.RowNumber"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RowNumberProperty = RowNumberPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets or sets the current row number.
        /// </summary>
        public int RowNumber
        {
            get { return (int)GetValue(AdvGridRow.RowNumberProperty); }
            internal set { SetValue(RowNumberPropertyKey, value); }
        }
        #endregion

        #region LockHeight

        /// <summary>
        /// Identifies the <see cref="AdvGridRow.LockHeight"/> property. This field is read-only.
        /// </summary>
        public static readonly DependencyProperty LockHeightProperty =
                DependencyProperty.Register("LockHeight",
                                            typeof(bool),
                                            typeof(AdvGridRow),
                                            new UIPropertyMetadata(false));

        /// <summary>
        /// Controls if the row will have to grow when its height changes
        /// </summary>
        public bool LockHeight
        {
            get { return (bool)GetValue(AdvGridRow.LockHeightProperty); }
            set { SetCurrentValue(AdvGridRow.LockHeightProperty, value); }
        }
        #endregion

        #region IsGroupingHorizontalOffset

        /// <summary>
        /// Identifies the <see cref="AdvGridRow.IsGroupingHorizontalOffset"/> property. This field is read-only.
        /// </summary>
        internal static readonly DependencyProperty IsGroupingHorizontalOffsetProperty =
                DependencyProperty.Register("IsGroupingHorizontalOffset",
                                            typeof(double),
                                            typeof(AdvGridRow),
                                            new UIPropertyMetadata(0D));

        internal double IsGroupingHorizontalOffset
        {
            get { return (double)GetValue(AdvGridRow.IsGroupingHorizontalOffsetProperty); }
            private set { SetCurrentValue(AdvGridRow.IsGroupingHorizontalOffsetProperty, value); }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Called to remeasure a control.
        /// </summary>
        /// <param name="constraint">The maximum size that the method can return.</param>
        /// <returns>
        /// The size of the control, up to the maximum specified by <paramref name="constraint" />.
        /// </returns>
        protected override System.Windows.Size MeasureOverride(Size constraint)
        {
            if (this.HeaderControl != null && this.HeaderControl.IsMeasureValid)
            {
                // The header is remeasured whenever its width differs from the grid's
                // RowHeaderWidth. This keeps every row header the same width as the grid setting.
                // The check is skipped until the header has completed a valid measure.
                if (this.HeaderControl.ActualWidth != ParentGrid.RowHeaderWidth)
                {
                    this.HeaderControl.InvalidateMeasure();
                }
            }
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application
        /// code or internal processes (such as a rebuilding layout pass) call 
        /// <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. 
        /// In simplest terms, this means the method is called just before a UI element 
        /// displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.DetailsPresenter = this.GetTemplateChild("DetailsPresenter") as ContentPresenter;
            this.HeaderControl = this.GetTemplateChild("RowHeader") as AdvGridRowHeader;
            if (this.HeaderControl != null)
            {
                // The header is given a back-reference to this row, so that it can follow this
                // row's state.
                this.HeaderControl.Row = this;

                // The row's HeaderBackground is bound to the header only when IsUnsetValue reports
                // no value for the header's own Background. A value set on the header itself
                // therefore wins.
                if (DependencyExtensions.IsUnsetValue(AdvGridRowHeader.BackgroundProperty, this.HeaderControl, true))
                    this.HeaderControl.Bind(AdvGridRowHeader.BackgroundProperty, this, "HeaderBackground");

                // The same rule applies to Padding: HeaderPadding is bound only when the header's
                // own Padding is unset.
                if (DependencyExtensions.IsUnsetValue(AdvGridRowHeader.PaddingProperty, this.HeaderControl, true))
                    this.HeaderControl.Bind(AdvGridRowHeader.PaddingProperty, this, "HeaderPadding");
            }
        }

        #endregion

        #region AdvRowControl overrides

        /// <summary>
        /// Creates a new <see cref="AdvGridCell"/> instance representing the cell
        /// for the specific column.
        /// </summary>
        /// <param name="column">The <see cref="ColumnDefinition"/> this cell will represent.</param>
        /// <returns>A new <see cref="AdvGridCell"/> to use for the cell.</returns>
        protected internal override AdvCellControl CreateCell(ColumnDefinition column)
        {
            return new AdvGridCell();
        }

        /// <summary>
        /// Disconnects this element control from its underlying ParentTable.
        /// </summary>
        /// <param name="isConnecting">
        /// Indicates if disconnect is being called as part of a connect or connecting the control to a parenttable.
        /// </param>
        protected internal override void Disconnect(bool isConnecting)
        {
            // Disconnecting a row that is not connected does nothing, so repeated calls are
            // harmless.
            if (!this.IsConnected)
                return;

            this.IsConnected = false;

            // Reset the row number, details state and height so that a recycled
            // row does not keep values from its previous item.
            this.ClearValue(RowNumberPropertyKey);
            // Clearing this value resets the details section to closed, the registered default. It
            // also runs the change callback, which removes the root line adorner.
            this.ClearValue(IsDetailsSectionOpenProperty);
            this.ClearValue(FrameworkElement.HeightProperty);

            OnDisconnecting();

            base.Disconnect(isConnecting);
        }

        /// <summary>
        /// Connects this element control to its underlying ParentTable.
        /// </summary>
        /// <param name="parentTable">The ParentTable to which to connect.</param>
        /// <param name="item">The data item this element represents.</param>
        protected internal override void Connect(AdvTabularControl parentTable, object item)
        {
            if (this.IsConnected)
            {
                // A row that is still connected is disconnected first, with isConnecting set to
                // true, before it is reused for the new item.
                this.Disconnect(true);
            }

            // A row with no ParentTable yet is on its first connection. In that case inherited
            // properties are always re-evaluated, and the clearing steps meant for recycled rows
            // are skipped.
            bool invalidate = this.ParentTable == null;
            bool isNewConnection = invalidate;
            Style ownerSetStyle = null;

            // if the row is the row of NewItemPlaceholder, we look up the registered
            // placeholder style and header template
            if (this.IsNewItemPlaceholderRow)
            {
                // Try to use the registered style
                ownerSetStyle = this.TryFindResource(AdvGridRow.NewItemPlaceholderStyleKey) as Style;
                // A placeholder style, when found, skips the ItemContainerStyle and selector path
                // below, because ownerSetStyle is no longer null.
                if (ownerSetStyle != null)
                {
                    this.Style = ownerSetStyle;
                }

                DataTemplate headerTemplate = TryFindResource(AdvGridRow.NewItemPlaceholderHeaderTemplateKey) as DataTemplate;
                if (headerTemplate != null)
                {
                    this.HeaderTemplate = headerTemplate;
                }
            }

            // otherwise, check to see if the user has selected a Style for us to apply
            // to the AdvGridRows
            if (ownerSetStyle == null)
            {
                ownerSetStyle = parentTable.ItemContainerStyle;

                // The style selector overrides/augments the RowStyle, if present
                StyleSelector styleSelector = parentTable.ItemContainerStyleSelector;
                if (styleSelector != null)
                {
                    // When a selector is present, its result replaces ItemContainerStyle even if
                    // it returns null.
                    ownerSetStyle = styleSelector.SelectStyle(this.Item, this);
                }

                // Switch style
                if (this.Style != ownerSetStyle)
                {
                    // On a recycled row, the local Style from the previous item is cleared first.
                    // The IsUnsetValue check below then sees whether any other source still
                    // supplies a style.
                    if (!isNewConnection)
                    {
                        this.ClearValue(FrameworkElement.StyleProperty);
                    }

                    // if the value has not been overridden, then set the new one
                    if (DependencyExtensions.IsUnsetValue(FrameworkElement.StyleProperty, this, true))
                    {
                        // When switching styles on a reused row, clear the inherited
                        // properties first.
                        if (!isNewConnection)
                        {
                            // The values pulled from the grid under the old style are dropped
                            // before the new style is set. EnsureInheritedProperties then re-reads
                            // them once the row is connected.
                            this.ClearInheritedProperties();
                        }

                        this.SetValue(FrameworkElement.StyleProperty, ownerSetStyle);
                        invalidate = true;
                    }
                }
            }

            base.Connect(parentTable, item);

            // IsConnected is held false through the rest of Connect and set true only at the very
            // end. It therefore reads true only once the cells are connected, inherited properties
            // are ensured, the row number is assigned and any new-item handoff has been scheduled.
            this.IsConnected = false;
            ConnectCells();

            if (invalidate)
            {
                // Explicitly invalidate because if the row is the NewItemPlaceholder, the Style will not change
                // after ParentTable is set
                this.EnsureInheritedProperties(parentTable);
            }

            // Reset/Assign row number
            this.RowNumber = ParentGrid.Items.IndexOf(item) + ParentGrid.FirstRowNumber;

            // For the item currently being added, hand off the edit data from the placeholder row.
            if (item == parentTable.Items.CurrentAddItem)
            {

                // we're created a new item (not committed) so we need to first let the
                // column get updated with this AdvGridRow and then try to call BeginEdit
                // again here once everything has been refreshed.  We're calling it on the
                // dispatcher since BeginEdit will validate the visual tree on focus change,
                // which we can't be sure has happened yet since this is all done in Arrange
                this.Dispatcher.BeginInvoke(new Action(this.HandoffEditDataForNewItem), DispatcherPriority.ContextIdle);
            }

            OnConnecting();

            this.IsConnected = true;

        }

        /// <summary>
        /// Ensures the inherited properties.
        /// </summary>
        /// <param name="parentTable">The parent table.</param>
        protected override void EnsureInheritedProperties(AdvTabularControl parentTable)
        {
            // DetailsTemplate is taken from the grid's RowDetailsTemplate property, and this
            // happens before the base properties are ensured.
            this.EnsureInheritedProperty(DetailsTemplateProperty, parentTable, "RowDetailsTemplate");
            base.EnsureInheritedProperties(parentTable);
        }

        /// <summary>
        /// Clears inherited properties
        /// </summary>
        protected override void ClearInheritedProperties() 
        {
            // DetailsTemplate is cleared here because it is the value EnsureInheritedProperties
            // pulls from the grid.
            this.ClearValue(DetailsTemplateProperty);
            base.ClearInheritedProperties();
        }

        /// <summary>
        /// Gets a value indicating whether AdvGridRows can be selected.
        /// </summary>
        protected internal override bool IsSelectableInternal
        {
            get
            {
                // Rows are selectable only when the grid's selection unit is Row. In the other
                // units, selection belongs to cells.
                return ParentGrid.SelectionUnit == AdvGridSelectionUnit.Row;
            }
        }

        /// <summary>
        /// Transitions this element and the header to their respective selection states
        /// </summary>
        /// <param name="state">The state to go to.</param>
        internal override void GoToSelectionState(RowSelectionState state)
        {
            base.GoToSelectionState(state);

            // The header mirrors the row's selection state. A template without a RowHeader part
            // skips this step.
            if (this.HeaderControl != null)
                this.HeaderControl.GoToSelectionState(state);
        }

        /// <summary>
        /// Called when the <see cref="AdvGridRow"/> is selected for
        /// <see cref="AdvGridSelectionUnit.Row"/> and 
        /// <see cref="AdvGridRowDetailsShowMode.ShowWhenRowSelected"/>. This method
        /// will set the <see cref="AdvGridRow.IsDetailsSectionOpen"/> property to <c>True</c>
        /// if there is a <see cref="AdvGridRow.DetailsTemplate"/> present for this row.
        /// </summary>
        protected override void OnSelected()
        {
            base.OnSelected();

            // see if we'll need to open the details section
            if (this.DetailsTemplate != null && this.ParentGrid.RowDetailsShowMode == AdvGridRowDetailsShowMode.ShowWhenRowSelected)
            {
                this.IsDetailsSectionOpen = true;
            }
        }

        /// <summary>
        /// Called when the <see cref="AdvGridRow"/> is unselected for
        /// <see cref="AdvGridRowDetailsShowMode.ShowWhenRowSelected"/>. This method
        /// will close the <see cref="AdvGridRow.IsDetailsSectionOpen"/> property if
        /// it was previously opened.
        /// </summary>
        protected override void OnUnselected()
        {
            base.OnUnselected();

            // see if we'll need to collapse the details section
            if (this.IsDetailsSectionOpen && this.ParentGrid.RowDetailsShowMode == AdvGridRowDetailsShowMode.ShowWhenRowSelected)
            {
                this.IsDetailsSectionOpen = false;
            }
        }
        #endregion

        #region On* methods

        /// <summary>
        /// Called when the value of the <see cref="AdvGridRow.IsDetailsSectionOpen"/>
        /// property changes.
        /// </summary>
        protected virtual void OnIsDetailsSectionOpenChanged()
        {
            // raise the IsDetailsSectionOpenChanged event so that AdvGridRowHeader will pick it up
            RoutedEventArgs args = new RoutedEventArgs(AdvGridRow.IsDetailsSectionOpenChangedEvent, this);
            // The event bubbles from the row, so ancestors such as the row header can react to the
            // change.
            this.RaiseEvent(args);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Used when inserting a new, uncommitted item. This is called when it is time
        /// to switch to the real AdvGridRows that are showing the new item (after
        /// the CurrentAddItem is committed to the underlying collection).
        /// </summary>
        private void HandoffEditDataForNewItem()
        {
            bool placeholderSelected = false;
            // The real cell is looked up by the focused column, so the handoff targets the same
            // column the user was on in the placeholder.
            AdvCellControl realFocusedCell = GetCell(this.CellDefinitions.FocusedColumn);
            AdvCellControl placeholderFocusedCell = null;
            // The active row is cast to AdvGridRow. A null result means no row is active, and the
            // method then returns below without doing anything.
            AdvGridRow placeholderRow = (AdvGridRow)this.ParentTable.GetActiveRow();

            // We only need to do the cell copy if the row that had focus was a placeholder.
            // If the focused AdvGridRow is not the placeholder, the new item AdvGridRow was never
            // given focus so we don't need to do any extra work.
            if (placeholderRow == null || !placeholderRow.IsNewItemPlaceholderRow)
                return;

            placeholderFocusedCell = placeholderRow.GetCell(this.CellDefinitions.FocusedColumn);

            // Only need to copy the current cell if it exists
            if (placeholderFocusedCell != null)
            {
                // Cache the current selection state and manage it ourselves, so
                // that we don't get any "click-activation" logic, since we're doing
                // custom activation here
                placeholderSelected = placeholderFocusedCell.IsSelected;
                // The placeholder cell is deselected before the real cell is selected, so only one
                // of the two cells carries the selection at any moment.
                placeholderFocusedCell.IsSelected = false;

                // If the placeholder AdvGridRow itself was selected, we'll select the cell as well.
                // Normally the cell will pick up the selection from the row, but in this case
                // we are doing special handoff logic and the AdvGridRow will already be selected.
                if (placeholderSelected && realFocusedCell != null)
                {
                    realFocusedCell.IsSelected = true;
                }

                // If the cell we are handing off has been modified, make sure its dirty
                // state carries over.
                if (placeholderFocusedCell.IsDirty && realFocusedCell != null)
                {
                    bool wasEditing = placeholderFocusedCell.IsEditing;
                    // The editing text and the edit state are captured before CancelEdit, because
                    // the values must be read from the placeholder cell before its edit is
                    // cancelled.
                    string oldEditingValue = placeholderFocusedCell.Editor.ContentString as string;

                    // Both the committed content and the editor content are copied, so the real
                    // cell shows the same value the user typed into the placeholder.
                    realFocusedCell.Content = placeholderFocusedCell.Content;
                    realFocusedCell.Editor.Content = placeholderFocusedCell.Editor.Content;

                    // Cancel the placeholder's editing state.
                    placeholderFocusedCell.CancelEdit();

                    // If we were editing, move to the edit state.
                    if (wasEditing)
                    {
                        realFocusedCell.BeginEdit(oldEditingValue);
                    }
                }

                // The placeholder row is scrolled into view after the handoff.
                ParentGrid.BringIntoView(placeholderRow);
            }

            // In by-row editing the whole row is marked dirty and editing. EditItem is called only
            // when the collection is not already editing an item, so an edit that is already open
            // is not restarted.
            if (this.IsByRowEditingEnabled)
            {
                this.IsDirty = this.IsEditing = true;
                if (!ItemOwner.Items.IsEditingItem)
                {
                    ItemOwner.Items.EditItem(this.Item);
                }
            }
            else if (realFocusedCell != null && realFocusedCell.IsEditing)
            {
                ItemOwner.Items.EditItem(this.Item);
            }
            else
            {
                // when a new item is committed, we set the editing item to null so that
                // if we're still editing the previously uncommitted item, we don't throw an exception

                // First commit then add the item then check if its editing. This works with the edit item
                // watcher and makes everything work correctly in the end.
                ItemOwner.Items.CommitNew();
                if (ItemOwner.Items.IsEditingItem) ItemOwner.Items.CommitEdit();
            }

            // Focus moves only when the real cell does not already hold keyboard focus. This
            // avoids re-entering focus logic when focus has already arrived.
            if (realFocusedCell != null && !realFocusedCell.IsKeyboardFocusWithin)
            {
                realFocusedCell.Focus();
            }
        }

        /// <summary>
        /// Ensures the offset needed to align the row on its parent.
        /// In case that the objhect is grouping
        /// </summary>
        private void EnsureOffsetForGroupPadding()
        {
            // In cases that the grid isgrouping, we need to adjust this object so it aligns with the columns
            if (this.ParentTable.Items.IsGrouping)
                this.IsGroupingHorizontalOffset = this.TranslatePoint(new Point(0D, 0D), this.ParentTable.ColumnsPresenter).X;
            else
                this.IsGroupingHorizontalOffset = 0D;
        }

        /// <summary>
        /// Handles the ShowDetailsCommand being executed.
        /// </summary>
        private void HandleShowDetailsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Without a template the toggle does nothing, and the coercion would force the value
            // to false in any case.
            if (this.DetailsTemplate != null)
            {
                this.IsDetailsSectionOpen = !this.IsDetailsSectionOpen;
            }
        }

        /// <summary>
        /// Handles querying whether the ShowDetailsCommand can be executed.
        /// </summary>
        private void HandleShowDetailsCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.DetailsTemplate != null;
        }

        /// <summary>
        /// Handles changes to the <see cref="AdvGridRow.IsDetailsSectionOpen"/> property.
        /// </summary>
        /// <param name="newIsDetailsSectionOpen">New value.</param>
        private void HandleIsDetailsSectionOpenChanged(bool newIsDetailsSectionOpen)
        {
            // The adorner is updated before the event is raised, so handlers of
            // IsDetailsSectionOpenChanged see the root line already in its new state.
            SetupRootLineAdorner(newIsDetailsSectionOpen);
            OnIsDetailsSectionOpenChanged();
        }

        /// <summary>
        /// Creates the details root line adorner.
        /// </summary>
        /// <returns></returns>
        protected virtual IRootLineAdorner CreateDetailsRootLineAdorner()
        {
            // Derived rows can override this method to supply their own root line visual. It is
            // called only from SetupRootLineAdorner, and only when no adorner already exists.
            return new RowDetailsRootLineAdorner(this);
        }

        /// <summary>
        /// Builds the root line visual and hook-ups for the details template (if visble).
        /// </summary>
        /// <param name="isDetailsSectionOpen"></param>
        internal void SetupRootLineAdorner(bool isDetailsSectionOpen)
        {
            // A root line is shown only when all four conditions hold: the details are open, the
            // row is loaded, the grid uses ShowWithToggleButton mode, and the grid shows root
            // lines. If any of them fails, the existing adorner is removed.
            if (isDetailsSectionOpen && this.IsLoaded && ParentGrid.RowDetailsShowMode == AdvGridRowDetailsShowMode.ShowWithToggleButton
                && ParentGrid.ShowRowDetailsRootLine)
            {
                if (this.RootLineAdorner == null)
                {
                    this.RootLineAdorner = this.CreateDetailsRootLineAdorner();
                }
                else
                {
                    // An adorner that already exists is refreshed rather than recreated.
                    this.RootLineAdorner.Refresh();
                }
            }
            else
            {
                if (this.RootLineAdorner != null)
                {
                    this.RootLineAdorner.Detatch();
                    // The reference is cleared so that the next time the details open, a new
                    // adorner is created.
                    this.RootLineAdorner = null;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Represents an <see cref="IValueConverter"/> that converts an 
    /// <see cref="AdvGridRowHeader"/>'s <see cref="Thickness"/> into a
    /// negative margin for the row's highlight.
    /// </summary>
    internal class RowHeaderBorderThicknessToHighlightMarginConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Modifies the source data before passing it to the target for display in the UI.
        /// </summary>
        /// <param name="value">The source data being passed to the target.</param>
        /// <param name="targetType">The <see cref="T:System.Type"/> of data expected by the target dependency property.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">The culture of the conversion.</param>
        /// <returns>
        /// The value to be passed to the target dependency property.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Thickness result = (Thickness)value;
            // Only Left passes through unchanged. Top becomes the negated sum of Top and Bottom,
            // while Bottom and Right are simply negated. For example, a thickness of (1, 2, 3, 4)
            // becomes (1, -6, -3, -4), so the highlight extends over the header's border on those
            // sides.
            result.Top = -result.Top - result.Bottom;
            result.Bottom = -result.Bottom;
            result.Right = -result.Right;
            
            return result;
        }

        /// <summary>
        /// Conversion back to the source is not supported.
        /// </summary>
        /// <param name="value">The target data being passed to the source.</param>
        /// <param name="targetType">The <see cref="T:System.Type"/> of data expected by the source object.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">The culture of the conversion.</param>
        /// <returns>
        /// Never returns.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
