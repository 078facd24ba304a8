/*
 * JDWP event kind numbers. They are grouped with gaps, so a number outside the listed ones still
 * casts to EventKind but has no name.
 */
namespace SmaliDebugBridge.Constants
{
	public enum EventKind
	{
		SingleStep = 1,
		Breakpoint = 2,
		FramePop = 3,
		Exception = 4,
		UserDefined = 5,
		ThreadStart = 6,
		ThreadEnd = 7,
		ClassPepare = 8,
		ClassUnload = 9,
		ClassLoad = 10,

		FieldAccess = 20,
		FieldModification = 21,

		ExceptionCatch = 30,

		MethodEntry = 40,
		MethodExit = 41,

		VMInit = 90,
		VMDeath = 99
	}
}
