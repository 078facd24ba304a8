/*
 * Shows the application log in a dock window and keeps it scrolled to the newest entry. For each
 * added message, it scrolls to the last item on the dispatcher, and error, fatal error or success
 * messages make the main window bring the log window forward. In auto-hide mode, the first focus
 * after each deactivation scrolls down once.
 */
using System.Windows;
using DevComponents.WpfDock;
using LogFramework;
using DALSAFEN.Logic.Commands.View.Windows;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.MainWindow.DockWindows
{
    /// <summary>
    /// Interaction logic for LogsDockWindow.xaml
    /// </summary>
    public partial class LogsDockWindow : DockWindow
    {
        /// <summary>
        /// Set on deactivation and cleared after the single scroll on the next focus.
        /// </summary>
        private bool NeedScrollDown = true;

		public LogsDockWindow()
		{
			InitializeComponent();
		    MainViewModel.Instance.Logs.LogMessageAdded += Logs_LogMessageAdded;
        }


        void Logs_LogMessageAdded()
        {
            // The handler is queued on the dispatcher rather than run inline, so logView is only
            // touched on the UI thread.
            Dispatcher.BeginInvoke((System.Action) (() =>
            {
                if (logView.Items.Count > 0)
                {
                    ScrollToLastItem();
                    object lastItem = logView.Items[logView.Items.Count - 1];

                    LogMessage logMessage = lastItem as LogMessage;
                    if (logMessage == null) return;
                    // Success messages bring the log window forward too, not only errors.
                    if (logMessage.LogState == LogState.Error || logMessage.LogState == LogState.FatalError || logMessage.LogState == LogState.Success)
                    {
                        if (MainViewModel.Instance.Parent == null) return;
                        MainViewModel.Instance.Parent.BringWindowToFront(DockWindowNames.Log);
                    }
                }
            }));
        }

        private void ScrollToLastItem()
        {
            if (logView.Items.Count < 1)
                return;

            object lastItem = logView.Items[logView.Items.Count - 1];
            logView.Items.MoveCurrentTo(lastItem);
            logView.ScrollIntoView(lastItem);
        }

        /// <summary>
        /// The scroll happens only when the window is auto-hidden and the flag is set. Scrolling
        /// once per activation keeps the user's own scroll position while they stay in the window.
        /// </summary>
        private void LogView_OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (!dockWindow.IsAutoHide)
                return;

            if (!NeedScrollDown)
                return;

            ScrollToLastItem();
            NeedScrollDown = false;
        }

        private void LogsDockWindow_OnDeactivated(object sender, RoutedEventArgs e)
        {
            NeedScrollDown = true;
        }
    }
}
