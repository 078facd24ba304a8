/*
 * Stores a reference type's tag, ID, signature, generic signature and class status. All of them
 * are set once in the constructor and are read-only afterwards.
 */
using SmaliDebugBridge.Constants;

namespace SmaliDebugBridge.Data
{
	public class JavaClass
	{
		public TypeTag TypeTag { get; private set; }

		public long ReferenceTypeID { get; private set; }

		public string Signature { get; private set; }

		public string GenericSignature { get; private set; }

		public ClassStatus Status { get; private set; }

		/// <summary>
		/// Values are stored exactly as passed, with no checks, so either signature may be null.
		/// </summary>
		public JavaClass(TypeTag typeTag, long referenceTypeId, string signature, string genericSignature, ClassStatus status)
		{
			TypeTag = typeTag;
			ReferenceTypeID = referenceTypeId;
			Signature = signature;
			GenericSignature = genericSignature;
			Status = status;
		}
	}
}
