/*
 * JDWP step depths: step into calls, over them, or out of the current method.
 */
namespace SmaliDebugBridge.Constants
{
	public enum StepDepth
	{
		Into = 0,
		Over = 1,
		Out = 2
	}
}
