/*
 * JDWP value tag bytes that say which type a value on the wire has. The members are not listed in
 * numeric order.
 */
namespace SmaliDebugBridge.Constants
{
	public enum Tag
	{
		Array = 91,
		Byte = 66,
		Char = 67,
		Object = 76,
		Float = 70,
		Double = 68,
		Int = 73,
		Long = 74,
		Short = 83,
		Void = 86,
		Boolean = 90,
		String = 115,
		Thread = 116,
		ThreadGroup = 103,
		ClassLoader = 108,
		ClassObject = 99
	}
}
