/*
 * JDWP suspend policies: suspend no threads, only the event thread, or all threads.
 */
namespace SmaliDebugBridge.Constants
{
	enum SuspendPolicy
	{
		None = 0,
		EventThread = 1,
		All = 2
	}
}
