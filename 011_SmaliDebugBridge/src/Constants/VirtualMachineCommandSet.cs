/*
 * JDWP VirtualMachine command numbers for threads, ID sizes, suspend, resume, exit and classes.
 */
namespace SmaliDebugBridge.Constants
{
	enum VirtualMachineCommandSet
	{
		AllThreads = 4,
		TopLevelThreadGroups = 5,
		IDSizes = 7,
		Suspend = 8,
		Resume=9,
		Exit=10,
		AllClassesWithGeneric = 20
	}
}
