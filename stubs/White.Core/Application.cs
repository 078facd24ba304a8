// Stand-in for White.Core.Application of the UI automation library White (NuGet id TestStack.White),
// which no registry here serves. Only the member that Utilities.WhiteHandler calls.
using System.Diagnostics;

namespace White.Core
{
    /// <summary>
    /// An application that UI automation is attached to.
    /// </summary>
    public class Application
    {
        public Process Process { get; private set; }

        private Application(Process process)
        {
            Process = process;
        }

        /// <summary>
        /// Attaches to a running process; null when the process has ended.
        /// </summary>
        public static Application Attach(Process process)
        {
            process.Refresh();
            return process.HasExited ? null : new Application(process);
        }
    }
}
