using System.Diagnostics;
using White.Core;

namespace Utilities
{
    /// <summary>
    /// Handles White related processing.
    /// </summary>
    public class WhiteHandler
    {
        /// <summary>
        /// Connects to given process. Returns it's success.
        /// </summary>
        /// <param name="process">Process to attach.</param>
        /// <returns>Returns it's success</returns>
        public bool Connect(Process process)
        {
            // The attached Application is discarded. Only whether Attach returned non-null is
            // reported.
            return Application.Attach(process) != null;
        }
    }
}
