using System.Collections.Generic;

namespace ToolWrapper
{
    /// <summary>
    /// Applications found on the device, as remote paths that ADBTool.Pull takes.
    /// </summary>
    public class DeviceApplications
    {
        public List<string> FrameworkApps { get; private set; }

        public DeviceApplications()
        {
            FrameworkApps = new List<string>();
        }
    }
}
