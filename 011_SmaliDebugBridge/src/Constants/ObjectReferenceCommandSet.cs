/*
 * JDWP ObjectReference command numbers for an object's type and its field values.
 */
namespace SmaliDebugBridge.Constants
{
	enum ObjectReferenceCommandSet
	{
		ReferenceType = 1,
		GetValues = 2,
		SetValues = 3
	}
}
