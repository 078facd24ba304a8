/*
 * Exercises the adb wrapper against the repository's adb script, with a folder named in
 * ADB_DEVICE_DIR acting as the phone. xUnit builds a new instance for each test, so each test gets
 * its own device folder, while the ToolSetup fixture is shared across the Tools collection. Each
 * test creates only what it needs in its folder: an fs tree with default.prop for push and
 * install, or a processes file for jdwp. The last test creates nothing and expects failure.
 */
using System.Diagnostics;
using System.IO;
using AppSettings;
using global::ToolWrapper;
using Xunit;

namespace DALSAFEN.Tests.ToolWrapper
{
    /// <summary> Runs against the adb stand-in in stubs/adb with a folder that plays the phone. </summary>
    [Collection("Tools")]
    public class ADBToolTests
    {
        readonly ToolSetup setup;
        readonly string device;

        public ADBToolTests(ToolSetup setup)
        {
            this.setup = setup;
            // The folder is named here but not created, so a test that makes nothing in it behaves
            // as if no device were attached.
            device = Path.Combine(setup.Folder, "device" + System.Guid.NewGuid().ToString("N"));
            System.Environment.SetEnvironmentVariable("ADB_DEVICE_DIR", device);
        }

        [Fact]
        public void PushAndInstallReachTheDeviceWhenBootIsInsecure()
        {
            Directory.CreateDirectory(Path.Combine(device, "fs", "system", "framework"));
            // ro.secure=0 is what IsBootInsecure takes as insecure; the test later writes 1 to see
            // the answer flip.
            File.WriteAllText(Path.Combine(device, "fs", "default.prop"), "ro.secure=0\n");
            Assert.True(ADBTool.IsBootInsecure());
            Assert.True(ADBTool.Push(setup.Apk, "/system/framework/tiny.apk"));
            Assert.True(ADBTool.Install(setup.Apk));
            // Install places the apk under fs/data/app with its own file name.
            Assert.True(File.Exists(Path.Combine(device, "fs", "data", "app", "tiny.apk")));
            // The pushed apk is listed as a framework app because it lies under /system/framework.
            Assert.Equal(new[] { "/system/framework/tiny.apk" }, ADBTool.ListAppsOnDevice().FrameworkApps);

            // A bare dex is no apk, so install reports failure.
            Assert.False(ADBTool.Install(setup.Dex));
            File.WriteAllText(Path.Combine(device, "fs", "default.prop"), "ro.secure=1\n");
            Assert.False(ADBTool.IsBootInsecure());
        }

        [Fact]
        public void JdwpListIsReturnedThoughAdbKeepsRunning()
        {
            Directory.CreateDirectory(device);
            File.WriteAllText(Path.Combine(device, "processes"), "u0_a42 1234 org.example.tiny debuggable\nroot 1 init\n");
            int exitCode;
            Stopwatch watch = Stopwatch.StartNew();
            // Only the debuggable process id comes back; the call must return with the list even
            // though adb keeps running.
            Assert.Equal(new[] { "1234" }, ADBTool.ExecuteWithOutput("jdwp", out exitCode));
            Assert.Equal(0, exitCode);
            // The 10-second bound shows ExecuteWithOutput did not wait for adb to exit.
            Assert.True(watch.ElapsedMilliseconds < 10000);
        }

        [Fact]
        public void NoDeviceOrNoAdbFails()
        {
            // No device folder exists in this test, so the push fails.
            Assert.False(ADBTool.Push(setup.Apk, "/sdcard/"));
            string adb = PathSettings.Instance.ADB;
            // PathSettings is shared by the whole process, so the real path is restored in finally
            // before other tests run.
            PathSettings.Instance.ADB = Path.Combine(setup.Folder, "missing-adb");
            try
            {
                Assert.False(ADBTool.Execute("kill-server"));
            }
            finally
            {
                PathSettings.Instance.ADB = adb;
            }
        }
    }
}
