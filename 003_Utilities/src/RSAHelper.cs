using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using LogFramework;

namespace Utilities
{
    public static class RSAHelper
    {
        private static RSACryptoServiceProvider RSA;

        /// <summary>
        /// Loads the RSA key from its XML string.
        /// </summary>
        /// <param name="publicXml">XML string provided from CreateRSAKeys</param>
        public static void Initialize(string publicXml)
        {
            try
            {
                // If FromXmlString fails, no key stays loaded, and the error is only logged.
                RSA = new RSACryptoServiceProvider();
                RSA.FromXmlString(publicXml);
            }
            catch (Exception ex)
            {
                RSA = null;
                Logger.LogError("Error while loading RSA key! Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates a set of RSA keys.
        /// The results will be saved to the desktop folder
        /// </summary>
        public static void CreateRSAKeys()
        {
            // Creates a new 4096-bit key pair, replaces the loaded key and writes public.xml and
            // private.xml to the desktop.
            RSA = new RSACryptoServiceProvider(4096);

            string destFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            File.WriteAllText(Path.Combine(destFolder, "public.xml"), RSA.ToXmlString(false));
            File.WriteAllText(Path.Combine(destFolder, "private.xml"), RSA.ToXmlString(true));
        }

        public static string Decrypt(string input)
        {
            return Encoding.Default.GetString(Decrypt(Base64.Base64ToByte(input)));
        }

        public static byte[] Decrypt(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // Throws NullReferenceException if neither Initialize nor CreateRSAKeys has been
            // called.
            if (RSA.PublicOnly)
            {
                throw new InvalidOperationException("Private key is not loaded");
            }

            // false selects PKCS#1 v1.5 padding. Encrypt must use the same padding.
            return RSA.Decrypt(data, false);
        }

        public static string Encrypt(string input)
        {
            return Base64.ByteToBase64(Encrypt(Encoding.Default.GetBytes(input)));
        }

        /// <summary>
        /// With PKCS#1 v1.5 and a 4096-bit key the input can be at most 501 bytes, which is 512
        /// minus 11.
        /// </summary>
        public static byte[] Encrypt(byte[] cipherData)
        {
            if (cipherData == null)
                throw new ArgumentNullException("cipherData");

            return RSA.Encrypt(cipherData, false);
        }
    }
}
