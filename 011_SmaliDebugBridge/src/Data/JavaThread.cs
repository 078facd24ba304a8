/*
 * Holds a thread's ID, name and status, set once in the constructor and read-only afterwards.
 */
using SmaliDebugBridge.Constants;

namespace SmaliDebugBridge.Data
{
	public class JavaThread
	{
		public long ID { get; private set; }

		public string Name { get; private set; }

		public ThreadStatus Status { get; private set; }

		public JavaThread(long id, string name, ThreadStatus status)
		{
			ID = id;
			Name = name;
			Status = status;
		}
	}
}
