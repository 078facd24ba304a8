using System;
using System.Diagnostics.CodeAnalysis;

namespace SmaliDebugBridge.Constants
{
	/// <summary>
	/// Bit flags combined with OR, e.g. Public | Static is 0x0009.
	/// </summary>
	[Flags]
	[SuppressMessage("ReSharper", "InconsistentNaming")]//I would like to keep the original naming!
	public enum Modifiers
	{
		Public = 0x0001,
		Private = 0x0002,
		Protected = 0x0004,
		Static = 0x0008,
		Final = 0x0010,
		Synchronized = 0x0020,
		Volatile = 0x0040
	}
}
