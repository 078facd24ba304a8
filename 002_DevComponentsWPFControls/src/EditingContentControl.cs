using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Data;
using System.Globalization;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Hosts content in a non-editing mode and puts it into an editing mode when the user interacts with it.
    /// </summary>
    [DesignTimeVisible(false)]
    public class EditingContentControl : ContentControl
    {
        #region Private Constants...
        private enum EndEditTrigger
        {
            EscapeKey,
            EnterKey,
            LostFocus,
            EndEditMethodCall
        }

        public static readonly ComponentResourceKey DefaultEditingTemplateKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultEditingTemplateKey");

        // editor / button styles
        public static readonly ComponentResourceKey DefaultEnumEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultEnumEditorStyleKey");
        public static readonly ComponentResourceKey DefaultBooleanEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultBooleanEditorStyleKey");
        public static readonly ComponentResourceKey DefaultNumericEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultNumericEditorStyleKey");
        public static readonly ComponentResourceKey DefaultDateEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultDateEditorStyleKey");
        public static readonly ComponentResourceKey DefaultTimeOfDayEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultTimeEditorStyleKey");
        public static readonly ComponentResourceKey DefaultDialogWindowEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultDialogWindowEditorStyleKey");
        public static readonly ComponentResourceKey DefaultDataFormEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultDataFormEditorStyleKey");
        public static readonly ComponentResourceKey DefaultSelectorEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultSelectorEditorStyleKey");
        public static readonly ComponentResourceKey DefaultCollectionEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultCollectionEditorStyleKey");
        public static readonly ComponentResourceKey DefaultPrimitiveTypeCollectionEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultPrimitiveTypeCollectionEditorStyleKey");

        // internal styles
        public static readonly ComponentResourceKey TextBoxStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "TextBoxStyleKey");
        public static readonly ComponentResourceKey DropDownBorderStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DropDownBorderStyleKey");
        public static readonly ComponentResourceKey EditingTextBoxSelectionBrushKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingTextBoxSelectionBrushKey");
        public static readonly ComponentResourceKey EditingTextBoxCaretBrushKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingTextBoxCaretBrushKey");
        public static readonly ComponentResourceKey EditingBorderBrushKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingBorderBrushKey");
        public static readonly ComponentResourceKey EditingBackgroundKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingBackgroundKey");
        public static readonly ComponentResourceKey EditingBorderThicknessKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingBorderThicknessKey");
        public static readonly ComponentResourceKey EditingForegroundKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingForegroundKey");
        /// <summary>
        /// Defines the Brush used to display the toggle (drop down) button glyph.
        /// </summary>
        public static readonly ComponentResourceKey ToggleButtonGlyphBrushKey = new ComponentResourceKey(typeof(EditingContentControl), "ToggleButtonGlyphBrushKey");
        /// <summary>
        /// Defines the style of the ToggleButton control.
        /// </summary>
        public static readonly ComponentResourceKey ToggleButtonStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "ToggleButtonStyleKey");
        public static readonly ComponentResourceKey ButtonStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "ButtonStyleKey");
        public static readonly ComponentResourceKey CheckBoxStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "CheckBoxStyleKey");
        public static readonly ComponentResourceKey SelectableItemStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "SelectableItemStyleKey"); // used by BooleanEditor

        /// <summary>
        /// Sentinel distinct from null, compared by reference. It means the binding source could
        /// not be read, whereas null is a real source value.
        /// </summary>
        private static object _UnknownValue = new object();
        #endregion

        #region Events...
        /// <summary>
        /// Fires when editing state property changes.
        /// </summary>
        public event EventHandler IsEditingChanged;

        /// <summary>
        /// Fires when IsDirty property changes.
        /// </summary>
        public event EventHandler IsDirtyChanged;

        /// <summary>
        /// Fires when IsDialogWindowOpen property changes.
        /// </summary>
        public event EventHandler IsDialogWindowOpenChanged;

        /// <summary>
        /// Raised when edit is committed upon calling EndEdit.
        /// </summary>
        public event EventHandler EditCommitted;

        /// <summary>
        /// Raised when the user has changed the value.
        /// </summary>
        public event EventHandler UserChangedValue;

        #endregion
        #region Constructor...

        // Use static constructor to set the defualt style key.
        static EditingContentControl()
        {
            // Makes the theme look up the default style keyed by this type rather than by
            // ContentControl.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EditingContentControl), new FrameworkPropertyMetadata(typeof(EditingContentControl)));
        }
        #endregion
        #region Properties...
        /// <summary>
        /// Indicates whether this control is connected to a view.
        /// </summary>
        /// <remarks>
        /// Use this property if connection needs to be toggled
        /// without removing and adding from the parent.
        /// </remarks>
        protected bool IsConnected
        {
            get { return _IsConnected; }
            set { _IsConnected = value; }
        }

        #endregion
        #region RoutedEvents...

        /// <summary>
        /// Occurs when the DialogWindow opens.
        /// </summary>
        public event RoutedEventHandler DialogWindowOpening
        {
            add { this.AddHandler(DialogWindowOpeningEvent, value); }
            remove { this.RemoveHandler(DialogWindowOpeningEvent, value); }
        }

        /// <summary>
        /// Gets the RoutedEvent object identifying a DialogWindowOpening event.
        /// </summary>
        public static readonly RoutedEvent DialogWindowOpeningEvent =
            EventManager.RegisterRoutedEvent("DialogWindowOpening", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditingContentControl));

        #endregion
        #region Attached Properties...
        #region EnsureKeyboardFocus
        /// <summary>
        /// Rquest keyboard focus on Enter.
        /// </summary>
        public static bool GetRequestKeyboardFocusOnEnter(DependencyObject obj)
        {
            return (bool)obj.GetValue(RequestKeyboardFocusOnEnterProperty);
        }

        /// <summary>
        /// Rquest keyboard focus on Enter.
        /// </summary>
        public static void SetRequestKeyboardFocusOnEnter(DependencyObject obj, bool value)
        {
            obj.SetValue(RequestKeyboardFocusOnEnterProperty, value);
        }

        /// <summary>
        /// Identifies RequestKeyboardFocusOnEnter dependency property which
        /// when present in element will ensures that keyboard focus is set
        /// when content inside EditingContentControl is set for editing.
        /// </summary>
        public static readonly DependencyProperty RequestKeyboardFocusOnEnterProperty =
            DependencyProperty.RegisterAttached("RequestKeyboardFocusOnEnter", typeof(bool), typeof(EditingContentControl),
                new UIPropertyMetadata(false));

        #endregion

        #region AlwaysShowTextBox

        /// <summary>
        /// Gets or sets whether the EditingContentControl will always show its text box in editing and non-editing modes.
        /// </summary>
        public bool AlwaysShowTextBox
        {
            get { return (bool)GetValue(AlwaysShowTextBoxProperty); }
            set { SetCurrentValue(AlwaysShowTextBoxProperty, value); }
        }

        /// <summary>
        /// Identifies the AlwaysShowTextBox dependency property.
        /// </summary>
        public static readonly DependencyProperty AlwaysShowTextBoxProperty =
            DependencyProperty.Register("AlwaysShowTextBox", typeof(bool), typeof(EditingContentControl), new UIPropertyMetadata(false));

        #endregion
        #region CommitOnContentChanged

        /// <summary>
        /// Gets or sets whether the EditingContentControl will always commit changes immediately when the Content changes.
        /// </summary>
        public bool CommitOnContentChanged
        {
            get { return (bool)GetValue(CommitOnContentChangedProperty); }
            set { SetCurrentValue(CommitOnContentChangedProperty, value); }
        }

        /// <summary>
        /// Identifies the CommitOnContentChanged dependency property.
        /// </summary>
        public static readonly DependencyProperty CommitOnContentChangedProperty =
            DependencyProperty.Register("CommitOnContentChanged", typeof(bool), typeof(EditingContentControl), new UIPropertyMetadata(false));

        #endregion
        #region ContentString

        /// <summary>
        /// Gets or sets the string representation of the content.
        /// Any changes to this property are immediately sent to the content, when using the default styles.
        /// </summary>
        public object ContentString
        {
            get { return GetValue(ContentStringProperty); }
            set { SetCurrentValue(ContentStringProperty, value); }
        }

        /// <summary>
        /// Identifies the ContentString dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentStringProperty =
            DependencyProperty.Register("ContentString", typeof(object), typeof(EditingContentControl),
                                        new UIPropertyMetadata(string.Empty,
                                                               (s, e) => ((EditingContentControl)s).HandleContentStringChanged(e.OldValue, e.NewValue)));

        #endregion
        #region DialogWindowType

        /// <summary>
        /// Gets or sets the type of the DialogWindow.
        /// </summary>
        public Type DialogWindowType
        {
            get { return (Type)GetValue(DialogWindowTypeProperty); }
            set { SetValue(DialogWindowTypeProperty, value); }
        }

        /// <summary>
        /// Identifies the DialogWindowType dependency property.
        /// </summary>
        public static readonly DependencyProperty DialogWindowTypeProperty =
            DependencyProperty.Register("DialogWindowType", typeof(Type), typeof(EditingContentControl), new PropertyMetadata(null));

        #endregion
        #region DropDownTemplate

        /// <summary>
        /// Gets or sets a ControlTemplate which will be displayed below the editor and used to edit the Content.
        /// This property is automatically created for you when using templates sourced from EditorSettings.
        /// </summary>
        public ControlTemplate DropDownTemplate
        {
            get { return (ControlTemplate)GetValue(DropDownTemplateProperty); }
            set { SetCurrentValue(DropDownTemplateProperty, value); }
        }

        /// <summary>
        /// Identifies the DropDownTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownTemplateProperty =
            DependencyProperty.Register("DropDownTemplate", typeof(ControlTemplate), typeof(EditingContentControl), new UIPropertyMetadata(null));

        #endregion
        #region DropDownClosesOnClick

        /// <summary>
        /// Gets or sets a value indicating whether the combo box closes on input to the drop down portion.
        /// The default value is true.
        /// </summary>
        public bool DropDownClosesOnClick
        {
            get { return (bool)GetValue(DropDownClosesOnClickProperty); }
            set { SetCurrentValue(DropDownClosesOnClickProperty, value); }
        }

        /// <summary>
        /// Identifies the DropDownClosesOnClick dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownClosesOnClickProperty =
            DependencyProperty.Register("DropDownClosesOnClick", typeof(bool), typeof(EditingContentControl), new PropertyMetadata(true));

        #endregion
        #region EditingTemplate

        /// <summary>
        /// Gets or sets the template used to display the editing UI.
        /// </summary>
        public ControlTemplate EditingTemplate
        {
            get { return (ControlTemplate)GetValue(EditingTemplateProperty); }
            set { SetCurrentValue(EditingTemplateProperty, value); }
        }

        /// <summary>
        /// Identifies the EditingTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty EditingTemplateProperty =
            DependencyProperty.Register("EditingTemplate", typeof(ControlTemplate), typeof(EditingContentControl), new UIPropertyMetadata(null));

        #endregion
        #region EditingBackground

        public static Brush GetEditingBackground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(EditingBackgroundProperty);
        }

        public static void SetEditingBackground(DependencyObject obj, Brush value)
        {
            obj.SetValue(EditingBackgroundProperty, value);
        }

        /// <summary>
        /// Gets or sets the Background brush applied to the EditingContentControl when the IsEditing property is true.
        /// </summary>
        public Brush EditingBackground
        {
            get { return (Brush)GetValue(EditingBackgroundProperty); }
            set { SetCurrentValue(EditingBackgroundProperty, value); }
        }

        /// <summary>
        /// Identifies the EditingBackground attached property.
        /// </summary>
        public static readonly DependencyProperty EditingBackgroundProperty =
            DependencyProperty.RegisterAttached("EditingBackground", typeof(Brush), typeof(EditingContentControl), new FrameworkPropertyMetadata(null));


        #endregion
        #region EditingBorderBrush

        public static Brush GetEditingBorderBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(EditingBorderBrushProperty);
        }

        public static void SetEditingBorderBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(EditingBorderBrushProperty, value);
        }

        /// <summary>
        /// Gets or sets the EditingBorderBrush applied to the EditingContentControl when the IsEditing property is true.
        /// </summary>
        public Brush EditingBorderBrush
        {
            get { return (Brush)GetValue(EditingBorderBrushProperty); }
            set { SetCurrentValue(EditingBorderBrushProperty, value); }
        }

        /// <summary>
        /// Identifies the EditingBorderBrush attached property.
        /// </summary>
        public static readonly DependencyProperty EditingBorderBrushProperty =
            DependencyProperty.RegisterAttached("EditingBorderBrush", typeof(Brush), typeof(EditingContentControl), new FrameworkPropertyMetadata(null));

        #endregion
        #region EditingBorderThickness

        public static Thickness GetEditingBorderThickness(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(EditingBorderThicknessProperty);
        }

        public static void SetEditingBorderThickness(DependencyObject obj, Thickness value)
        {
            obj.SetValue(EditingBorderThicknessProperty, value);
        }

        /// <summary>
        /// Gets or sets the thickness applied to the EditingContentControl when the IsEditing property is true.
        /// </summary>
        public Thickness EditingBorderThickness
        {
            get { return (Thickness)GetValue(EditingBorderThicknessProperty); }
            set { SetCurrentValue(EditingBorderThicknessProperty, value); }
        }

        /// <summary>
        /// Identifies the EditingBorderThickness attached property.
        /// </summary>
        public static readonly DependencyProperty EditingBorderThicknessProperty =
            DependencyProperty.RegisterAttached("EditingBorderThickness", typeof(Thickness), typeof(EditingContentControl));

        #endregion
        #region EditorSettings

        public static EditorSettings GetEditorSettings(DependencyObject obj)
        {
            return (EditorSettings)obj.GetValue(EditorSettingsProperty);
        }

        public static void SetEditorSettings(DependencyObject obj, EditorSettings value)
        {
            obj.SetValue(EditorSettingsProperty, value);
        }

        /// <summary>
        /// Gets or sets an optional EditorSettings object which when used allows easy definition of editor settings.
        /// </summary>
        public EditorSettings EditorSettings
        {
            get { return (EditorSettings)GetValue(EditorSettingsProperty); }
            set { SetCurrentValue(EditorSettingsProperty, value); }
        }

        /// <summary>
        /// Identifies the EditorSettings attached property.
        /// </summary>
        public static readonly DependencyProperty EditorSettingsProperty =
            DependencyProperty.RegisterAttached("EditorSettings", typeof(EditorSettings), typeof(EditingContentControl),
                                                new UIPropertyMetadata(null,
                                                                       (s, e) =>
                                                                       {
                                                                           var editor = s as EditingContentControl;
                                                                           if (editor != null)
                                                                           {
                                                                               editor.HandleSettingsChanged((EditorSettings)e.OldValue, (EditorSettings)e.NewValue);
                                                                           }
                                                                       }));

        #endregion
        #region InitialText

        /// <summary>
        /// Gets or sets the initial text used when the EditingContentControl begins in editing mode.
        /// </summary>
        /// <remarks>
        /// Setting this property has no effect when the editor has already started editing.
        /// </remarks>
        public string InitialText
        {
            get { return (string)GetValue(InitialTextProperty); }
            set { SetCurrentValue(InitialTextProperty, value); }
        }

        /// <summary>
        /// Identifies the InitialText dependency property.
        /// </summary>
        public static readonly DependencyProperty InitialTextProperty =
            DependencyProperty.Register("InitialText", typeof(string), typeof(EditingContentControl), new UIPropertyMetadata(null));

        #endregion
        #region IsButtonHighlightedOnMouseOver

        /// <summary>
        /// Gets or sets a value indicating whether the control button(drop down) is highlighted while a
        /// mouse is over it.
        /// </summary>
        public bool IsButtonHighlightedOnMouseOver
        {
            get { return (bool)GetValue(IsButtonHighlightedOnMouseOverProperty); }
            set { SetCurrentValue(IsButtonHighlightedOnMouseOverProperty, value); }
        }

        /// <summary>
        /// Identifies the IsButtonHighlightedOnMouseOver dependency property.
        /// </summary>
        public static readonly DependencyProperty IsButtonHighlightedOnMouseOverProperty =
            DependencyProperty.Register("IsButtonHighlightedOnMouseOver", typeof(bool), typeof(EditingContentControl),
            new UIPropertyMetadata(true));

        #endregion
        #region IsDialogWindowOpen

        /// <summary>
        /// Gets or sets a value indicating whether the window is open.
        /// This property can be set to open the window.
        /// </summary>
        /// <remarks>
        /// This property must be bound to two-way, and may only be read after being notified that it has changed.
        /// </remarks>
        public bool IsDialogWindowOpen
        {
            get { return (bool)GetValue(IsDialogWindowOpenProperty); }
            set { SetCurrentValue(IsDialogWindowOpenProperty, value); }
        }

        /// <summary>
        /// Identifies the IsDialogWindowOpen dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDialogWindowOpenProperty =
            DependencyProperty.Register("IsDialogWindowOpen", typeof(bool), typeof(EditingContentControl), new UIPropertyMetadata(false,
                (s, e) => ((EditingContentControl)s).HandleIsDialogWindowOpenChanged((bool)e.NewValue)));

        #endregion

        #region IsEditing

        /// <summary>
        /// The coerce callback forces IsEditing to false while IsReadOnly is true, so BeginEdit on
        /// a read-only control leaves it out of editing mode.
        /// </summary>
        internal static readonly DependencyPropertyKey IsEditingPropertyKey =
            DependencyProperty.RegisterReadOnly("IsEditing", typeof(bool), typeof(EditingContentControl),
            new UIPropertyMetadata(false, (s, e) => ((EditingContentControl)s).HandleIsEditingChanged((bool)e.OldValue, (bool)e.NewValue), (s, v) => { return !(bool)s.GetValue(IsReadOnlyProperty) ? v : false; }));

        /// <summary>
        /// Identifies the IsEditing dependency property.
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty = IsEditingPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets a value indicating whether the EditingContentControl is currently in editing mode.
        /// </summary>
        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            private set { SetValue(IsEditingPropertyKey, value); }
        }

        #endregion
        #region IsDirty

        static readonly DependencyPropertyKey IsDirtyPropertyKey =
            DependencyProperty.RegisterReadOnly("IsDirty", typeof(bool), typeof(EditingContentControl),
            new UIPropertyMetadata(false, (s, e) => ((EditingContentControl)s).HandleIsDirtyChanged((bool)e.OldValue, (bool)e.NewValue)));

        /// <summary>
        /// Identifies the IsDirty dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDirtyProperty = IsDirtyPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets a value indicating whether the child content has changed since the EditingContentControl
        /// first entered editing state.
        /// </summary>
        public bool IsDirty
        {
            get { return (bool)GetValue(IsDirtyProperty); }
            private set { SetValue(IsDirtyPropertyKey, value); }
        }

        #endregion
        #region IsInCellEditingEnabled

        /// <summary>
        /// Gets or sets a value that indicates whether this EditingContentControl is allowed to go intn a editing state.
        /// </summary>
        /// <remarks>
        /// This is useful when you have several controls connected to the same value and want to allow users to make
        /// to their changes only using a single EditingContentControl.
        /// </remarks>
        public bool IsInCellEditingEnabled
        {
            get { return (bool)GetValue(IsInCellEditingEnabledProperty); }
            set { SetCurrentValue(IsInCellEditingEnabledProperty, value); }
        }

        /// <summary>
        /// Identifies the IsInCellEditingEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInCellEditingEnabledProperty =
            DependencyProperty.Register("IsInCellEditingEnabled", typeof(bool), typeof(EditingContentControl), new PropertyMetadata(true));

        #endregion
        #region IsReadOnly

        /// <summary>
        /// Gets/sets whether the content can go into editing mode or not.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Identifies the IsReadOnly dependency property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(EditingContentControl), new FrameworkPropertyMetadata(false));
        #endregion
        #endregion
        #region Overrides...
        /// <summary>
        /// Called when the OnApplyTemplate changes.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Without settings, the ContentString binding is created here. With settings,
            // HandleSettingsChanged creates it.
            if (EditorSettings == null)
            {
                // If set first by a style or whatever.
                SetupContentStringBinding();
            }

            // If editing began before the template was applied, the marked element is focused now
            // that it exists.
            if (IsEditing)
            {
                SetFocusInternal();
            }
        }

        /// <summary>        
        /// Actual dispatch of the change event.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // EnsureContentType returns false only after it has assigned a converted value to
            // Content. That assignment re-enters this method with a value of the expected type, so
            // dirty tracking and events run once, for the converted value.
            if (!EnsureContentType(newContent))
            {
                return; // Content will be changed when convertion is complete.
            }

            // IsConnected starts true, so until Disconnect is called only the load state gates
            // this.
            if (!IsConnected || !IsLoaded)
            {
                return; // Only fire event on user interaction.
            }

            // Presume there is nothing to fire.
            if ((newContent != null && newContent.Equals(oldContent))
                || ((newContent == null) && (oldContent == null)))
            {
                return;
            }

            // Raise the event since content has changed.
            IsDirty = DetermineIsDirty(true, newContent, null);

            // Passing false commits Content as it stands, without first pushing ContentString into
            // it.
            if (IsDirty && CommitOnContentChanged)
            {
                CommitPendingChanges(false);
            }

            // Content written while ContentString is being pushed to its source does not queue
            // UserChangedValue from here; only other changes to Content do.
            if (!_UpdatingContentFromContentString)
            {
                Dispatcher.ScheduleInvoke(new Action(OnUserChangedValue));
            }
        }

        #endregion
        #region Public Methods...
        /// <summary>
        /// Begins the editing state.
        /// </summary>
        public void BeginEdit(string initialText = null)
        {
            // Clearing first ensures text from an earlier BeginEdit never carries into this
            // session.
            ClearValue(InitialTextProperty);

            if (initialText != null)
            {
                InitialText = initialText;
            }

            // Coerced to false while IsReadOnly is true.
            IsEditing = true;
        }

        /// <summary>
        /// Ends the editing state optionally updating its content.
        /// </summary>
        /// <param name="action">Specifies the action to take making changes permanent or not.</param>
        public void EndEdit(EditEndingAction action)
        {
            // Nothing to commit or revert, so focus is moved back and editing ends; action is not
            // used on this path.
            if (IsEditing && !IsDirty)
            {
                // We are not dirty -- if we have focus move it somewhere else then change state
                if (IsKeyboardFocusWithin)
                {
                    var uiElement = Keyboard.FocusedElement as UIElement;
                    if (uiElement != null)
                    {
                        uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    }
                }
                IsEditing = false;
            }
            else
            {
                // Otherwise if we have focus when leaving editing state, let's update the source and then move focus away 
                // do so in the context just after current priority
                if (IsKeyboardFocusWithin)
                {
                    var uiElement = Keyboard.FocusedElement as UIElement;
                    if (uiElement != null)
                    {
                        var moved = uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));

                        // in some cases, such as ListViewItem with ListView.IsSynchronizedWithCurrentItem = false
                        // moving focus out of ItemsControl (ListView) does not work. Apparently ListView is too
                        // busy dealing with other possible changes to selected item's DataContext

                        // one way we provoke move is by pushing logic to close editing EC to let the ListView deal with its own deal.
                        // then we will move on with focus action.

                        if (!moved)
                        {
                            // Give ListView some breathing space
                            DispatcherHelper.WaitForPriority(DispatcherPriority.ContextIdle);

                            // Try moving again now
                            uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                        }
                    }
                }

                // Commit pushes the text and then Content to the source. Any other action reloads
                // both from their sources.
                if (action == EditEndingAction.Commit)
                {
                    CommitPendingChanges();
                }
                else
                {
                    ClearPendingChanges();
                }

                // Turning editing off makes HandleIsEditingChanged re-read ContentString from
                // Content.
                IsEditing = false;
            }
        }

        /// <summary>
        /// Commits any changes to the source binding.
        /// Does nothing when content is read-only.
        /// </summary>
        public void CommitPendingChanges()
        {
            // This overload first pushes the typed text into Content. If that text fails
            // validation, the commit stops and IsDirty stays true.
            CommitPendingChanges(true);
        }

        private void CommitPendingChanges(bool ensureContentStringSource)
        {
            // Nothing to do if there are no pending updates.
            if (!IsDirty || IsReadOnly)
            {
                return;
            }

            if (ensureContentStringSource)
            {
                if (!UpdateContentStringSource(false))
                {
                    return;
                }
            }

            var be = GetBindingExpression(ContentProperty);
            // Only an active Content binding is written. Without one, IsDirty stays true and
            // EditCommitted is not raised.
            if (be != null && be.Status == BindingStatus.Active)
            {
                be.UpdateSource();
                // A conversion or validation error on the source update keeps IsDirty true, so the
                // edit can be corrected and committed again.
                if (!be.HasError)
                {
                    IsDirty = false;
                    OnEditCommitted();
                }
            }
        }

        /// <summary>
        /// Updates the binding target with the source value, clearing any pending changes.
        /// </summary>
        public void ClearPendingChanges()
        {
            // IsDirty is not cleared directly. If refreshing from the source actually changes
            // Content, OnContentChanged recomputes it against the source value.
            var be = GetBindingExpression(ContentProperty);
            if (be != null)
            {
                be.UpdateTarget();
            }
            // Refreshed after Content so the text shows the restored value. This also discards
            // typed text that never reached Content, such as text that failed validation.
            var be2 = GetBindingExpression(ContentStringProperty);
            if (be2 != null)
            {
                be2.UpdateTarget();
            }
        }
        #endregion
        #region Protected Methods...
        /// <summary>
        /// Raises the EditCommitted event signfying that the binding
        /// has updated its source with user changes.
        /// </summary>
        protected virtual void OnEditCommitted()
        {
            var handler = EditCommitted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when the IsEditing property changes.
        /// </summary>
        protected virtual void OnIsEditingChanged()
        {
            var handler = IsEditingChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when IsDirty changes.
        /// </summary>
        protected virtual void OnIsDirtyChanged()
        {
            var handler = IsDirtyChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the UserChangedValue event.
        /// </summary>
        protected virtual void OnUserChangedValue()
        {
            var ev = UserChangedValue;
            if (ev != null)
            {
                ev(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Connects this control to its view.
        /// </summary>
        /// <remarks>
        /// Override this to provide custom control initialization code for when this editor
        /// is connected to its view.
        /// </remarks>
        protected internal virtual void Connect()
        {
            IsConnected = true;
        }

        /// <summary>
        /// Diconnects this control from its view.
        /// </summary>
        /// <remarks>
        /// Override this to provide custom control shutdown code for when this editor is
        /// disconnected from its view.
        /// </remarks>
        protected internal virtual void Disconnect()
        {
            IsConnected = false;
        }
        #endregion
        #region Private Methods...
        internal bool SetFocusInternal()
        {
            // Targets the first visual, in GetVisuals order, with RequestKeyboardFocusOnEnter set
            // to true.
            var focusTarget = (from c in this.GetVisuals<IInputElement>()
                               where GetRequestKeyboardFocusOnEnter((DependencyObject)c)
                               select c).FirstOrDefault();
            // Returns true only when focus was moved here. False also covers no marked element, or
            // focus already inside it.
            if (focusTarget != null && !focusTarget.IsKeyboardFocusWithin)
            {
                Keyboard.Focus(focusTarget);
                // Keyboard.Focus can be refused, so success is checked against the element that
                // actually ends up focused.
                return Keyboard.FocusedElement == focusTarget;
            }
            return false;
        }

        /// <summary>
        /// Pushes the ContentString text into Content through its explicit binding. Returns false
        /// only when the binding is active and ends up in an error state. A missing or inactive
        /// binding counts as success. With updateIfErrorState false, a binding already in error is
        /// not pushed, and false is returned.
        /// </summary>
        internal bool UpdateContentStringSource(bool updateIfErrorState)
        {
            // Get the ContentStringProperty's BEXP, as we do not want to have Content property out of sync
            var be = GetBindingExpression(ContentStringProperty);
            if (be != null && be.Status == BindingStatus.Active)
            {
                if (updateIfErrorState || !be.HasError)
                {
                    // Marks Content changes caused by this push so that OnContentChanged does not
                    // queue UserChangedValue for them. The finally block resets the flag even when
                    // UpdateSource throws.
                    _UpdatingContentFromContentString = true;
                    try
                    {
                        be.UpdateSource();
                    }
                    finally
                    {
                        _UpdatingContentFromContentString = false;
                    }
                }
                return !be.HasError;
            }
            return true;
        }

        /// <summary>
        /// Brings content to EditorSettings.PropertyType when possible. Example: with PropertyType
        /// int and content "42", Convert.ChangeType gives 42, which is assigned back to Content,
        /// and false is returned. Content that is null, already assignable or not IConvertible is
        /// left as is and true is returned. The same happens when conversion throws, as with "abc"
        /// or an overflowing "99999999999". Convert.ChangeType without a provider uses the current
        /// culture.
        /// </summary>
        private bool EnsureContentType(object proposedContent)
        {
            if (proposedContent == null)
            {
                return true;
            }
            var type = EditorSettings != null ? EditorSettings.PropertyType : null;
            if (type == null)
            {
                return true; // can't do anything about it
            }

            var contentType = proposedContent.GetType();
            if (type.IsAssignableFrom(contentType))
            {
                return true;
            }
            var convertible = proposedContent as IConvertible;
            if (convertible != null)
            {
                // Try to convert and assign.
                try
                {
                    var convertedObject = Convert.ChangeType(convertible, type);
                    Content = convertedObject;
                    return false;
                }
                catch
                {
                }
            }

            return true;
        }

        private object GetContentBindingSourceValue()
        {
            var be = GetBindingExpression(ContentProperty);
            if (be == null
                || be.DataItem == null
                || be.ParentBinding == null
                || be.ParentBinding.Path == null)
            {
                return _UnknownValue;
            }

            var sourceValue = be.DataItem.GetPropertyValue(be.ParentBinding.Path.Path);
            if (sourceValue == null)
            {
                return sourceValue;
            }

            var type = EditorSettings != null ? EditorSettings.PropertyType : null;
            if (type == null || type.IsAssignableFrom(sourceValue.GetType()))
            {
                return sourceValue;
            }

            if (sourceValue is IConvertible)
            {
                // Try to convert the value for comparison purposes -- we won't worry about the result.
                try
                {
                    sourceValue = Convert.ChangeType(sourceValue, type);
                }
                catch
                {
                }
            }

            return sourceValue;
        }

        /// <summary>
        /// Dirty means the edited value differs from what the Content binding currently reads from
        /// its source. If the source can't be read (_UnknownValue), the result is always dirty. A
        /// content change is compared with object.Equals. A text change is compared with the source
        /// as formatted by ToStringValueConverter in CurrentUICulture. Example: if the source 3
        /// formats as "3", the text "3" is clean, but "03" is dirty even though it would parse to
        /// 3. Null or empty text is clean only when the source is null. Non-empty text with no
        /// converter stays dirty.
        /// </summary>
        bool DetermineIsDirty(bool contentChanging, object newContent, string newContentString)
        {
            bool isDirty = true; // assume it's true unless we can determine otherwise

            var sourceValue = GetContentBindingSourceValue();
            if (sourceValue != _UnknownValue)
            {
                if (contentChanging)
                {
                    isDirty = !object.Equals(sourceValue, newContent);
                }
                else
                {
                    if (!string.IsNullOrEmpty(newContentString))
                    {
                        var settings = EditorSettings;
                        if (settings != null && settings.ToStringValueConverter != null)
                        {
                            var sourceString = settings.ToStringValueConverter.Convert(sourceValue, typeof(string), this, CultureInfo.CurrentUICulture) as string;
                            isDirty = newContentString != sourceString;
                        }
                    }
                    else
                    {
                        isDirty = sourceValue != null;
                    }
                }
            }
            return isDirty;
        }

        private void HandleIsEditingChanged(bool oldIsEditing, bool newIsEditing)
        {
            if (newIsEditing && !IsKeyboardFocusWithin)
            {
                // Focus is queued on the dispatcher rather than set inside the property change
                // callback, so the marked element is looked up after this change has been
                // processed.
                Dispatcher.BeginInvoke(new Func<bool>(SetFocusInternal));
            }
            if (!newIsEditing)
            {
                // Leaving editing re-reads the text from Content, dropping text that was never
                // pushed, such as text that failed validation.
                var be = GetBindingExpression(ContentStringProperty);
                if (be != null)
                {
                    be.UpdateTarget();
                }
            }

            if (oldIsEditing != newIsEditing)
            {
                OnIsEditingChanged();
            }
        }

        private void HandleIsDirtyChanged(bool oldIsDirty, bool newIsDirty)
        {
            if (oldIsDirty != newIsDirty)
            {
                OnIsDirtyChanged();
            }
        }

        void HandleSettingsChanged(EditorSettings oldSettings, EditorSettings newSettings)
        {
            if (newSettings != null)
            {
                // Infers the type from the current content. This writes to the settings object
                // itself, so other controls sharing that instance see the same PropertyType.
                if (newSettings.PropertyType == null && Content != null)
                {
                    newSettings.PropertyType = Content.GetType();
                }
                EnsureInheritedEditorSettingsProperties(newSettings);
            }
        }

        /// <summary>
        /// Each property first drops its local value, including a binding to the previous settings.
        /// It is then bound to the new settings only when IsUnsetValue reports it unset.
        /// </summary>
        void EnsureInheritedEditorSettingsProperties(EditorSettings newSettings)
        {
            // We cannot inherit property changes, so we need to copy them here

            ClearValue(ContentStringFormatProperty);
            // StringFormat is bound only when nothing else supplies ContentStringFormat.
            if (ContentStringFormat == null && newSettings.StringFormat != null)
            {
                SetBinding(ContentStringFormatProperty,
                    new Binding("StringFormat") { Source = newSettings });
            }

            ClearValue(IsInCellEditingEnabledProperty);
            if (IsInCellEditingEnabledProperty.IsUnsetValue(this, true))
            {
                SetBinding(IsInCellEditingEnabledProperty,
                    new Binding("IsInCellEditingEnabled") { Source = newSettings });
            }

            ClearValue(IsButtonHighlightedOnMouseOverProperty);
            if (IsButtonHighlightedOnMouseOverProperty.IsUnsetValue(this, true))
            {
                SetBinding(IsButtonHighlightedOnMouseOverProperty,
                    new Binding("IsButtonHighlightedOnMouseOver") { Source = newSettings });
            }

            ClearValue(AlwaysShowTextBoxProperty);
            if (AlwaysShowTextBoxProperty.IsUnsetValue(this, true))
            {
                SetBinding(AlwaysShowTextBoxProperty,
                    new Binding("AlwaysShowTextBox") { Source = newSettings });
            }

            ClearValue(CommitOnContentChangedProperty);
            if (CommitOnContentChangedProperty.IsUnsetValue(this, true))
            {
                SetBinding(CommitOnContentChangedProperty,
                    new Binding("CommitOnContentChanged") { Source = newSettings });
            }

            // Rebuilt last so the binding picks up the new settings' converter and validation
            // rule.
            SetupContentStringBinding();
        }

        /// <summary>
        /// ContentString is a two-way view of this control's own Content. Its source is written
        /// only by explicit UpdateSource calls, so typed text reaches Content only on commit, on
        /// the error retry, or with CommitOnContentChanged.
        /// </summary>
        void SetupContentStringBinding()
        {
            var settings = EditorSettings;
            var binding = new Binding("Content")
            {
                Source = this,
                // Change source only when commited
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.Explicit,

                // Grab our converter and parameters from settings if have settings
                Converter = settings != null ? settings.ToStringValueConverter : null,
                ConverterParameter = this,

                ValidatesOnExceptions = true,
                ValidatesOnDataErrors = true,
                NotifyOnValidationError = true,
                Mode = BindingMode.TwoWay,
            };
            if (settings != null)
            {
                // Mask and conversion checks apply only when settings exist.
                binding.ValidationRules.Add(new ContentStringValidationRule(this));
            }

            // Drops any earlier binding or value before the new binding is set.
            ClearValue(ContentStringProperty);
            SetBinding(ContentStringProperty, binding);
        }

        /// <summary>
        /// Opening is synchronous. OpenDialogWindow blocks in ShowDialog, and its finally block
        /// sets IsDialogWindowOpen back to false, which re-enters this handler. Listeners therefore
        /// see IsDialogWindowOpenChanged for false first and for true second, both after the dialog
        /// has closed. Setting false only raises the event and never closes a window.
        /// </summary>
        private void HandleIsDialogWindowOpenChanged(bool newIsOpen)
        {
            if (newIsOpen)
            {
                OpenDialogWindow();
            }

            var handler = IsDialogWindowOpenChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Open the DialogWindow.
        /// </summary>
        private void OpenDialogWindow()
        {
            var windowType = DialogWindowType;
            if (windowType == null)
            {
                return;
            }

            // Only window types with a public parameterless constructor can be opened; other types
            // are ignored.
            var constructor = windowType.GetConstructor(Type.EmptyTypes);
            if (constructor == null)
            {
                return;
            }

            var window = constructor.Invoke(null) as Window;

            // Ensure the visual style matches that of the parent window.
            var style = VisualStyleManager.GetEffectiveVisualStyle(this);
            if (style != VisualStyle.None)
            {
                VisualStyleManager.SetVisualStyle(window, style);
            }

            // Hands the same settings to the window so its content can read them through the
            // attached EditorSettings property.
            EditingContentControl.SetEditorSettings(window, EditorSettings);

            var settings = EditorSettings as DialogWindowEditorSettings;
            var content = Content;
            if (settings != null)
            {
                if (content == null)
                {
                    // Create the content if required.
                    if (settings.CreateNewIfNull && settings.PropertyType != null)
                    {
                        // The new instance is given only to the dialog. It reaches Content only if
                        // the dialog is accepted and the content was set directly.
                        constructor = settings.PropertyType.GetConstructor(Type.EmptyTypes);
                        if (constructor != null)
                        {
                            content = constructor.Invoke(null);
                        }
                    }
                }

                // Update anything that can be set if set.
                if (!string.IsNullOrWhiteSpace(settings.DialogWindowTitle))
                {
                    window.Title = settings.DialogWindowTitle;
                }

                if (settings.DialogWindowContentTemplate != null)
                {
                    window.ContentTemplate = settings.DialogWindowContentTemplate;
                }

                if (settings.DialogWindowStyle != null)
                {
                    window.Style = settings.DialogWindowStyle;
                }
            }

            var binding_on_content = false;

            // Hookup data bindings
            window.DataContext = this.DataContext;
            // WindowContentBinding takes precedence. Otherwise content is assigned directly only
            // when no style or template supplied it, and binding_on_content records that the
            // result may be copied back.
            if (settings != null && settings.WindowContentBinding != null)
            {
                window.SetBinding(ContentProperty, settings.WindowContentBinding);
            }
            else if (ContentProperty.IsUnsetValue(window, true))
            {
                window.Content = content;
                binding_on_content = true;
            }

            // The fallback template is looked up from this control's resources only when nothing
            // else set the window's ContentTemplate.
            if (ContentTemplateProperty.IsUnsetValue(window, true))
            {
                // Try to copy the resource internally from our resources, 
                // Case: from external template (i.e. DynamicResource), or
                // Case: when Bindings at design time are broken (i.e. resource tree not built at design time)

                var fallbackTemplate = TryFindResource("DialogWindowContentTemplate") as DataTemplate;
                if (fallbackTemplate != null)
                {
                    window.ContentTemplate = fallbackTemplate;
                }
            }

            window.Owner = Window.GetWindow(this);
            if (window != null)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            window.ShowActivated = true;

            if (window.Icon == null && window.Owner != null)
            {
                window.Icon = window.Owner.Icon;
            }

            // NaN means no size was given. Width only: height sizes to content. Height only, on a
            // window not already sizing to height: width sizes to content. Both: fixed size.
            // Neither: the window's own SizeToContent stays.
            if (settings != null && !double.IsNaN(settings.WindowWidth))
            {
                window.Width = settings.WindowWidth;
                window.SizeToContent = SizeToContent.Height;
            }

            if (settings != null && !double.IsNaN(settings.WindowHeight))
            {
                window.Height = settings.WindowHeight;
                if (window.SizeToContent == SizeToContent.Height)
                {
                    window.SizeToContent = SizeToContent.Manual;
                }
                else
                {
                    window.SizeToContent = SizeToContent.Width;
                }
            }

            // The window is passed as the event source.
            var windowingRoutedEventArgs = new RoutedEventArgs(DialogWindowOpeningEvent, window);
            RaiseEvent(windowingRoutedEventArgs);
            // A handler that marks this event handled takes over showing the window. The method
            // returns before the try block, so IsEditing is not changed and IsDialogWindowOpen is
            // not reset to false here.
            if (windowingRoutedEventArgs.Handled)
            {
                // Event was handled let the handler worry about it.
                return;
            }

            if (VisualStyleManager.VisualStyleProperty.IsUnsetValue(window, true))
            {
                var effectiveStyle = VisualStyleManager.GetEffectiveVisualStyle(this);
                if (effectiveStyle != VisualStyle.None)
                {
                    VisualStyleManager.SetVisualStyle(window, effectiveStyle);
                }
            }

            // Editing mode is held on while the dialog is shown and restored afterwards. On a
            // read-only control IsEditing is coerced to false and stays false.
            var wasEditing = this.IsEditing; // most likely to always be true
            if (!wasEditing)
            {
                IsEditing = true;
            }

            try
            {
                var dialogResult = window.ShowDialog();
                // Only an accepted dialog (DialogResult true) applies changes. Cancel or close
                // leaves Content as it was.
                if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
                {
                    // Reference comparison. Content is copied back only when the window's content
                    // was assigned directly; with WindowContentBinding nothing is copied here.
                    if (Content != window.Content)
                    {
                        // Window content is only changed if already not bound.
                        if (binding_on_content) // was a previoulsy BindingExpression in the content programmatically set to null
                        {
                            Content = window.Content;
                        }
                    }
                    // The text is refreshed even when the reference is unchanged, because the
                    // dialog may have changed the object in place.
                    var be = this.GetBindingExpression(ContentStringProperty);
                    be.UpdateTarget();
                }
            }
            catch { }
            finally
            {
                // Close the popup whether we were cancelling or dialog okayed.
                IsDialogWindowOpen = false;
                if (!wasEditing)
                {
                    IsEditing = false;
                }

                // The modal dialog took focus. Give it back to the marked editor element once the
                // dialog has closed.
                if (IsEditing)
                {
                    // Return focus that was stolen by us opening popup window.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            SetFocusInternal();
                        }));
                }
            }
        }

        /// <summary>
        /// Reacts to text edits. Edits are ignored before load, while disconnected, while a dialog
        /// is open, or with in-cell editing disabled, so none of those mark the control dirty.
        /// </summary>
        private void HandleContentStringChanged(object oldContentString, object newContentString)
        {
            // Don't try this until we have displayed ourselves and are initialized.
            // Also, only handle user interactions.
            if (!IsLoaded || !IsConnected || IsDialogWindowOpen || !IsInCellEditingEnabled)
            {
                return;
            }
            var newContentStringValue = newContentString as string;
            // Null counts as empty text; non-string values are ignored.
            if (newContentStringValue == null && newContentString != null)
            {
                return; // only process string contents
            }

            IsDirty = DetermineIsDirty(false, null, newContentStringValue);

            // If there is an error the control's source will not be updated automatically, so
            // automatically try to update it ourselves.
            // Also, if auto-committing on content change -- all main content changes are driven from here.

            // CaseTest: EnumEditor with CommitChanges = true and closed popup, key change does not handle binding
            if (Validation.GetHasError(this) || CommitOnContentChanged)
            {
                UpdateContentStringSource(true);
            }
            else
            {
                Dispatcher.ScheduleInvoke(new Action(OnUserChangedValue));
            }
        }

        /// <summary>
        /// Starts connected, so events fire after load without a Connect call.
        /// </summary>
        private bool _IsConnected = true;
        private bool _UpdatingContentFromContentString;
        #endregion

        #region Embedded Validation class ContentValidationRule
        /// <summary>
        /// Validates the typed text, mask first and then conversion to PropertyType, and returns
        /// the first failure's message. Without settings, or for non-string input, every value
        /// passes.
        /// </summary>
        class ContentStringValidationRule : ValidationRule
        {
            private EditingContentControl _Editor;

            public ContentStringValidationRule(EditingContentControl editor)
            {
                // RawProposedValue runs on the text before the converter, so conversion failures
                // surface through this rule's messages.
                ValidationStep = System.Windows.Controls.ValidationStep.RawProposedValue;
                _Editor = editor;
            }

            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                // If we don't have settings, we always validate as true
                var settings = _Editor.EditorSettings;
                if (settings == null)
                {
                    return ValidationResult.ValidResult;
                }

                var valueString = value as string;
                if (valueString == null)
                {
                    return ValidationResult.ValidResult;
                }

                var result = ValidateMask(valueString, cultureInfo);
                if (result.IsValid)
                {
                    result = ValidateConversion(valueString, cultureInfo);
                }
                return result;
            }

            ValidationResult ValidateConversion(string value, CultureInfo cultureInfo)
            {
                var settings = _Editor.EditorSettings;
                if (settings.PropertyType == null || settings.ToStringValueConverter == null)
                {
                    return ValidationResult.ValidResult; // cannot validate properly, will fail later if possible
                }
                object result;
                try
                {
                    result = settings.ToStringValueConverter.ConvertBack(value, settings.PropertyType, _Editor, cultureInfo);
                }
                catch (Exception ex)
                {
                    return new ValidationResult(false, ex.Message);
                }

                // A null result is valid, so a value can be cleared when the converter maps the
                // text to null. Example: empty text that converts to a wrong type gives "(Empty)
                // is not a valid value."
                if (result == null || settings.PropertyType.IsAssignableFrom(result.GetType()))
                {
                    return ValidationResult.ValidResult;
                }

                if (string.IsNullOrEmpty(value))
                {
                    value = "(Empty)";
                }

                var message = string.Format("{0} is not a valid value.", value);
                return new ValidationResult(false, message);
            }

            ValidationResult ValidateMask(string value, CultureInfo cultureInfo)
            {
                var settings = _Editor.EditorSettings;
                if (string.IsNullOrEmpty(settings.Mask))
                {
                    return ValidationResult.ValidResult;
                }

                // Only completeness is checked: MaskCompleted requires every required mask
                // position to be filled. Example: mask "00000" fails with "123" and passes with
                // "12345".
                var maskProvider = new MaskedTextProvider(settings.Mask);
                maskProvider.Set(value);
                if (!maskProvider.MaskCompleted)
                {
                    return new ValidationResult(false, "Value is not complete.");
                }

                return ValidationResult.ValidResult;
            }
        }
        #endregion
    }
}
