/*
 * Shows a command-link task dialog through the Ookii wrapper and returns the button the user
 * picked. Any hyperlink clicked in the dialog is opened through the shell. Before Windows major
 * version 6, it logs a fatal error and returns null without showing anything.
 */
using System;
using System.Diagnostics;
using LogFramework;
using Ookii.Dialogs.Wpf;

namespace Utilities
{
    public static class TaskDialogHelper
    {
        /// <summary>
        ///     Shows the new task dialog.
        ///     This method shows up Windows Vista / 7 Taskdialog through Ookii "WPF" wrapper
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="mainInstruction">The main instruction.</param>
        /// <param name="content">The content.</param>
        /// <param name="expandedInformation">The expanded information.</param>
        /// <param name="buttons">The buttons.</param>
        /// <returns>The selected button</returns>
        public static TaskDialogButton ShowNewTaskDialog(string title, string mainInstruction, string content,
            string expandedInformation, params TaskDialogButton[] buttons)
        {
            if (Environment.OSVersion.Version.Major < 6)
            {
                Logger.LogFatalError("Can't use TaskDialog under Windows XP or older!!!");
                return null;
            }

            var dlg = new TaskDialog
            {
                ButtonStyle = TaskDialogButtonStyle.CommandLinks,
                CenterParent = true,
                EnableHyperlinks = true,
                ExpandedByDefault = false,
                ExpandFooterArea = true,
                MinimizeBox = false,
                ExpandedInformation = expandedInformation,
                MainInstruction = mainInstruction,
                Content = content,
                WindowTitle = title
            };

            // Buttons are added in the order they were passed.
            foreach (var button in buttons)
            {
                dlg.Buttons.Add(button);
            }

            // Links render as clickable because EnableHyperlinks is set above; this handler
            // decides what a click does.
            dlg.HyperlinkClicked += dlg_HyperlinkClicked;

            return dlg.Show();
        }

        private static void dlg_HyperlinkClicked(object sender, HyperlinkClickedEventArgs e)
        {
            try
            {
                // UseShellExecute hands the link to its default handler; a failure is logged with
                // the link and not rethrown.
                Process.Start(new ProcessStartInfo(e.Href) {UseShellExecute = true});
            }
            catch (Exception)
            {
                Logger.LogError("Can't open hyperlink: " + e.Href);
            }
        }
    }
}
