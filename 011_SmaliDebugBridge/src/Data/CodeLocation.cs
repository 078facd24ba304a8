/*
 * Holds a code position made of a type tag, a class ID, a method ID and an index within the
 * method, and turns it into bytes for outgoing requests.
 */
using System.Collections.Generic;
using SmaliDebugBridge.Constants;
using Utilities;

namespace SmaliDebugBridge.Data
{
	public class CodeLocation
	{
		public TypeTag TypeTag { get; private set; }

		public long ClassID { get; private set; }

		public int MethodID { get; private set; }

		public ulong Index { get; private set; }

		public CodeLocation(TypeTag typeTag, long classId, int methodId, ulong index)
		{
			TypeTag = typeTag;
			ClassID = classId;
			MethodID = methodId;
			Index = index;
		}

		/// <summary>
		/// The output is one tag byte, then the class ID, the method ID and the index, each
		/// converted with ToByteArray. This order is the layout of a serialized location.
		/// </summary>
		public byte[] GetBytes()
		{
			List<byte> ret = new List<byte>() {(byte)TypeTag};
			
			ret.AddRange(ClassID.ToByteArray());
			ret.AddRange(MethodID.ToByteArray());
			ret.AddRange(Index.ToByteArray());

			return ret.ToArray();
		}

		public override string ToString()
		{
			return $"Class ID: {ClassID}, Method ID: {MethodID}, Index: {Index}";
		}
	}
}
