/*
 * Describes a local variable: the code index range where it applies, its name, its signature, its
 * slot, and whether it is a parameter.
 */
namespace SmaliDebugBridge.Data
{
	public class JavaLocalVariable
	{
		public long StartCodeIndex { get; private set; }

		public long EndCodeIndex { get; private set; }

		public string Name { get; private set; }

		public string Signature { get; private set; }

		public int Slot { get; private set; }

		/// <summary>
		/// This is supplied by the caller; it is not derived from the slot or the index range.
		/// </summary>
		public bool IsParameter { get; private set; }

		public JavaLocalVariable(long startCodeIndex, long endCodeIndex, string name, string signature, int slot, bool isParameter)
		{
			StartCodeIndex = startCodeIndex;
			EndCodeIndex = endCodeIndex;
			Name = name;
			Signature = signature;
			Slot = slot;
			IsParameter = isParameter;
		}
	}
}
