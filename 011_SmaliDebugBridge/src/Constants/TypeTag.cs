/*
 * JDWP type tags that say whether a reference type is a class, interface or array;
 * ReadCodeLocation reads one as its first byte.
 */
namespace SmaliDebugBridge.Constants
{
	public enum TypeTag
	{
		Class = 1,
		Interface = 2,
		Array = 3
	}
}
