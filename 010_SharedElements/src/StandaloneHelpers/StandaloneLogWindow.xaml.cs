/*
 * Shows every Logger message in an AvalonEdit editor and colours each line by the level tag it
 * contains.
 */
using ICSharpCode.AvalonEdit.Rendering;
using LogFramework;
using System;
using System.Windows;
using System.Windows.Media;

namespace SharedElements.StandaloneHelpers
{
    /// <summary>
    /// Colours a whole line by the first tag found, checked in the order Debug, Success, Warning,
    /// Error, FatalError; a line with none keeps the default colour, and a line holding both
    /// "[Debug]" and "[Error]" turns blue. "[FatalError]" does not contain "[Error]", so it reaches
    /// its own purple case.
    /// </summary>
    public class LogColorLineTransformer : DocumentColorizingTransformer
    {
        readonly ICSharpCode.AvalonEdit.Document.TextDocument Document;

        public LogColorLineTransformer(ICSharpCode.AvalonEdit.Document.TextDocument doc)
        {
            Document = doc;
        }

        protected override void ColorizeLine(ICSharpCode.AvalonEdit.Document.DocumentLine line)
        {
            var text = Document.GetText(line.Offset, line.Length);
            if (text.Contains("[Debug]"))
            {
                ChangeLinePart(line.Offset, line.EndOffset, (l) => l.TextRunProperties.SetForegroundBrush(Brushes.Blue));
            }
            else if (text.Contains("[Success]"))
            {
                ChangeLinePart(line.Offset, line.EndOffset, (l) => l.TextRunProperties.SetForegroundBrush(Brushes.DarkGreen));
            }
            else if (text.Contains("[Warning]"))
            {
                ChangeLinePart(line.Offset, line.EndOffset, (l) => l.TextRunProperties.SetForegroundBrush(Brushes.OrangeRed));
            }
            else if (text.Contains("[Error]"))
            {
                ChangeLinePart(line.Offset, line.EndOffset, (l) => l.TextRunProperties.SetForegroundBrush(Brushes.Red));
            }
            else if (text.Contains("[FatalError]"))
            {
                ChangeLinePart(line.Offset, line.EndOffset, (l) => l.TextRunProperties.SetForegroundBrush(Brushes.Purple));
            }
        }
    }


    /// <summary>
    /// Interaction logic for StandaloneLogWindow.xaml
    /// </summary>
    public partial class StandaloneLogWindow : Window
    {
        public StandaloneLogWindow()
        {
            // Messages logged before this subscription are not shown.
            Logger.LogMessage += Logger_LogMessage;
            InitializeComponent();
            // Added after InitializeComponent, which creates textEditor.
            textEditor.TextArea.TextView.LineTransformers.Add(new LogColorLineTransformer(textEditor.Document));
        }

        private void Logger_LogMessage(LogMessage obj)
        {
            // Invoke runs the append on the window's UI thread, where the editor may be changed,
            // and blocks the logging thread until the append finishes.
            Dispatcher.Invoke(new Action(() =>
            {
                textEditor.AppendText(obj.ToString());
            }));
        }
    }
}
