/*
 * Holds one internal string constant whose value is the same as its own name.
 */
namespace DALSAFEN.Logic.Misc
{
    internal static class LicenseToken
    {
        public const string DevLicense = "DevLicense";
    }
}
