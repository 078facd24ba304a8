/*
 * JDWP ReferenceType command numbers for class objects, fields and methods.
 */
namespace SmaliDebugBridge.Constants
{
	enum ReferenceTypeCommandSet
	{
		ClassObject = 11,
		FieldsWithGeneric = 14,
		MethodsWithGeneric = 15
	}
}
