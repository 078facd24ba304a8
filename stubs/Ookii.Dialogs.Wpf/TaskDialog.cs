// Stand-in for Ookii.Dialogs.Wpf's TaskDialog and its button and event types, which no registry here
// serves. A small WPF window in place of the Windows task dialog: main instruction, content with
// <a href="..."> links, command-link buttons (text and note) and expandable details. Called members only.
// The native dialog works from any thread; this window is shown on the application's UI thread.
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Ookii.Dialogs.Wpf
{
    public enum ButtonType
    {
        Custom
    }

    public enum TaskDialogButtonStyle
    {
        Standard,
        CommandLinks
    }

    public class HyperlinkClickedEventArgs : EventArgs
    {
        public HyperlinkClickedEventArgs(string href)
        {
            Href = href;
        }

        public string Href { get; private set; }
    }

    public class TaskDialogButton
    {
        public TaskDialogButton()
            : this(ButtonType.Custom)
        {
        }

        public TaskDialogButton(ButtonType type)
        {
            ButtonType = type;
        }

        public ButtonType ButtonType { get; private set; }
        public string Text { get; set; }
        public string CommandLinkNote { get; set; }
        public bool Default { get; set; }
    }

    public class TaskDialog
    {
        private static readonly Regex LinkRegex = new Regex("<a href=\"([^\"]*)\">(.*?)</a>", RegexOptions.IgnoreCase);

        public TaskDialog()
        {
            Buttons = new Collection<TaskDialogButton>();
        }

        public TaskDialogButtonStyle ButtonStyle { get; set; }
        public bool CenterParent { get; set; }
        public bool EnableHyperlinks { get; set; }
        public bool ExpandedByDefault { get; set; }
        /// <summary>
        /// Ignored in this stub, which always places the details expander below the buttons; in
        /// Ookii.Dialogs.Wpf this property moves the expanded information into the dialog's footer
        /// area.
        /// </summary>
        public bool ExpandFooterArea { get; set; }
        public bool MinimizeBox { get; set; }
        public string ExpandedInformation { get; set; }
        public string MainInstruction { get; set; }
        public string Content { get; set; }
        public string WindowTitle { get; set; }
        public Collection<TaskDialogButton> Buttons { get; private set; }

        public event EventHandler<HyperlinkClickedEventArgs> HyperlinkClicked;

        /// <summary>
        /// Shows the dialog modally and returns the button that was clicked, or null when it was closed.
        /// </summary>
        public TaskDialogButton Show()
        {
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
                return Application.Current.Dispatcher.Invoke(new Func<TaskDialogButton>(Show));

            TaskDialogButton clicked = null;
            var window = new Window
            {
                Title = WindowTitle,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 600,
                ResizeMode = MinimizeBox ? ResizeMode.CanMinimize : ResizeMode.NoResize,
                WindowStartupLocation = CenterParent ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen
            };
            if (CenterParent && Application.Current != null && Application.Current.MainWindow != window)
                window.Owner = Application.Current.MainWindow;

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = MainInstruction, FontSize = 16, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(CreateText(Content));

            foreach (TaskDialogButton button in Buttons)
            {
                TaskDialogButton current = button;
                var text = new StackPanel();
                text.Children.Add(new TextBlock { Text = button.Text, FontWeight = FontWeights.SemiBold });
                if (ButtonStyle == TaskDialogButtonStyle.CommandLinks && !string.IsNullOrEmpty(button.CommandLinkNote))
                    text.Children.Add(new TextBlock { Text = button.CommandLinkNote, TextWrapping = TextWrapping.Wrap });
                var control = new Button
                {
                    Content = text,
                    IsDefault = button.Default,
                    Margin = new Thickness(0, 6, 0, 0),
                    HorizontalContentAlignment = HorizontalAlignment.Left
                };
                control.Click += (s, e) =>
                {
                    clicked = current;
                    window.Close();
                };
                panel.Children.Add(control);
            }

            if (!string.IsNullOrEmpty(ExpandedInformation))
            {
                panel.Children.Add(new Expander
                {
                    Header = "Details",
                    IsExpanded = ExpandedByDefault,
                    Content = CreateText(ExpandedInformation),
                    Margin = new Thickness(0, 8, 0, 0)
                });
            }

            window.Content = panel;
            window.ShowDialog();
            return clicked;
        }

        /// <summary>
        /// Text with its &lt;a href&gt; links made clickable when hyperlinks are enabled.
        /// </summary>
        private TextBlock CreateText(string text)
        {
            var block = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
            if (text == null)
                return block;
            if (!EnableHyperlinks)
            {
                block.Text = text;
                return block;
            }

            int position = 0;
            foreach (Match match in LinkRegex.Matches(text))
            {
                block.Inlines.Add(new Run(text.Substring(position, match.Index - position)));
                string href = match.Groups[1].Value;
                var link = new Hyperlink(new Run(match.Groups[2].Value));
                link.Click += (s, e) =>
                {
                    var handler = HyperlinkClicked;
                    if (handler != null)
                        handler(this, new HyperlinkClickedEventArgs(href));
                };
                block.Inlines.Add(link);
                position = match.Index + match.Length;
            }
            block.Inlines.Add(new Run(text.Substring(position)));
            return block;
        }
    }
}
