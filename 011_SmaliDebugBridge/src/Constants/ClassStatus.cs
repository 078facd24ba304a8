using System.Diagnostics.CodeAnalysis;

namespace SmaliDebugBridge.Constants
{
	/// <summary>
	/// Bit flags: a status value can combine several of these.
	/// </summary>
	[SuppressMessage("ReSharper", "InconsistentNaming")]//I would like to keep the original naming!
	public enum ClassStatus
	{
		Verified = 0x1,
		Prepared = 0x2,
		Initialized = 0x4,
		Error = 0x8
	}
}
