/*
 * Pairs a debuggable app's package name with its process ID, both kept as strings and set only by
 * the constructor.
 */
namespace SmaliDebugBridge.DeviceBridge
{
	public class DebugApp
	{
		public string PackageName { get; private set; }
		public string ProcessID { get; private set; }

		public DebugApp(string packageName, string processId)
		{
			PackageName = packageName;
			ProcessID = processId;
		}
	}
}
