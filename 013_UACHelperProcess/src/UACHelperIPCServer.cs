using System;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace UACHelperProcess
{
    /// <summary>
    /// Keeps one server per process in static state. StartServer must come before WaitForExit and
    /// CloseServer.
    /// </summary>
    public static class UACHelperIPCServer
    {
        // Constants for IPC communication
        public const string UACHHelperEndpointName = "UACHelperIPC";
        public const string UACHHelperBaseAddress = "net.pipe://localhost/UACHelper";

        // Kill the server
        private static bool KillServer { get; set; }

        // Variables used to create the IPC server
        private static ServiceHost Host;
        private static Mutex Mutex;

        // Mutex and wait handle for holding elevated permissions
        public const string UACHelperMutex = "UACHelperMutex";
        public const string UACHelperWaitHandle = "UACHelperWaitHandle";

        /// <summary>
        /// Initializes and starts the server.
        /// It is mandentory to call CloseServer later.
        /// </summary>
        public static bool StartServer()
        {
            try
            {
                KillServer = false;
                Host = new ServiceHost(typeof(UACHelperMethods), new Uri(UACHHelperBaseAddress));
                // Streamed under Mono only, whose named pipe client supports no other mode.
                var binding = new NetNamedPipeBinding();
                if (Type.GetType("Mono.Runtime") != null)
                    binding.TransferMode = TransferMode.Streamed;
                Host.AddServiceEndpoint(typeof(IUACHelperMethods), binding, UACHHelperEndpointName);
                // A faulted host can no longer serve calls, so this ends the wait loop instead of
                // leaving it running.
                Host.Faulted += Host_Faulted;
                Host.Open();
                // The mutex is taken only after Open succeeds. If Open throws, no mutex exists and
                // false is returned.
                CreateMutex();

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while starting IPC server, exception: " + e.Message);
                return false;
            }
        }

        private static void Host_Faulted(object sender, EventArgs e)
        {
            RequestServerKill();
        }

        /// <summary>
        /// Closes the server and releases associated resources
        /// </summary>
        public static void CloseServer()
        {
            try
            {
                // Close is attempted only from Opened. A faulted host goes straight to releasing
                // the mutex.
                if (Host.State == CommunicationState.Opened)
                {
                    Host.Close();
                }
                Mutex.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shuts down the IPC server
        /// </summary>
        public static void RequestServerKill()
        {
            KillServer = true;
        }

        /// <summary>
        /// Creates a mutex to use when the program needs extra rights
        /// </summary>
        private static void CreateMutex()
        {
            // With initiallyOwned true, this thread holds the named mutex until Close. If another
            // process already owns it, no error is raised, but ownership is not granted.
            Mutex = new Mutex(true, UACHelperMutex);
        }

        /// <summary>
        /// Busy wait for server kill request
        /// </summary>
        public static void WaitForExit()
        {
            // This named manual-reset event is set only once the host is open, so other processes
            // waiting on it know commands can be accepted. It stays signalled.
            EventWaitHandle WaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, UACHelperWaitHandle);
            WaitHandle.Set();

            // The flag is set from service calls or the Faulted handler on other threads. Polling
            // every 100 ms means exit can lag by up to that long.
            while (!KillServer)
            {
                Thread.Sleep(100);
            }
        }
    }
}
