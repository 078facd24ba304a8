/*
 * JDWP reply error codes. ReplyPacket casts the reply's raw short error field to this enum, so
 * None (0) marks success. A code that isn't listed keeps its number but has no name.
 */
namespace SmaliDebugBridge.Constants
{
	enum ErrorCode
	{
		None = 0,
		InvalidThread = 10,
		InvalidThread_Group = 11,
		InvalidPriority = 12,
		ThreadNotSuspended = 13,
		ThreadSuspended = 14,
		InvalidObject = 20,
		InvalidCLass = 21,
		ClassNotPrepared = 22,
		InvalidMethodID = 23,
		InvalidLocation = 24,
		InvalidFieldID = 25,
		InvalidFrameID = 30,
		NoMoreFrames = 31,
		OpaqueFrame = 32,
		NotCurrentFrame = 33,
		TypeMismatch = 34,
		InvalidSlot = 35,
		Duplicate = 40,
		NotFound = 41,
		InvalidMonitor = 50,
		NotMonitorOwner = 51,
		Interrupt = 52,
		InvalidClassFormat = 60,
		CircularClassDefinition = 61,
		FailsVerification = 62,
		AddMethodNotImplemented = 63,
		SchemaChangeNotImplemented = 64,
		InvalidTypestate = 65,
		HierarchyChangeNotImplemented = 66,
		DeleteMethodNotImplemented = 67,
		UnsupportedVersion = 68,
		NamesDontMatch = 69,
		ClassModifiersChangeNotImplemented = 70,
		MethodModifiersChangeNotImplemented = 71,

		/// <summary>
		/// Codes from 99 upward are general failures, such as absent information, illegal arguments
		/// or a dead VM. Codes below 99 concern threads, objects, frames, monitors or class
		/// redefinition.
		/// </summary>
		NotImplemented = 99,
		NullPointer = 100,
		AbsentInformation = 101,
		InvalidEventType = 102,
		IllegalArgument = 103,
		OutOfMemory = 110,
		AccessDenied = 111,
		VMDead = 112,
		Internal = 113,
		UnattachedThread = 115,
		InvalidTag = 500,
		AlreadyInvoking = 502,
		InvalidIndex = 503,
		InvalidLength = 504,
		InvalidString = 506,
		InvalidClassLoader = 507,
		InvalidArray = 508,
		TransportLoad = 509,
		TransportInit = 510,
		NativeMethod = 511,
		InvalidCount = 512
	}
}
