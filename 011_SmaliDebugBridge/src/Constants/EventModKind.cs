/*
 * JDWP modifier kinds that narrow which events an event request reports.
 */
namespace SmaliDebugBridge.Constants
{
	enum EventModKind
	{
		Count = 1,
		ThreadOnly = 3,
		ClassOnly = 4,
		ClassMatch = 5,
		ClassExclude = 6,
		LocationOnly = 7,
		ExceptionOnly = 8,
		FieldOnly = 9,
		Step = 10,
		InstanceOnly = 11
	}
}
