/*
 * Signs a copy of the tiny apk with the certificate and key from External/Sign beside the test
 * binaries, then aligns it. It checks the result with zipalign -c 4 and apksigner, whose output
 * must show the v1 JAR signature only. A missing certificate makes signing fail and leaves the apk
 * in place.
 */
using System.IO;
using global::ToolWrapper;
using Xunit;

namespace DALSAFEN.Tests.ToolWrapper
{
    [Collection("Tools")]
    public class SignToolTests
    {
        readonly ToolSetup setup;

        public SignToolTests(ToolSetup setup)
        {
            this.setup = setup;
        }

        [Fact]
        public void SignedThenAlignedApkVerifies()
        {
            string apk = Path.Combine(setup.Folder, "signed.apk");
            // Working on a copy keeps the fixture's apk unsigned for the other tests in the
            // collection.
            File.Copy(setup.Apk, apk);
            string sign = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "External", "Sign");
            Assert.True(SignTool.Sign(apk, Path.Combine(sign, "certificate.pem"), Path.Combine(sign, "key.pk8")));
            Assert.True(ZipalignTool.Zipalign(apk));

            string output;
            // -c only checks the 4-byte alignment; it does not rewrite the file.
            Assert.Equal(0, setup.Run("zipalign", "-c 4 signed.apk", out output));
            Assert.Equal(0, setup.Run("apksigner", "verify -v signed.apk", out output));
            Assert.Contains("Verified using v1 scheme (JAR signing): true", output);
            Assert.Contains("Verified using v2 scheme (APK Signature Scheme v2): false", output);

            Assert.False(SignTool.Sign(apk, Path.Combine(sign, "missing.pem"), Path.Combine(sign, "key.pk8")));
            // The failed sign must not remove the apk it was given.
            Assert.True(File.Exists(apk));
        }
    }
}
