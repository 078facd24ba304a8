/*
 * Pairs an exception object ID with two code locations, one for the exception and one for its
 * catch. All three are fixed at construction.
 */
namespace SmaliDebugBridge.Data
{
	public class JavaException
	{
		public CodeLocation Location { get; private set; }

		public long ExceptionObjectID { get; private set; }

		public CodeLocation CatchLocation { get; private set; }

		public JavaException(CodeLocation location, long exceptionObjectId, CodeLocation catchLocation)
		{
			Location = location;
			ExceptionObjectID = exceptionObjectId;
			CatchLocation = catchLocation;
		}
	}
}
