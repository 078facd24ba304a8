/*
 * Asks the strong-name API in mscoree whether the file at path carries a verified strong-name
 * signature.
 */
using System.Runtime.InteropServices;

namespace Utilities
{
    public static class StrongNames
    {
        public static bool IsSigned(string path)
        {
            bool verified = false;
            
            var result = StrongNameSignatureVerificationEx(path, false, ref verified);
            // If the call itself fails, the method returns false; otherwise the answer is the
            // verified flag the API wrote back.
            if (result)
                return verified;
            return false;
        }
        
        // The strong name APIs can be found in strongname.h. 
        [DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
        static extern bool StrongNameSignatureVerificationEx(
            [MarshalAs(UnmanagedType.LPWStr)] string wszFilePath,
            [MarshalAs(UnmanagedType.U1)] bool fForceVerification,
            [MarshalAs(UnmanagedType.U1)] ref bool pfWasVerified);
    }
}
