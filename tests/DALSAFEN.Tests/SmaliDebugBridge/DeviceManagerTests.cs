/*
 * Checks device and debuggable-app listing through the adb script in the repository's stubs
 * folder, which reads the phone's state from the folder named in ADB_DEVICE_DIR. Of the three
 * processes written to that folder, only the one marked debuggable is expected back, as its
 * package name and process id.
 */
using System;
using System.IO;
using System.Linq;
using AppSettings;
using SmaliDebugBridge.DeviceBridge;
using Xunit;

namespace DALSAFEN.Tests.SmaliDebugBridge
{
    /// <summary>
    /// Devices and debuggable apps as adb reports them, from the adb stand-in with a folder that plays the phone.
    /// </summary>
    public class DeviceManagerTests
    {
        [Fact]
        public void ListsTheAttachedDeviceAndItsDebuggableApp()
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries until a folder holding "stubs" turns up; if none
            // does, GetDirectoryName ends in null at the root and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(repo, "stubs")))
                repo = Path.GetDirectoryName(repo);
            PathSettings.Instance.ADB = Path.Combine(repo, "stubs", "adb", "adb");
            string device = TestFolders.Create();
            Environment.SetEnvironmentVariable("ADB_DEVICE_DIR", device);
            File.WriteAllText(Path.Combine(device, "processes"), "root 1 /init\nu0_a42 4242 com.example.app debuggable\nu0_a43 4343 com.example.other\n");

            var devices = DeviceManager.GetAttachedDevices();

            Assert.Equal(new[] { "standin0001 - Device" }, devices.Select(d => d.ToString()));
            // root's /init and the unmarked com.example.other process are both left out.
            Assert.Equal(new[] { "com.example.app 4242" }, devices[0].GetDebugApps().Select(a => a.PackageName + " " + a.ProcessID));
        }
    }
}
