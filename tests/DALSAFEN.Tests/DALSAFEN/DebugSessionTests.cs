using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Windows.Debugger;
using JdwpVirtualMachine;
using Xunit;

namespace DALSAFEN.Tests.DALSAFEN
{
    /// <summary>
    /// The IDE's debug session against the adb stand-in (which records the port forward) and the
    /// stand-in app VM listening on the forwarded port.
    /// </summary>
    [Collection("Tools")]
    public class DebugSessionTests
    {
        private const string Activity = "Lcom/example/app/MainActivity;";

        [Fact]
        public void BreakpointRegisteredBeforeTheSessionIsSetOnConnectAndItsHitReported()
        {
            string device = TestFolders.Create();
            File.WriteAllText(Path.Combine(device, "processes"), "u0_a42 4242 com.example.app debuggable\n");
            // The variable is process-wide, so the old value is kept and restored in the finally
            // block, or later tests would see this folder.
            string oldDevice = Environment.GetEnvironmentVariable("ADB_DEVICE_DIR");
            Environment.SetEnvironmentVariable("ADB_DEVICE_DIR", device);

            var session = new DebugSession();
            var breakpoint = new SmaliBreakpoint(Activity, "onCreate(Landroid/os/Bundle;)V", 4);
            var unloaded = new SmaliBreakpoint("Lcom/example/app/Missing;", "run()V", 0);
            session.AddBreakpoint(breakpoint);
            session.AddBreakpoint(unloaded);
            // The event lets the test wait, with a timeout, for a stop reported from whatever
            // thread raises OnStopped, and stop is only read after that wait succeeds.
            Tuple<string, string, ulong> stop = null;
            var stopped = new ManualResetEvent(false);
            session.OnStopped += (cls, method, index) => { stop = Tuple.Create(cls, method, index); stopped.Set(); };

            // Disposing the VM comes after the finally block, so Detach still talks to a running
            // VM.
            using (new VirtualMachine(Program(), DebugSession.DebugPort))
            {
                try
                {
                    // Attach runs on a task so that a hang fails the test after 20 seconds instead
                    // of blocking it.
                    var attach = Task.Run(() => session.Attach("4242"));
                    Assert.True(attach.Wait(TimeSpan.FromSeconds(20)) && attach.Result, "the session did not attach");
                    // The forward maps local tcp:8700 to the JDWP of the pid passed to Attach.
                    Assert.Equal("tcp:8700 jdwp:4242", File.ReadAllText(Path.Combine(device, "forwards")).Trim());
                    // The breakpoint's class is in the VM's program, so it is set on connect and
                    // gets a request ID. The class of the other breakpoint is not there, so its ID
                    // stays 0.
                    Assert.True(breakpoint.RequestID > 0);
                    Assert.Equal(0, unloaded.RequestID);

                    Assert.True(stopped.WaitOne(TimeSpan.FromSeconds(10)), "no stop reported");
                    Assert.Equal(Tuple.Create(Activity, "onCreate(Landroid/os/Bundle;)V", 4UL), stop);
                }
                finally
                {
                    // Also bounded by a timeout, so the environment variable is restored even if
                    // Detach hangs.
                    Task.Run(() => session.Detach()).Wait(TimeSpan.FromSeconds(20));
                    Environment.SetEnvironmentVariable("ADB_DEVICE_DIR", oldDevice);
                }
            }
            // An empty forwards file shows that Detach removed the forward it had created.
            Assert.Equal("", File.ReadAllText(Path.Combine(device, "forwards")).Trim());
            Assert.Equal(0, session.Port);
        }

        /// <summary>
        /// An activity whose main thread runs through onCreate.
        /// </summary>
        private static ProgramModel Program()
        {
            var main = new VmClass { ID = 0x100, Signature = Activity };
            main.Methods.Add(new VmMember { ID = 0x10, Name = "onCreate", Signature = "(Landroid/os/Bundle;)V", ArgumentCount = 2 });
            var thread = new VmThread { ID = 1, Name = "main" };
            // The main thread steps through indices 0, 2, 4 and 6 of onCreate. Index 4 is where
            // the breakpoint sits, so the VM reports a stop there.
            foreach (long index in new long[] { 0, 2, 4, 6 })
            {
                thread.Path.Add(new VmStep { Location = new VmLocation { ClassID = 0x100, MethodID = 0x10, Index = index } });
            }
            var model = new ProgramModel { Classes = { main } };
            model.Threads.Add(thread);
            return model;
        }
    }
}
