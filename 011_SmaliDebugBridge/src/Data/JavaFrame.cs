/*
 * Pairs a frame ID with its code location. Both are fixed at construction.
 */
namespace SmaliDebugBridge.Data
{
	public class JavaFrame
	{
		public long ID { get; private set; }

		public CodeLocation Location { get; private set; }

		public JavaFrame(long id, CodeLocation location)
		{
			ID = id;
			Location = location;
		}
	}
}
