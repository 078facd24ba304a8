/*
 * Drives the logcat view model with a shell script set as the adb path. The script answers only
 * "logcat", prints two entries and a divider line, and then sleeps, so the listener keeps running
 * until it is stopped. The test waits on LogcatChanged until the progress message reads "Ready!"
 * and checks the parsed text. It then narrows the view with the filter, exclude and verbosity
 * settings, and stops the listener in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AppSettings;
using ICSharpCode.AvalonEdit.Document;
using SharedElements.LogcatViewer;
using Xunit;

namespace DALSAFEN.Tests.SharedElements
{
    public class LogcatViewModelTests
    {
        /// <summary>
        /// An adb stand-in prints two logcat lines and a line that is no logcat entry, then keeps running.
        /// </summary>
        static string WriteAdb(string folder)
        {
            string adb = Path.Combine(folder, "adb");
            // Any first argument other than logcat makes the script exit 1; exec sleep 30 keeps
            // the process alive instead of ending the output stream.
            File.WriteAllText(adb, "#!/bin/sh\n[ \"$1\" = logcat ] || exit 1\necho 'E/Crash( 123): boom'\necho 'D/Other(  45): fine'\necho '--------- beginning of main'\nexec sleep 30\n");
            // The written file needs execute rights before it can be started as adb; chmod gets up
            // to 10 seconds.
            using (var chmod = Process.Start("chmod", "+x " + adb)) chmod.WaitForExit(10000);
            return adb;
        }

        [Fact]
        public void ReceiverCollectsAdbLogcatAndTheFilterNarrowsTheView()
        {
            string folder = TestFolders.Create();
            PathSettings.Instance.Initialize(folder);
            PathSettings.Instance.ADB = WriteAdb(folder);
            var vm = new LogcatViewModel();
            vm.Initialize();
            vm.Transformer = new LogcatColorizerLineTransformer(new TextDocument());
            // The event lets the wait loop wake as soon as the log changes instead of only
            // sleeping between checks.
            var changed = new AutoResetEvent(false);
            vm.LogcatChanged += () => changed.Set();

            vm.StartListener();
            try
            {
                // The view is refreshed once a second has passed without new entries.
                var deadline = DateTime.UtcNow.AddSeconds(20);
                while (vm.ProgressMessage != "Ready!" && DateTime.UtcNow < deadline) changed.WaitOne(500);

                // The loop before this wakes at least every 500 ms and gives up after 20 seconds,
                // and this assertion then reports the timeout.
                Assert.Equal("Ready!", vm.ProgressMessage);
                // The divider line, which is no logcat entry, still counts, giving 3.
                Assert.Equal(3, vm.EntryCounter);
                // The expected text shows the parsed form: spaces around the process id are
                // dropped, two spaces come before the message, and lines end in CRLF.
                Assert.Equal("E/Crash(123):  boom\r\nD/Other(45):  fine\r\n--------- beginning of main\r\n", vm.LogcatText);

                // "BOOM" still matches the lower-case "boom", so the filter ignores case.
                vm.FilterText = "BOOM";
                Assert.Equal("E/Crash(123):  boom\r\n", vm.LogcatText);
                vm.FilterText = "";
                vm.ExcludeText = "crash";
                vm.Verbosity = "d";
                // With the Crash entry excluded and the verbosity set to d, only the debug entry
                // stays, and the divider line is hidden too.
                Assert.Equal("D/Other(45):  fine\r\n", vm.LogcatText);
                Assert.Equal(1, vm.VisibleEntryCounter);
            }
            finally
            {
                vm.StopListener();
            }
            // Stopping the listener must leave IsRunning false once StopListener has returned.
            Assert.False(vm.IsRunning);
        }
    }
}
