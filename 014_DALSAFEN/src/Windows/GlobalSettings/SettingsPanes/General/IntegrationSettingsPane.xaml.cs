/*
 * Settings pane that adds and removes Explorer context menu entries for the running executable.
 * Each button handler asks the UAC helper for an IPC client, sends one register or unregister
 * request per file extension under the shared key name, and reports the combined outcome in a
 * message box. A missing client is only logged, and the handler returns without any dialog. An
 * exception from any request is both shown and logged. Register requests pass the executable's own
 * path as the icon.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Utilities;
using DALSAFEN.Logic.Communication;

namespace DALSAFEN.Windows.GlobalSettings.SettingsPanes.General
{
    public partial class IntegrationSettingsPane : UserControl
    {
        /// <summary>
        /// Key name passed with every request in this pane, so the entries for all extensions share
        /// it and the unregister calls find them by this name plus the extension.
        /// </summary>
        private const string RegistryEntryName = "dalsafen";

        public IntegrationSettingsPane()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adds an "Open in DALSAFEN" entry for .tensln solution files.
        /// </summary>
        private void btnEnableOpenSolutionFile_OnClick(object sender, RoutedEventArgs e)
        {
            // Path of the entry assembly, used both as the program in the command and as the icon.
            var assemblyLocation = Assembly.GetEntryAssembly().Location;
            // Quotes the executable path and the %1 placeholder, which the shell replaces with the
            // clicked file; for an executable at C:\Tools\app.exe the command reads
            // "C:\Tools\app.exe" "%1", so paths with spaces each stay one argument.
            var openCommand = string.Format("\"{0}\" \"%1\"", assemblyLocation);
            var iconPath = assemblyLocation;

            var client = UACHelperIPCClient.GetIPCClient();
            // Without a client no request is made; the error only goes to the log, so the user
            // sees no message box.
            if (client == null)
            {
                LogFramework.Logger.LogError("Can't create context menu entry, error while communicating with the UAC Helper.");
                return;
            }

            try
            {
                // Registers the .tensln entry with its menu text, command and icon in one request.
                var result = client.RegisterContextMenuEntry(RegistryEntryName, ".tensln", "Open in DALSAFEN", openCommand, iconPath);
                // Only one extension is involved here, so this single result decides which dialog
                // appears.
                if (result.Success)
                {
                    MessageBox.Show("Context menu successfully registered!", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show("Registering context menu failed!", "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                // An exception from the request gets the same failure dialog as an unsuccessful
                // result, plus a log entry with the exception message.
                MessageBox.Show("Registering context menu failed!", "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
                LogFramework.Logger.LogError("Registering context menu failed! Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Removes the .tensln entry that the open-solution handler adds.
        /// </summary>
        private void btnDisableOpenSolutionFile_OnClick(object sender, RoutedEventArgs e)
        {
            // Same client check as registration, including its log text about creating an entry.
            var client = UACHelperIPCClient.GetIPCClient();
            if (client == null)
            {
                LogFramework.Logger.LogError("Can't create context menu entry, error while communicating with the UAC Helper.");
                return;
            }

            try
            {
                // Only the key name and the extension are needed to remove an entry; the command
                // and icon play no part.
                var result = client.UnregisterContextMenuEntry(RegistryEntryName, ".tensln");
                if (result.Success)
                {
                    MessageBox.Show("Context menu successfully unregistered!", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show("Unregistering context menu failed!", "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unregistering context menu failed!", "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
                LogFramework.Logger.LogError("Unregistering context menu failed! Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds a "Create new DALSAFEN project" Explorer entry for .apk and .jar files.
        /// </summary>
        private void btnEnableCreateNewProject_OnClick(object sender, RoutedEventArgs e)
        {
            // Builds the same command and icon as the open-solution handler; the extension alone
            // decides which files get the create-project entry.
            var assemblyLocation = Assembly.GetEntryAssembly().Location;
            var openCommand = string.Format("\"{0}\" \"%1\"", assemblyLocation);
            var iconPath = assemblyLocation;

            var client = UACHelperIPCClient.GetIPCClient();
            if (client == null)
            {
                LogFramework.Logger.LogError("Can't create context menu entry, error while communicating with the UAC Helper.");
                return;
            }

            try
            {
                // The two requests run one after another: if the first throws, the second is never
                // sent, and if the .apk request succeeds but the .jar one fails, the .apk entry
                // stays registered while the failure dialog is shown.
                var resultApk = client.RegisterContextMenuEntry(RegistryEntryName, ".apk", "Create new DALSAFEN project", openCommand,
                    iconPath);
                var resultJar = client.RegisterContextMenuEntry(RegistryEntryName, ".jar", "Create new DALSAFEN project", openCommand,
                    iconPath);

                // Success is reported only when both extensions succeed.
                if (resultApk.Success && resultJar.Success)
                {
                    MessageBox.Show("Context menu successfully registered!", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show("Registering context menu failed!", "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Registering context menu failed!", "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
                LogFramework.Logger.LogError("Registering context menu failed! Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Removes the create-project entries for .apk and .jar under the shared key name.
        /// </summary>
        private void btnDisableCreateNewProject_OnClick(object sender, RoutedEventArgs e)
        {
            var client = UACHelperIPCClient.GetIPCClient();
            if (client == null)
            {
                LogFramework.Logger.LogError("Can't create context menu entry, error while communicating with the UAC Helper.");
                return;
            }

            try
            {
                // As with registration, both removals run in turn, and one failing result makes
                // the whole action report failure even though the other entry may already be gone.
                var resultApk = client.UnregisterContextMenuEntry(RegistryEntryName, ".apk");
                var resultJar = client.UnregisterContextMenuEntry(RegistryEntryName, ".jar");

                if (resultApk.Success && resultJar.Success)
                {
                    MessageBox.Show("Context menu successfully unregistered!", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show("Unregistering context menu failed!", "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unregistering context menu failed!", "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
                LogFramework.Logger.LogError("Unregistering context menu failed! Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds an "Open in DALSAFEN" entry for six extensions, using the same key name as the
        /// create-project entries.
        /// </summary>
        private void btnEnableOpenSingleFile_OnClick(object sender, RoutedEventArgs e)
        {
            // Same command as the other register handlers, so choosing the entry hands the clicked
            // file's path to the executable as its only argument.
            var assemblyLocation = Assembly.GetEntryAssembly().Location;
            var openCommand = string.Format("\"{0}\" \"%1\"", assemblyLocation);
            var iconPath = assemblyLocation;

            var client = UACHelperIPCClient.GetIPCClient();

            if (client == null)
            {
                LogFramework.Logger.LogError("Can't create context menu entry, error while communicating with the UAC Helper.");
                return;
            }

            try
            {
                // Six requests are sent in a fixed order; an exception stops the rest, so entries
                // registered before it remain in place.
                var resultSmali = client.RegisterContextMenuEntry(RegistryEntryName, ".smali", "Open in DALSAFEN", openCommand, iconPath);
                var resultX10 = client.RegisterContextMenuEntry(RegistryEntryName, ".x10", "Open in DALSAFEN", openCommand, iconPath);
                var resultXml = client.RegisterContextMenuEntry(RegistryEntryName, ".xml", "Open in DALSAFEN", openCommand, iconPath);
                var resultRc = client.RegisterContextMenuEntry(RegistryEntryName, ".rc", "Open in DALSAFEN", openCommand, iconPath);
                var resultProp = client.RegisterContextMenuEntry(RegistryEntryName, ".prop", "Open in DALSAFEN", openCommand, iconPath);
                var resultSh = client.RegisterContextMenuEntry(RegistryEntryName, ".sh", "Open in DALSAFEN", openCommand, iconPath);

                // All six results must succeed for the success dialog; any single failure shows
                // the generic failure dialog without saying which extension failed.
                if (resultSmali.Success && resultX10.Success &&
                    resultXml.Success && resultRc.Success &&
                    resultProp.Success && resultSh.Success)
                {
                    MessageBox.Show("Context menu successfully registered!", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show("Registering context menu failed!", "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Registering context menu failed!", "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
                LogFramework.Logger.LogError("Registering context menu failed! Exception: " + ex.Message);
            }
        }
        /// <summary>
        /// Removes the six single-file entries; because the key name is the one the create-project
        /// handlers use, only the extension tells these entries apart.
        /// </summary>
        private void btnDisableOpenSingleFile_OnClick(object sender, RoutedEventArgs e)
        {
            var client = UACHelperIPCClient.GetIPCClient();

            if (client == null)
            {
                LogFramework.Logger.LogError("Can't create context menu entry, error while communicating with the UAC Helper.");
                return;
            }

            try
            {
                // Same order as registration; a thrown exception leaves later extensions
                // unremoved, and partial success is reported as failure.
                var resultSmali = client.UnregisterContextMenuEntry(RegistryEntryName, ".smali");
                var resultX10 = client.UnregisterContextMenuEntry(RegistryEntryName, ".x10");
                var resultXml = client.UnregisterContextMenuEntry(RegistryEntryName, ".xml");
                var resultRc = client.UnregisterContextMenuEntry(RegistryEntryName, ".rc");
                var resultProp = client.UnregisterContextMenuEntry(RegistryEntryName, ".prop");
                var resultSh = client.UnregisterContextMenuEntry(RegistryEntryName, ".sh");

                if (resultSmali.Success && resultX10.Success &&
                    resultXml.Success && resultRc.Success &&
                    resultProp.Success && resultSh.Success)
                {
                    MessageBox.Show("Context menu successfully unregistered!", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show("Unregistering context menu failed!", "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unregistering context menu failed!", "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
                LogFramework.Logger.LogError("Unregistering context menu failed! Exception: " + ex.Message);
            }
        }
    }
}
