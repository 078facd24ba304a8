/*
 * Starts the IPC server, waits for a kill request if startup succeeded, then closes it either way.
 */
using System;

namespace UACHelperProcess
{
    class Program
    {
        static void Main()
        {
            Console.WriteLine("Starting UAC Helper IPC Server");

            if (UACHelperIPCServer.StartServer())
            {
                Console.WriteLine("IPC Server started, waiting for commands");
                UACHelperIPCServer.WaitForExit();
            }

            // Also runs after a failed startup; CloseServer catches and ignores any exception of
            // its own.
            UACHelperIPCServer.CloseServer();
        }
    }
}
