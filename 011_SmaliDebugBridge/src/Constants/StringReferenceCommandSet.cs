/*
 * JDWP StringReference command number for reading a string's value.
 */
namespace SmaliDebugBridge.Constants
{
	enum StringReferenceCommandSet
	{
		Value = 1
	}
}
