/*
 * JDWP StackFrame command numbers for frame locals and the frame's this object.
 */
namespace SmaliDebugBridge.Constants
{
	enum StackFrameCommandSet
	{
		GetValues = 1,
		SetValues = 2,
		ThisObject = 3
	}
}
