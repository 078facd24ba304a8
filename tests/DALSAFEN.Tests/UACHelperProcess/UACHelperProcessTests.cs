/*
 * Runs UACHelperProcess.exe as a child process under mono and calls it through a WCF named-pipe
 * channel, covering licence registration, context-menu registry entries and shutdown.
 * HelperProcess points HOME and MONO_REGISTRY_PATH at a fresh test folder, so the helper's files
 * and registry keys land where the tests can inspect them. Its constructor blocks until the helper
 * prints its ready line or its output ends, and only then builds the client. Tests go through
 * Call, which limits each request to 30 seconds and repeats calls that fail with an IOException.
 * Each test disposes the helper, which kills it if it is still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using UACHelperProcess;
using Xunit;

namespace DALSAFEN.Tests.UACHelperProcess
{
    /// <summary>
    /// UACHelperProcess.exe started under mono with its Documents folder (HOME) and its registry
    /// (MONO_REGISTRY_PATH) in a test folder, called over its pipe on the binding and address the IDE uses.
    /// Dispose kills it if it still runs.
    /// </summary>
    internal sealed class HelperProcess : IDisposable
    {
        public readonly string Documents;
        public readonly string Registry;
        public readonly Process Process;
        /// <summary>
        /// Both output streams append here from their own threads, so every access takes the lock.
        /// </summary>
        private readonly StringBuilder _output = new StringBuilder();
        private readonly IUACHelperMethods _client;

        public HelperProcess()
        {
            string root = TestFolders.Create();
            Documents = Path.Combine(root, "home");
            Registry = Path.Combine(root, "registry");
            Directory.CreateDirectory(Documents);

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UACHelperProcess.exe");
            var startInfo = new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            startInfo.EnvironmentVariables["HOME"] = Documents;
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;

            // Started stays true once the ready line has been seen, because of the |= on the next
            // lines. Data is null when a stream closes, so the wait also ends if the helper exits
            // without becoming ready.
            bool started = false;
            var startedOrEnded = new ManualResetEventSlim();
            DataReceivedEventHandler collect = (sender, e) =>
            {
                lock (_output) _output.AppendLine(e.Data);
                started |= e.Data == "IPC Server started, waiting for commands";
                if (started || e.Data == null) startedOrEnded.Set();
            };
            Process = new Process { StartInfo = startInfo };
            Process.OutputDataReceived += collect;
            Process.ErrorDataReceived += collect;
            Process.Start();
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();

            // A timeout, or a closed stream before the ready line, kills the helper and throws
            // with everything it printed.
            if (!startedOrEnded.Wait(TimeSpan.FromSeconds(30)) || !started)
            {
                Dispose();
                throw new Exception("The helper did not start:\n" + Output);
            }

            var binding = new NetNamedPipeBinding { TransferMode = TransferMode.Streamed };
            var address = new EndpointAddress(UACHelperIPCServer.UACHHelperBaseAddress + "/" + UACHelperIPCServer.UACHHelperEndpointName);
            _client = new ChannelFactory<IUACHelperMethods>(binding, address).CreateChannel();
        }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        /// <summary>
        /// Waits 30 seconds at most for the answer. Mono's named-pipe transport resets a connection
        /// opened right after the previous call's one closed; that happens in the preamble, before
        /// the request is sent, so the call is simply made again.
        /// </summary>
        public T Call<T>(Func<IUACHelperMethods, T> call)
        {
            // Only an IOException on attempts 1 to 4 is retried, after 100 ms. On attempt 5 the
            // filter no longer matches and the exception propagates. A timeout throws a
            // TimeoutException, which the filter never catches.
            for (int attempt = 1; ; attempt++)
            {
                Task<T> task = Task.Run(() => call(_client));
                try
                {
                    // Task.Wait wraps a failed call in an AggregateException, which is why the
                    // filter inspects InnerException.
                    if (!task.Wait(TimeSpan.FromSeconds(30)))
                        throw new TimeoutException("The helper did not answer:\n" + Output);
                    return task.Result;
                }
                catch (AggregateException e) when (e.InnerException is IOException && attempt < 5)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            if (!Process.HasExited)
            {
                Process.Kill();
                // The wait is capped at 10 seconds, so Dispose cannot block indefinitely on a
                // helper that ignores the kill.
                Process.WaitForExit(10000);
            }
        }
    }

    public class UACHelperProcessTests
    {
        [Fact]
        public void RegisteredLicenceReplacesTheOlderOneInItsDocumentsFolder()
        {
            using (var helper = new HelperProcess())
            {
                string source = TestFolders.Create();
                File.WriteAllText(Path.Combine(source, "license_old.lcs"), "old");
                File.WriteAllText(Path.Combine(source, "license_new.lcs"), "new");

                UACHelperResult first = helper.Call(c => c.RegisterLicense(Path.Combine(source, "license_old.lcs")));
                UACHelperResult second = helper.Call(c => c.RegisterLicense(Path.Combine(source, "license_new.lcs")));

                Assert.True(first.Success && second.Success, helper.Output);
                // Only one licence file is left anywhere under Documents, so registering the
                // second licence removed the first.
                string installed = Assert.Single(Directory.GetFiles(helper.Documents, "license_*.lcs", SearchOption.AllDirectories));
                Assert.Equal("license_new.lcs", Path.GetFileName(installed));
                // The installed file sits in a subfolder directly under Documents: its parent's
                // parent is Documents.
                Assert.Equal(helper.Documents, Path.GetDirectoryName(Path.GetDirectoryName(installed)));
                Assert.Equal("new", File.ReadAllText(installed));
            }
        }

        [Fact]
        public void MissingLicenceFileIsRefusedWithAMessage()
        {
            using (var helper = new HelperProcess())
            {
                UACHelperResult result = helper.Call(c => c.RegisterLicense(Path.Combine(TestFolders.Create(), "license_none.lcs")));

                Assert.False(result.Success);
                Assert.Equal("License file does not exist", result.Message);
                // A refused registration leaves Documents completely empty.
                Assert.Empty(Directory.GetFiles(helper.Documents, "*", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void ContextMenuEntryIsWrittenUnderTheExtensionAndRemovedAgain()
        {
            using (var helper = new HelperProcess())
            {
                // Mono keeps each key as a folder (names in lower case) and its values in values.xml.
                string entryKey = Path.Combine(helper.Registry, "ClassesRoot", ".x10", "shell", "dalsafen");
                string commandValues = Path.Combine(entryKey, "command", "values.xml");
                string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DALSAFEN.exe");
                string command = "\"" + program + "\" \"%1\"";

                // The same entry whose command names an executable other than the program argument
                // is expected to fail. The call whose command quotes program succeeds.
                UACHelperResult refused = helper.Call(c => c.RegisterContextMenuEntry("dalsafen", ".x10", "Open in DALSAFEN", "\"/tmp/other.exe\" \"%1\"", program));
                UACHelperResult registered = helper.Call(c => c.RegisterContextMenuEntry("dalsafen", ".x10", "Open in DALSAFEN", command, program));

                Assert.False(refused.Success);
                Assert.True(registered.Success, helper.Output);
                // Mono writes values to disk a few seconds after they are set.
                var stopwatch = Stopwatch.StartNew();
                // The helper's success can come before the values file exists, so the file is
                // polled for up to 20 seconds before it is read.
                while (!File.Exists(commandValues) && stopwatch.Elapsed < TimeSpan.FromSeconds(20))
                    Thread.Sleep(100);
                Assert.Equal(command, XDocument.Load(commandValues).Root.Element("value").Value);

                UACHelperResult unregistered = helper.Call(c => c.UnregisterContextMenuEntry("dalsafen", ".x10"));

                Assert.True(unregistered.Success, helper.Output);
                // Unregistering removes the entry's own key folder but keeps its parent shell key.
                Assert.False(Directory.Exists(entryKey));
                Assert.True(Directory.Exists(Path.Combine(helper.Registry, "ClassesRoot", ".x10", "shell")));
            }
        }

        [Fact]
        public void KillServerEndsTheHelper()
        {
            using (var helper = new HelperProcess())
            {
                // KillServer returns nothing, so the lambda returns true to fit Call's Func
                // signature.
                helper.Call(c => { c.KillServer(); return true; });

                Assert.True(helper.Process.WaitForExit(20000), helper.Output);
                Assert.Equal(0, helper.Process.ExitCode);
            }
        }
    }
}
