/*
 * JDWP ArrayReference command numbers, used as a packet's command byte.
 */
namespace SmaliDebugBridge.Constants
{
	enum ArrayReferenceCommandSet
	{
		Length = 1,
		GetValues = 2,
		SetValues = 3
	}
}
