/*
 * JDWP thread status codes, running from 0 (Zombie) to 5 (Undefined).
 */
namespace SmaliDebugBridge.Constants
{
	public enum ThreadStatus
	{
		Zombie = 0,
		Running = 1,
		Sleeping = 2,
		Monitor = 3,
		Wait = 4,
		Undefined = 5
	}
}
