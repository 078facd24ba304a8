/*
 * JDWP step sizes: the smallest possible step, or one source line.
 */
namespace SmaliDebugBridge.Constants
{
	public enum StepSize
	{
		Min = 0,
		Line = 1
	}
}
