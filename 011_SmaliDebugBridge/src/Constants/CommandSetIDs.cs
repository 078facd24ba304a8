/*
 * JDWP command set numbers, which the CommandPacket constructor casts to a byte to fill its
 * CommandSet field.
 */
namespace SmaliDebugBridge.Constants
{
	enum CommandSetIDs
	{
		VirtualMachine = 1,
		ReferenceType = 2,
		ClassType = 3,
		Method = 6,
		ObjectReference = 9,
		StringReference = 10,
		ThreadReference = 11,
		ThreadGroupReference = 12,
		ArrayReference = 13,
		EventRequest = 15,
		StackFrame = 16,
		ClassObjectReference = 17,
		Event = 64
	}
}
