/*
 * Holds a license's holder details, expiry text, file path and granted tokens, all fixed at
 * construction because every setter is private; HasToken reports whether a token was granted.
 */
using System.Collections.Generic;

namespace DALSAFEN.Logic.Misc
{
    public sealed class LicenseInformation
    {
        public string Name { get; private set; }
        public string Email { get; private set; }
        public string Additional { get; private set; }
        public string ValidUntil { get; private set; }
        public string LicensePath { get; private set; }

        private readonly List<string> Tokens;

        public LicenseInformation(string name,
                                   string email,
                                   string add,
                                   string valid,
                                   string path,
                                   List<string> tokens)
        {
            Name = name;
            Email = email;
            Additional = add;
            ValidUntil = valid;
            LicensePath = path;
            // A null list becomes empty, so HasToken returns false rather than throwing; a
            // non-null list is kept by reference, so later changes by the caller are seen here.
            Tokens = tokens ?? new List<string>();
        }

        public bool HasToken(string token)
        {
            // List.Contains uses default string equality, which is an exact, case-sensitive match.
            return Tokens.Contains(token);
        }
    }
}
