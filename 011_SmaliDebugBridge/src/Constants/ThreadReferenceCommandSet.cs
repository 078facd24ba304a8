/*
 * JDWP ThreadReference command numbers for thread names, suspension, status and frames.
 */
namespace SmaliDebugBridge.Constants
{
	enum ThreadReferenceCommandSet
	{
		Name = 1,
		Suspend = 2,
		Resume = 3,
		Status = 4,
		Frames = 6,
		SuspendCount = 12
	}
}
