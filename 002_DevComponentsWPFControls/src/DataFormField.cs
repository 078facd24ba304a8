/*
 * A field control that shows a header and edits its Content through a template part named
 * "Editor". Every content change is checked against the validation rules of the Content binding.
 * When CommitChanges is true, a valid value is written straight to the source; otherwise the field
 * validates and sets IsDirty. Focus, mouse and key events drive the editor: getting keyboard focus
 * starts editing, losing it commits, Enter commits and moves to the next field in the DataForm,
 * and Escape discards pending changes. The editor and form references exist only after
 * OnApplyTemplate, and the event handlers do nothing until then.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Automation.Provider;
using System.Windows.Automation;
using System.Globalization;
using System.Windows.Threading;
using System.ComponentModel;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents an individual field within a data form.
    /// </summary>
    [DesignTimeVisible(false)]
    public class DataFormField : HeaderedContentControl
    {
        #region dependency property keys

        /// <summary>
        /// ComponentResourceKey pairs this type with a string id, so themes and styles can supply
        /// these brushes under keys that will not clash with other resources.
        /// </summary>
        public static readonly ComponentResourceKey EditingBackgroundKey = new ComponentResourceKey(typeof(DataFormField), "EditingBackgroundKey");

        public static readonly ComponentResourceKey EditingBorderBrushKey = new ComponentResourceKey(typeof(DataFormField), "EditingBorderBrushKey");

        public static readonly ComponentResourceKey ReadOnlyForegroundKey = new ComponentResourceKey(typeof(DataFormField), "ReadOnlyForegroundKey");

        #endregion

        #region private fields

        private DataFormCompositeField _Parent;

        #endregion

        #region routed events
        #region ContentChanged

        /// <summary>
        /// The event bubbles, so an ancestor can watch content changes from any field. It is raised
        /// after validation and after any commit or dirty marking has run.
        /// </summary>
        public static readonly RoutedEvent ContentChangedEvent =
            EventManager.RegisterRoutedEvent("ContentChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Object>), typeof(DataFormField));

        public event RoutedPropertyChangedEventHandler<Object> ContentChanged
        {
            add { AddHandler(ContentChangedEvent, value); }
            remove { RemoveHandler(ContentChangedEvent, value); }
        }

        #endregion

        #endregion

        #region dependency properties

        #region CommitChanges

        /// <summary>
        /// The field shares the composite field's CommitChanges property through AddOwner. Its
        /// change callback passes the new value on to HandleCommitChangesChanged.
        /// </summary>
        public static readonly DependencyProperty CommitChangesProperty =
            DataFormCompositeField.CommitChangesProperty.AddOwner(typeof(DataFormField),
            new FrameworkPropertyMetadata((s, e) =>
            {
                var field = (DataFormField)s;
                field.HandleCommitChangesChanged((Boolean)e.NewValue);
            }));

        public Boolean CommitChanges
        {
            get { return (Boolean)GetValue(CommitChangesProperty); }
            // SetCurrentValue changes the effective value without replacing a binding or style
            // setter on the property.
            set { SetCurrentValue(CommitChangesProperty, value); }
        }

        #endregion

        #region EditorSettings

        public static readonly DependencyProperty EditorSettingsProperty =
            DependencyProperty.Register("EditorSettings", typeof(EditorSettings), typeof(DataFormField), new UIPropertyMetadata(null));
        public EditorSettings EditorSettings
        {
            get { return (EditorSettings)GetValue(EditorSettingsProperty); }
            set { SetCurrentValue(EditorSettingsProperty, value); }
        }

        #endregion

        #region EditorStyle

        public static readonly DependencyProperty EditorStyleProperty =
            DependencyProperty.Register("EditorStyle", typeof(Style), typeof(DataFormField), new UIPropertyMetadata(null));
        public Style EditorStyle
        {
            get { return (Style)GetValue(EditorStyleProperty); }
            set { SetCurrentValue(EditorStyleProperty, value); }
        }

        #endregion

        #region IsDirty

        /// <summary>
        /// IsDirty is read-only to WPF bindings and setters; it can only be written through the
        /// private key, which the CLR setter uses.
        /// </summary>
        private static readonly DependencyPropertyKey IsDirtyPropertyKey =
            DependencyProperty.RegisterReadOnly("IsDirty", typeof(Boolean), typeof(DataFormField), new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsDirtyProperty =
            IsDirtyPropertyKey.DependencyProperty;

        public Boolean IsDirty
        {
            get { return (Boolean)GetValue(IsDirtyProperty); }
            set { SetValue(IsDirtyPropertyKey, value); }
        }

        #endregion

        #endregion
        static DataFormField()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DataFormField), new FrameworkPropertyMetadata(typeof(DataFormField)));
        }

        /// <summary>
        /// The composite field is stored so that PropertyPath can put the parent's DataPath in
        /// front of this field's property name. Header is bound by the path DisplayName, which the
        /// descriptor types carry.
        /// </summary>
        internal DataFormField(DataFormCompositeField parent)
        {
            _Parent = parent;

            this.Bind(HeaderProperty, "DisplayName");
        }

        public Boolean IsEditing
        {
            get
            {
                return _Editor != null && _Editor.IsEditing;
            }
        }

        /// <summary>
        /// PropertyPath is null when there is no descriptor. Example: a parent DataPath of
        /// "Address" with PropertyName "City" gives "Address.City", and a null parent DataPath
        /// gives just "City".
        /// </summary>
        public String PropertyPath
        {
            get
            {
                var fieldDescriptor = FieldDescriptor;
                if (fieldDescriptor == null)
                    return null;

                var parentDp = _Parent.DataPath;
                if (parentDp != null)
                    parentDp += ".";

                return parentDp + fieldDescriptor.PropertyName;
            }
        }

        public DataFormFieldDescriptor FieldDescriptor
        {
            // DataContext is cast directly, so a DataContext of another type throws
            // InvalidCastException; a null DataContext gives null.
            get { return (DataFormFieldDescriptor)DataContext; }
        }

        private EditingContentControl _Editor;
        private DataForm _ParentForm;

        /// <summary>
        /// Either reference can come back null, for example when the template has no "Editor" part.
        /// Every later use checks for null first.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _Editor = GetTemplateChild("Editor") as EditingContentControl;
            _ParentForm = this.GetVisualParent<DataForm>();
        }

        /// <summary>
        /// With CommitChanges on, an invalid value is not written to the source and stays only in
        /// Content. With it off, the field is marked dirty whether or not the value is valid, and
        /// validation runs only to show errors.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            if (CommitChanges)
            {
                if (Validate())
                    CommitPendingChanges();
            }
            else
            {
                Validate();
                IsDirty = true;
            }

            var ncce = new RoutedPropertyChangedEventArgs<Object>(oldContent, newContent, ContentChangedEvent);
            RaiseEvent(ncce);
        }

        /// <summary>
        /// Only starts editing when the editor is not already editing. BeginEdit also skips a
        /// read-only editor.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            if (_Editor != null && !_Editor.IsEditing)
            {
                BeginEdit(null);
            }
        }

        /// <summary>
        /// Focus moving anywhere inside the field starts editing. Focus leaving the whole field
        /// commits the editor's edit, so a tab or click away saves the value.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);

            if (_Editor == null)
                return;

            if (IsKeyboardFocusWithin)
            {
                if (!_Editor.IsEditing)
                    BeginEdit(null);
            }
            else
            {
                _Editor.EndEdit(EditEndingAction.Commit);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (_Editor == null)
                return;

            // The edit is committed before moving on, so the value is saved before focus goes
            // elsewhere. The move uses the form's own directional navigation mode.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                _Editor.EndEdit(EditEndingAction.Commit);

                if (_ParentForm != null)
                {
                    var dir = KeyboardNavigation.GetDirectionalNavigation(_ParentForm);
                    _ParentForm.NavigateNext(NavigationDirection.Down, dir);
                }
            }
            else if (e.Key == Key.Escape)
            {
                var popup = ((DependencyObject)e.OriginalSource).GetVisualParent<Popup>();
                if (popup == null)
                {
                    _Editor.ClearPendingChanges();
                }
                // if in auto complete mode, then close popup first before clearing pending changes from editor
                else
                {
                    // Runs at ContextIdle, after the popup has closed. If the editor is still
                    // editing, focus is put back in it so typing can continue.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _Editor.ClearPendingChanges();
                        if (_Editor.IsEditing)
                            _Editor.SetFocusInternal();
                    }), DispatcherPriority.ContextIdle);
                }
            }
        }

        /// <summary>
        /// When focus is already inside the field, the method returns without handling the event,
        /// so the click still reaches the inner controls.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // if this is already focused, exit
            if (IsKeyboardFocusWithin)
                return;

            // If Focus fails now, it is tried once more at ContextIdle. Either way the click is
            // marked handled.
            if (!Focus())
            {
                Dispatcher.BeginInvoke(new Func<Boolean>(Focus), DispatcherPriority.ContextIdle);
            }

            e.Handled = true;
        }

        /// <summary>
        /// initialText is passed to the editor unchanged. Nothing happens when there is no editor.
        /// </summary>
        public void BeginEdit(String initialText)
        {
            // don't start editing if readonly
            if (_Editor != null && !_Editor.IsReadOnly)
                _Editor.BeginEdit(initialText);
        }

        /// <summary>
        /// UpdateTarget reloads Content from the source, throwing away unsaved edits. Without a
        /// Content binding this does nothing.
        /// </summary>
        public void ClearPendingChanges()
        {
            var contentBinding = GetBindingExpression(ContentProperty);
            if (contentBinding != null)
                contentBinding.UpdateTarget();
        }

        /// <summary>
        /// UpdateSource writes the current Content back to the bound source. Nothing happens when
        /// Content is unbound.
        /// </summary>
        public void CommitPendingChanges()
        {
            var contentBinding = GetBindingExpression(ContentProperty);
            if (contentBinding != null)
                contentBinding.UpdateSource();
        }

        /// <summary>
        /// Rules run in order against the current Content using CurrentUICulture. The first failing
        /// rule marks the binding invalid with its error content, and the later rules are skipped.
        /// With no Content binding, the value counts as valid.
        /// </summary>
        public Boolean Validate()
        {
            var contentBinding = GetBindingExpression(ContentProperty);
            if (contentBinding == null)
                return true;

            var valid = true;
            foreach (var validationRule in contentBinding.ParentBinding.ValidationRules)
            {
                var vr = validationRule.Validate(Content, CultureInfo.CurrentUICulture);
                if (!vr.IsValid)
                {
                    valid = false;
                    Validation.MarkInvalid(contentBinding, new ValidationError(validationRule, contentBinding, vr.ErrorContent, null));
                    break;
                }
            }

            // When the value is valid and an error is showing, the error is cleared and the
            // editor's CommitOnContentChanged goes back to its default. While the value is
            // invalid, that flag is set to true.
            if (valid && Validation.GetHasError(this))
            {
                Validation.ClearInvalid(contentBinding);

                if (_Editor != null)
                    _Editor.ClearValue(EditingContentControl.CommitOnContentChangedProperty);
            }
            else if(!valid && _Editor != null)
            {
                _Editor.CommitOnContentChanged = true;
            }

            return valid;
        }

        /// <summary>
        /// Returns NaN when there is no Header or no "Header" template part. An infinite size is
        /// used for measuring, so the result is the header's natural, unconstrained width.
        /// </summary>
        internal Double GetHeaderDesiredWidth()
        {
            if (Header != null)
            {
                var element = GetTemplateChild("Header") as FrameworkElement;
                if (element != null)
                {
                    if (!element.IsMeasureValid)
                        element.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

                    return element.DesiredSize.Width;
                }
            }

            return Double.NaN;
        }

        /// <summary>
        /// Changes made before the field is loaded are ignored. Turning the property on commits the
        /// pending Content if it is valid, and turning it off does nothing.
        /// </summary>
        private void HandleCommitChangesChanged(Boolean newCommitChanges)
        {
            if (!IsLoaded)
                return;

            if (newCommitChanges && Validate())
            {
                CommitPendingChanges();
            }
        }
    }
}
