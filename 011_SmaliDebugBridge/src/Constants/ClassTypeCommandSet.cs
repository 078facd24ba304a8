/*
 * JDWP ClassType command numbers; only Superclass is defined here.
 */
namespace SmaliDebugBridge.Constants
{
	enum ClassTypeCommandSet
	{
		Superclass = 0x1
	}
}
