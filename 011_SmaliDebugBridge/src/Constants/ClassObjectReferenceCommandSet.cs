/*
 * JDWP ClassObjectReference command numbers; only ReflectedType is defined here.
 */
namespace SmaliDebugBridge.Constants
{
	enum ClassObjectReferenceCommandSet
	{
		ReflectedType = 1
	}
}
