/*
 * Holds a method's ID, name, signatures and modifier bits, all set once in the constructor.
 */
namespace SmaliDebugBridge.Data
{
	public class JavaMethod
	{
		public int MethodID { get; private set; }

		public string Name { get; private set; }

		public string Signature { get; private set; }

		public string GenericSignature { get; private set; }

		/// <summary>
		/// Unlike JavaField, the modifier bits stay a plain int and are not cast to Modifiers.
		/// </summary>
		public int ModBits { get; private set; }

		public JavaMethod(int methodId, string name, string signature, string genericSignature, int modBits)
		{
			MethodID = methodId;
			Name = name;
			Signature = signature;
			GenericSignature = genericSignature;
			ModBits = modBits;
		}
	}
}
