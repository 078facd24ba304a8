/*
 * JDWP Method command numbers for line tables and generic variable tables.
 */
namespace SmaliDebugBridge.Constants
{
	enum MethodCommandSet
	{
		LineTable = 1,
		VariableTableWithGeneric = 5
	}
}
