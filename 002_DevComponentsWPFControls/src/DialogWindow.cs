/*
 * A dialog window with OK and Cancel, both driven by ApplicationCommands.Close. A command
 * parameter of "Ok" takes the OK path, and any other parameter takes the cancel path. Each path
 * first raises a tunneling preview event on the first element inside the template's content
 * presenter, and a handler can set Handled to stop the close. Validation errors that bubble up
 * from descendants are collected, and OK stays disabled until none of them still has an error.
 * Closing sets Ok, then DialogResult, and falls back to a plain Close when DialogResult cannot be
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// A WPF dialog window.
    /// </summary>
    [DesignTimeVisible(false)]
    public class DialogWindow : Window
    {
        #region routed events
        #region PreviewCancel

        /// <summary>
        /// The event tunnels from the window down to the dialog content. If any handler sets
        /// Handled, the dialog stays open.
        /// </summary>
        public static readonly RoutedEvent PreviewCancelEvent =
            EventManager.RegisterRoutedEvent("PreviewCancel", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(DialogWindow));

        public event RoutedEventHandler PreviewCancel
        {
            add { AddHandler(PreviewCancelEvent, value); }
            remove { RemoveHandler(PreviewCancelEvent, value); }
        }

        #endregion
        #region PreviewOk

        public static readonly RoutedEvent PreviewOkEvent =
            EventManager.RegisterRoutedEvent("PreviewOk", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(DialogWindow));

        public event RoutedEventHandler PreviewOk
        {
            add { AddHandler(PreviewOkEvent, value); }
            remove { RemoveHandler(PreviewOkEvent, value); }
        }

        #endregion
        #endregion

        #region dependency properties

        #region CancelButtonContent

        public static readonly DependencyProperty CancelButtonContentProperty =
            DependencyProperty.Register("CancelButtonContent", typeof(Object), typeof(DialogWindow), new FrameworkPropertyMetadata("Cancel"));

        public Object CancelButtonContent
        {
            get { return GetValue(CancelButtonContentProperty); }
            set { SetValue(CancelButtonContentProperty, value); }
        }

        #endregion
        #region HasOkButton

        public static readonly DependencyProperty HasOkButtonProperty =
            DependencyProperty.Register("HasOkButton", typeof(Boolean), typeof(DialogWindow), new UIPropertyMetadata(true));

        public Boolean HasOkButton
        {
            get { return (Boolean)GetValue(HasOkButtonProperty); }
            set { SetCurrentValue(HasOkButtonProperty, value); }
        }

        #endregion
        #region HasCancelButton

        public static readonly DependencyProperty HasCancelButtonProperty =
            DependencyProperty.Register("HasCancelButton", typeof(Boolean), typeof(DialogWindow), new UIPropertyMetadata(true));

        public Boolean HasCancelButton
        {
            get { return (Boolean)GetValue(HasCancelButtonProperty); }
            set { SetCurrentValue(HasCancelButtonProperty, value); }
        }

        #endregion
        #region Ok

        /// <summary>
        /// Ok holds the outcome of Close(bool), so it can be read even when the window was not
        /// opened modally and DialogResult could not be set.
        /// </summary>
        public static readonly DependencyProperty OkProperty =
            DependencyProperty.Register("Ok", typeof(Boolean), typeof(DialogWindow), new UIPropertyMetadata(false));

        public Boolean Ok
        {
            get { return (Boolean)GetValue(OkProperty); }
            set { SetCurrentValue(OkProperty, value); }
        }

        #endregion
        #region OkButtonContent

        public static readonly DependencyProperty OkButtonContentProperty =
            DependencyProperty.Register("OkButtonContent", typeof(Object), typeof(DialogWindow), new FrameworkPropertyMetadata("Ok"));

        public Object OkButtonContent
        {
            get { return GetValue(OkButtonContentProperty); }
            set { SetValue(OkButtonContentProperty, value); }
        }

        #endregion

        #endregion

        static DialogWindow()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogWindow), new FrameworkPropertyMetadata(typeof(DialogWindow)));
        }

        /// <summary>
        /// Holds the elements that have reported a validation error. Duplicates are kept out when
        /// adding, and CheckHasErrors removes entries whose error has been cleared.
        /// </summary>
        private List<DependencyObject> _ErrorSources = new List<DependencyObject>();

        public DialogWindow()
        {
            // The Close command binding sends both buttons' commands here. Validation.ErrorEvent
            // bubbles up from descendant bindings to the window handler.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, ApplicationCloseCommandExecuted, ApplicationCloseCommandCanExecute));

            AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(HandleValidationErrorEvent));
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // SourceInitialized is the first point at which the window has its native handle.
            base.OnSourceInitialized(e);
            this.RemoveMaximizeAndMinimizeButtons();
        }

        private void ApplicationCloseCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The parameter is cast directly, so a non-string parameter throws. A null parameter,
            // or any value other than "Ok", is treated as Cancel.
            if ((String)e.Parameter == "Ok")
                e.CanExecute = OkCommandCanExecute();
            else
                e.CanExecute = CancelCommandCanExecute();
        }

        private void ApplicationCloseCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var ok = ((String)e.Parameter == "Ok");

            if (ok)
                OkCommandExecuted();
            else
                CancelCommandExecuted();
        }

        /// <summary>
        /// Closes the window with the provided result.
        /// </summary>
        private void Close(Boolean ok)
        {
            Ok = ok;

            // Setting DialogResult throws InvalidOperationException unless the window was shown
            // with ShowDialog. In that case the window is closed directly, and Ok has already been
            // set.
            try
            {
                DialogResult = ok;
            }
            catch
            {
                Close();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A SizeToContent value that comes from the default style is switched to Manual at
            // ApplicationIdle. By then the first layout has sized the window to its content, and
            // after that the user can resize freely. A locally set value is left alone.
            var bvs = DependencyPropertyHelper.GetValueSource(this, SizeToContentProperty);
            if (bvs.BaseValueSource == BaseValueSource.DefaultStyle)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SizeToContent = SizeToContent.Manual;
                }), DispatcherPriority.ApplicationIdle);
            }
        }

        protected virtual void OnPreviewOk(RoutedEventArgs args)
        {
            RaiseOkCancel(args);
        }

        protected virtual void OnPreviewCancel(RoutedEventArgs args)
        {
            RaiseOkCancel(args);
        }

        /// <summary>
        /// The event is raised on the content, so both the window and the content can see it as it
        /// tunnels. When the "ContentPresenter" part or a descendant element is missing, it is
        /// raised on the window itself.
        /// </summary>
        private void RaiseOkCancel(RoutedEventArgs args)
        {
            var contentHost = GetTemplateChild("ContentPresenter") as FrameworkElement;
            if (contentHost != null)
            {
                var content = contentHost.GetFirstDescendent<FrameworkElement>();
                if (content != null)
                {
                    content.RaiseEvent(args);
                    return;
                }
            }

            RaiseEvent(args);
        }

        #region command methods

        protected virtual Boolean OkCommandCanExecute()
        {
            return !CheckHasErrors();
        }

        protected virtual void OkCommandExecuted()
        {
            var previewArgs = new RoutedEventArgs(PreviewOkEvent, this);
            OnPreviewOk(previewArgs);

            // don't proceed if event has been handled
            if (previewArgs.Handled)
                return;

            // Errors are checked again after the preview, so the dialog never closes with OK while
            // a tracked element is invalid.
            if (!CheckHasErrors())
                Close(true);
        }

        protected virtual Boolean CancelCommandCanExecute()
        {
            return true;
        }

        protected virtual void CancelCommandExecuted()
        {
            var previewArgs = new RoutedEventArgs(PreviewCancelEvent, this);
            OnPreviewCancel(previewArgs);

            // don't proceed if event has been handled
            if (previewArgs.Handled)
                return;

            // Unless a preview handler marked the event handled, the dialog closes with false.
            Close(false);
        }

        #endregion

        private void HandleValidationErrorEvent(object sender, ValidationErrorEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            if (source != null && !_ErrorSources.Contains(source))
                _ErrorSources.Add(source);
        }

        private Boolean CheckHasErrors()
        {
            var hasErrors = false;
            if (_ErrorSources != null && _ErrorSources.Count > 0)
            {
                // The loop walks backwards so RemoveAt does not skip entries. It stops at the
                // first element still in error. Example: for [A, B, C] with C cleared and B in
                // error, C is removed, B stops the loop, and A stays until the next call.
                for(var i = _ErrorSources.Count - 1; i >= 0; i--)
                {
                    var source = _ErrorSources[i];
                    if (Validation.GetHasError(source))
                    {
                        hasErrors = true;
                        break;
                    }
                    else
                    {
                        _ErrorSources.RemoveAt(i);
                    }
                }
            }

            return hasErrors;
        }
    }
}
