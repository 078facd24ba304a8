using System;
using System.Linq;
using System.Windows;
using LogFramework;
using SharedElements.StandaloneHelpers;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.LogViewer
{
    /// <summary>
    /// Shows every logger message, whatever the log panel's filters, starting with the messages
    /// the log panel already holds.
    /// </summary>
    public partial class DebugLogWindow : Window
    {
        private readonly MainViewModel _MainViewModel;

        public DebugLogWindow(MainViewModel mainViewModel)
        {
            _MainViewModel = mainViewModel;
            InitializeComponent();
            textEditor.TextArea.TextView.LineTransformers.Add(new LogColorLineTransformer(textEditor.Document));
        }

        public void Initialize()
        {
            foreach (LogMessage message in _MainViewModel.Logs.LogMessages.ToArray())
                textEditor.AppendText(message + Environment.NewLine);
            Logger.LogMessage += Logger_LogMessage;
        }

        private void Logger_LogMessage(LogMessage message)
        {
            // Messages may come from any thread.
            Dispatcher.BeginInvoke(new Action(() => textEditor.AppendText(message + Environment.NewLine)));
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Logger.LogMessage -= Logger_LogMessage;
        }
    }
}
