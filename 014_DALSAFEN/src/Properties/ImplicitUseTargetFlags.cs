/*
 * Bit flags; Default equals Itself (1), and WithMembers is 3.
 */
namespace DALSAFEN.Properties
{
    using System;

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,

        Itself = 1,

        Members = 2,

        WithMembers = Itself | Members
    }
}
