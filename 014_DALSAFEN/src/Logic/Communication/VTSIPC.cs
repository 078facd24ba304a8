using System;
using System.ServiceModel;
using System.Threading.Tasks;
using LogFramework;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Logic.Communication
{
    /// <summary>
    /// Hosts IVTSIPCMethods on a named pipe so that a newly started process can pass its command
    /// line to the instance already running.
    /// </summary>
    public static class VTSIPC
    {
        public const string BaseAddress = "net.pipe://localhost/VTSIPC";
        public const string EndpointName = "VTSIPCMethods";

        private static ServiceHost Host;

        /// <summary>
        /// Streamed transfer on both ends: Mono's named pipe client supports no other mode.
        /// </summary>
        private static NetNamedPipeBinding CreateBinding()
        {
            return new NetNamedPipeBinding
            {
                TransferMode = TransferMode.Streamed
            };
        }

        public static void StartServer()
        {
            try
            {
                Host = new ServiceHost(typeof(VTSIPCMethods), new Uri(BaseAddress));
                Host.AddServiceEndpoint(typeof(IVTSIPCMethods), CreateBinding(), EndpointName);
                Host.Open();
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Can't start the IPC server, later starts open a new window. Exception: " + ex.Message);
                Host = null;
            }
        }

        public static void CloseServer()
        {
            try
            {
                if (Host != null && Host.State == CommunicationState.Opened)
                {
                    Host.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug("Error while closing the IPC server: " + ex.Message);
            }
            Host = null;
        }

        /// <summary>
        /// True when an instance is running and took the arguments.
        /// </summary>
        public static bool PassArgumentsToRunningInstance(string[] args)
        {
            var factory = new ChannelFactory<IVTSIPCMethods>(CreateBinding(), new EndpointAddress(BaseAddress + "/" + EndpointName));
            try
            {
                IVTSIPCMethods channel = factory.CreateChannel();
                // Mono's pipe client neither fails on a missing pipe nor honours the timeouts, so
                // the call itself is bounded.
                if (Task.Run(() => channel.HandleStartup(args)).Wait(TimeSpan.FromSeconds(5)))
                {
                    factory.Close();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            factory.Abort();
            return false;
        }
    }

    /// <summary>
    /// Runs in the instance already running: opens what the new process was started with.
    /// </summary>
    public class VTSIPCMethods : IVTSIPCMethods
    {
        public void HandleStartup(string[] args)
        {
            Logger.LogDebug("Got the command line of a new start: " + string.Join(" ", args));
            MainViewModel mainViewModel = MainViewModel.Instance;
            if (mainViewModel == null || mainViewModel.Parent == null)
                return;

            mainViewModel.Parent.Dispatcher.BeginInvoke((Action) (() =>
            {
                mainViewModel.Parent.BringToFront();
                // Without a file to open the window only comes to the front.
                if (args.Length > 1)
                    mainViewModel.Parent.HandleCmdArguments(args);
            }));
        }
    }
}
