using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using LogFramework;
using UACHelperProcess;

namespace DALSAFEN.Logic.Communication
{
    /// <summary>
    /// Client of the UACHelperProcess beside the executable, which does the work that needs
    /// administrator rights (licence copy, Explorer context menu entries).
    /// </summary>
    public static class UACHelperIPCClient
    {
        private const string HelperFileName = "UACHelperProcess.exe";
        private const int StartTimeoutMilliseconds = 15000;

        private static IUACHelperMethods Channel;
        private static bool HelperStarted;

        /// <summary>
        /// Returns the channel to the helper, starting it (elevated where the OS has elevation)
        /// and waiting until it serves; null when it can't be started or reached.
        /// </summary>
        public static IUACHelperMethods GetIPCClient()
        {
            if (Channel != null && ((IClientChannel) Channel).State == CommunicationState.Opened)
                return Channel;

            Channel = StartHelper();
            if (Channel == null)
                Logger.LogError("Can't reach the UAC helper.");
            return Channel;
        }

        /// <summary>
        /// Stops the helper only if this process started it.
        /// </summary>
        public static void KillServer()
        {
            if (!HelperStarted || Channel == null)
                return;

            try
            {
                // Bounded: a Mono pipe call to a helper that is gone never returns.
                IUACHelperMethods channel = Channel;
                Task.Run(() => channel.KillServer()).Wait(2000);
            }
            catch (Exception ex)
            {
                Logger.LogDebug("Error while stopping the UAC helper: " + ex.Message);
            }
            Channel = null;
            HelperStarted = false;
        }

        private static IUACHelperMethods Connect()
        {
            // Streamed under Mono only, on both ends: Mono's named pipe client supports no other mode.
            // Elsewhere the default binding stays, whose Open fails until the helper's pipe exists.
            var binding = new NetNamedPipeBinding();
            if (Type.GetType("Mono.Runtime") != null)
                binding.TransferMode = TransferMode.Streamed;
            var factory = new ChannelFactory<IUACHelperMethods>(binding,
                new EndpointAddress(UACHelperIPCServer.UACHHelperBaseAddress + "/" + UACHelperIPCServer.UACHHelperEndpointName));
            try
            {
                IUACHelperMethods channel = factory.CreateChannel();
                ((IClientChannel) channel).Open();
                return channel;
            }
            catch (Exception)
            {
                factory.Abort();
                return null;
            }
        }

        private static IUACHelperMethods StartHelper()
        {
            string helperPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), HelperFileName);
            if (!File.Exists(helperPath))
            {
                Logger.LogError("Can't find the UAC helper: " + helperPath);
                return null;
            }

            bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var process = new Process();
            var ready = new ManualResetEvent(false);
            if (isWindows)
            {
                // The runas verb brings up the elevation prompt; it needs UseShellExecute.
                process.StartInfo = new ProcessStartInfo(helperPath) { UseShellExecute = true, Verb = "runas" };
            }
            else
            {
                // Mono's pipe client opens without a server, so readiness is read from the
                // helper's output instead.
                process.StartInfo = new ProcessStartInfo("mono", "\"" + helperPath + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
                process.OutputDataReceived += (s, e) =>
                {
                    if (e.Data != null && e.Data.StartsWith("IPC Server started"))
                        ready.Set();
                };
            }

            try
            {
                process.Start();
                HelperStarted = true;
            }
            catch (Win32Exception ex)
            {
                // Also thrown when the user declines the elevation prompt.
                Logger.LogError("Can't start the UAC helper: " + ex.Message);
                return null;
            }

            var watch = Stopwatch.StartNew();
            if (!isWindows)
            {
                process.BeginOutputReadLine();
                return ready.WaitOne(StartTimeoutMilliseconds) ? Connect() : null;
            }

            // On Windows opening fails until the helper's pipe exists.
            IUACHelperMethods channel = Connect();
            while (channel == null && !process.HasExited && watch.ElapsedMilliseconds < StartTimeoutMilliseconds)
            {
                Thread.Sleep(200);
                channel = Connect();
            }
            return channel;
        }
    }
}
