using System;
using System.Collections.Generic;
using System.IO;
using LogFramework;

namespace ToolWrapper
{
    /// <summary>
    /// Signs apk and jar files with apksigner from External\Sign\apksigner.jar. Only the v1 (JAR)
    /// signature is written: the builds zipalign after signing, which keeps v1 valid but would
    /// break v2 and v3.
    /// </summary>
    public static class SignTool
    {
        const int Timeout = 10 * 60 * 1000;

        /// <summary> Signs file in place with a PEM or DER certificate and a PKCS#8 key. </summary>
        public static bool Sign(string file, string certPem, string keyPk8)
        {
            string jar = ToolHelper.GetExternalPath("Sign", "apksigner.jar");
            if (!File.Exists(jar))
            {
                Logger.LogError("Can't find " + jar);
                return false;
            }
            string tmpFile = file + ".signed";
            // The minimum SDK is given so that jar files without a manifest can be signed too.
            string args = string.Format("-jar {0} sign --key {1} --cert {2} --min-sdk-version 1 --v1-signing-enabled true " +
                                        "--v2-signing-enabled false --v3-signing-enabled false --v4-signing-enabled false --out {3} {4}",
                                        ToolHelper.Quote(jar), ToolHelper.Quote(keyPk8), ToolHelper.Quote(certPem), ToolHelper.Quote(tmpFile), ToolHelper.Quote(file));
            var output = new List<string>();
            int exitCode = ToolHelper.RunJava(null, args, Timeout, output);
            if (exitCode != 0 || !File.Exists(tmpFile))
            {
                Logger.LogError("Signing failed: " + string.Join(Environment.NewLine, output));
                return false;
            }
            return ReplaceFile(tmpFile, file);
        }

        /// <summary> Moves tmpFile over file. </summary>
        internal static bool ReplaceFile(string tmpFile, string file)
        {
            try
            {
                File.Delete(file);
                File.Move(tmpFile, file);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(string.Format("Can't replace '{0}', exception: {1}", file, ex.Message));
                return false;
            }
        }
    }
}
