/*
 * Adds or removes an Explorer context-menu verb for a file extension under HKEY_CLASSES_ROOT. The
 * verb goes in shell\entryName of the extension key, or of the key named by the extension key's
 * default value when that is set. The verb key holds the caption as its default value, an Icon
 * value and a command subkey. Removal calls the same method with deleteOnly, which stops after
 * deleting the old entry.
 */
using LogFramework;
using Microsoft.Win32;

namespace Utilities
{
    public static class RegistryHelper
    {
        public static bool UnregisterContextMenuEntry(string entryName, string extension)
        {
            return RegisterContextMenuEntry(entryName, extension, null, null, null, true);
        }

        public static bool RegisterContextMenuEntry(string entryName, string extension, string entryVisibleName,
            string cmdPath, string iconPath, bool deleteOnly = false)
        {
            Logger.LogDebug("Registering context menu, " +
                            string.Format("extension: {0}, visible name: {1}, command: {2}, entry name: {3}, delete entry: {4}",
                                extension, entryVisibleName, cmdPath, entryName, deleteOnly));
            RegistryKey workingKey = Registry.ClassesRoot.OpenSubKey(extension, true);
            if (workingKey != null)
            {
                Logger.LogDebug("Existing extension key found");
                var newKeyValue = workingKey.GetValue(null);
                if (newKeyValue != null && !string.IsNullOrEmpty(newKeyValue.ToString()))
                {
                    Logger.LogDebug("Existing key redirect found: " + newKeyValue);
                    // The default value names the class key that holds the verbs; if that key is
                    // missing, the null result is caught by the check below.
                    workingKey = Registry.ClassesRoot.OpenSubKey(newKeyValue.ToString(), true);
                }
            }
            else
            {
                Logger.LogDebug("No existing extension keys found, creating new one");
                workingKey = Registry.ClassesRoot.CreateSubKey(extension);
            }

            if (workingKey == null)
            {
                Logger.LogError("Error while registering context menu, workingKey == null");
                return false;
            }

            RegistryKey shellKey = workingKey.CreateSubKey("shell");
            if (shellKey == null)
            {
                Logger.LogError("Error while registering context menu, shellKey == null");
                return false;
            }

            // Any earlier entry of this name is removed first, so registering replaces it rather
            // than merging with the old values.
            if (shellKey.OpenSubKey(entryName) != null)
                shellKey.DeleteSubKeyTree(entryName);

            if (deleteOnly)
                return true;

            RegistryKey nameKey = shellKey.CreateSubKey(entryName);
            if (nameKey == null)
            {
                Logger.LogError("Error while registering context menu, nameKey == null");
                return false;
            }

            nameKey.SetValue(null, entryVisibleName);
            nameKey.SetValue("Icon", iconPath);

            RegistryKey commandKey = nameKey.CreateSubKey("command");
            if (commandKey == null)
            {
                Logger.LogError("Error while registering context menu, commandKey == null");
                return false;
            }

            commandKey.SetValue(null, cmdPath);
            return true;
        }
    }
}
