/*
 * Describes a field by its ID, name and signatures, and answers static, public and private queries
 * from its modifier bits.
 */
using SmaliDebugBridge.Constants;

namespace SmaliDebugBridge.Data
{
	public class JavaField
	{
		public int FieldID { get; private set; }
		
		public string Name { get; private set; }
		
		public string Signature { get; private set; }

		public string GenericSignature { get; private set; }

		public Modifiers Modifiers { get; private set; }

		/// <summary>
		/// The raw int is cast to the Modifiers flags type without any check, so bits outside the
		/// named flags are kept.
		/// </summary>
		public JavaField(int fieldId, string name, string signature, string genericSignature, int modifiers)
		{
			FieldID = fieldId;
			Name = name;
			Signature = signature;
			GenericSignature = genericSignature;
			Modifiers = (Modifiers) modifiers;
		}

		/// <summary>
		/// Each query masks out a single flag, so a field can be static and public at the same
		/// time.
		/// </summary>
		public bool IsStatic()
		{
			return (Modifiers & Modifiers.Static) == Modifiers.Static;
		}

		public bool IsPublic()
		{
			return (Modifiers & Modifiers.Public) == Modifiers.Public;
		}

		public bool IsPrivate()
		{
			return (Modifiers & Modifiers.Private) == Modifiers.Private;
		}
	}
}
