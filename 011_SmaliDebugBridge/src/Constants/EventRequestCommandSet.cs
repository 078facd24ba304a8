/*
 * JDWP EventRequest commands for setting and clearing event requests.
 */
namespace SmaliDebugBridge.Constants
{
	enum EventRequestCommandSet
	{
		Set = 1,
		Clear = 2
	}
}
