/*
 * Exposes a WCF service through which a client asks this helper process to do work that needs its
 * privileges: install a license file into a per-user documents folder, add or remove a registry
 * context menu entry, and stop the server. Each registration call reports its outcome as a
 * serializable UACHelperResult that holds a success flag and a message. The service behavior lets
 * calls run concurrently and passes exception details back to the client in faults.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Utilities;

namespace UACHelperProcess
{
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IUACHelperMethods
    {
        [OperationContract]
        UACHelperResult RegisterLicense(string path);

        [OperationContract]
        UACHelperResult RegisterContextMenuEntry(string entryName, string extension, string entryVisibleName, string cmdPath, string iconPath);

        [OperationContract]
        UACHelperResult UnregisterContextMenuEntry(string entryName, string extension);

        [OperationContract]
        void KillServer();
    }

    [DataContract]
    public class UACHelperResult
    {
        [DataMember]
        public bool Success { get; private set; }

        [DataMember]
        public string Message { get; private set; }
        
        /// <summary>
        /// Message defaults to an empty string, so the registry calls return only a flag.
        /// </summary>
        public UACHelperResult(bool success, string message = "")
        {
            Success = success;
            Message = message;
        }
    }

    /// <summary>
    /// With ConcurrencyMode.Multiple, several client calls can run these methods at once on
    /// different threads.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class UACHelperMethods : IUACHelperMethods
    {
        public UACHelperResult RegisterLicense(string path)
        {
            Console.WriteLine("Registering license: " + path);

            // Ensure that the license file exists
            if (!File.Exists(path))
            {
                Console.WriteLine("License file does not exist!");
                return new UACHelperResult(false, "License file does not exist");
            }

            // Copy the license file to a temporary location
            string TempFolder = FileSystem.GetRandomTmpFolder(6);
            Directory.CreateDirectory(TempFolder);
            string TempLicenseFile = Path.Combine(TempFolder, Path.GetFileName(path));
            File.Copy(path, TempLicenseFile);

            // Create the install folder
            string InstallFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Virtuous Ten Studio");
            if (!Directory.Exists(InstallFolder))
            {
                Directory.CreateDirectory(InstallFolder);
            }

            try
            {
                // Remove existing license files
                IEnumerable<string> ExistingLicenses = Directory.EnumerateFiles(InstallFolder, "license_*.lcs");
                foreach (string license in ExistingLicenses)
                {
                    File.Delete(license);
                }

                // Copy the license file to the install folder
                File.Copy(TempLicenseFile, Path.Combine(InstallFolder, Path.GetFileName(path)));
                return new UACHelperResult(true, "");
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception while copying license file, exception: " + e.Message);
                return new UACHelperResult(false, "Exception while copying license file, exception: " + e.Message);
            }
        }

        public UACHelperResult RegisterContextMenuEntry(string entryName, string extension, string entryVisibleName, string cmdPath, string iconPath)
        {
            Console.WriteLine("Registering context menu: " + entryName + ", " + extension);
            // Any local process can call this elevated helper, so the command must start a program
            // in the helper's own folder, as the IDE's quoted executable path does.
            string[] commandParts = cmdPath.Split('"');
            // Splitting on quotes puts the first quoted text at index 1. For "C:\App\ide.exe" "%1"
            // the parts are empty, C:\App\ide.exe, a space, %1 and empty, so the folder C:\App is
            // compared case-insensitively with the base directory minus its trailing separator.
            // Fewer than three parts means the command has fewer than two quote characters.
            if (commandParts.Length < 3 || !string.Equals(Path.GetDirectoryName(Path.GetFullPath(commandParts[1])),
                    AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("Command outside the program folder: " + cmdPath);
                return new UACHelperResult(false, "Command outside the program folder");
            }
            bool Result = RegistryHelper.RegisterContextMenuEntry(entryName, extension, entryVisibleName, cmdPath, iconPath, false);
            // The registry helper's boolean becomes the success flag, with an empty message.
            return new UACHelperResult(Result);
        }

        public UACHelperResult UnregisterContextMenuEntry(string entryName, string extension)
        {
            Console.WriteLine("Unregistering context menu: " + entryName + ", " + extension);
            bool Result = RegistryHelper.UnregisterContextMenuEntry(entryName, extension);
            return new UACHelperResult(Result);
        }

        public void KillServer()
        {
            // This call only forwards the shutdown request to UACHelperIPCServer, which carries
            // out the stop.
            UACHelperIPCServer.RequestServerKill();
        }
    }
}
