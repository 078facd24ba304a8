/*
 * Covers M10Transformer end to end on fixture files: Decode writes an x10 file into a folder named
 * after the m10 file, Encode rebuilds the m10 beside that folder, and Test checks a file at the
 * Raw, High or Xml level. Each test works in its own temp folder.
 */
using System.IO;
using System.Linq;
using M10Framework;
using Xunit;

namespace DALSAFEN.Tests.M10
{
    public class M10TransformerTests
    {
        [Fact]
        public void DecodeWritesX10InFolderNamedAfterFile()
        {
            string folder = M10Fixtures.TempFolder();
            string m10 = Path.Combine(folder, "minimal.m10");
            File.WriteAllBytes(m10, M10Fixtures.Minimal());
            // A stale subfolder shows that Decode clears the output folder first.
            Directory.CreateDirectory(Path.Combine(folder, "minimal", "old"));

            Assert.True(M10Transformer.Decode(m10, false, false));

            Assert.False(Directory.Exists(Path.Combine(folder, "minimal", "old")));
            // The three lists become FxDefaultContainer elements with hex headers without leading
            // zeros, and the Name property's Header is the Value block header 0x0E4A4722 in
            // decimal.
            string expected =
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
                "<m10 Filename=\"minimal.m10\" Version=\"1\" Header=\"\">\r\n" +
                "  <FxDefaultContainer Header=\"0x72aa706b\" />\r\n" +
                "  <FxDefaultContainer Header=\"0x150a8d11\" />\r\n" +
                "  <FxDefaultContainer Header=\"0xdc10c5e\">\r\n" +
                "    <Childs>\r\n" +
                "      <FxDynamicImage Header=\"0x22222222\" Type=\"0x51a63a9c\" Name=\"bg\">\r\n" +
                "        <Properties>\r\n" +
                "          <String Name=\"Name\" Header=\"239748898\" IDC=\"true\">bg</String>\r\n" +
                "        </Properties>\r\n" +
                "      </FxDynamicImage>\r\n" +
                "    </Childs>\r\n" +
                "  </FxDefaultContainer>\r\n" +
                "</m10>";
            // Line endings are normalized so the check holds on any platform.
            Assert.Equal(expected.Replace("\r\n", "\n"), File.ReadAllText(Path.Combine(folder, "minimal", "minimal.x10")).Replace("\r\n", "\n"));
        }

        [Fact]
        public void EncodeOfDecodedFileGivesSameBytes()
        {
            string folder = M10Fixtures.TempFolder();
            string m10 = Path.Combine(folder, "rich.m10");
            byte[] original = M10Fixtures.Rich(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            File.WriteAllBytes(m10, original);

            Assert.True(M10Transformer.Decode(m10, false, false));
            // Deleting the source shows that Encode writes rich.m10 anew, one folder above the x10
            // file.
            File.Delete(m10);
            Assert.True(M10Transformer.Encode(Path.Combine(folder, "rich", "rich.x10"), false, false));

            // Byte equality includes padding and the unregistered property, so nothing is lost on
            // the way.
            Assert.Equal(original, File.ReadAllBytes(m10));
        }

        [Fact]
        public void EncodeRefusesFileWithSyntaxErrorsUnlessIgnored()
        {
            string folder = M10Fixtures.TempFolder();
            string m10 = Path.Combine(folder, "minimal.m10");
            File.WriteAllBytes(m10, M10Fixtures.Minimal());
            M10Transformer.Decode(m10, false, false);
            File.Delete(m10);
            string x10 = Path.Combine(folder, "minimal", "minimal.x10");
            // Adds a Bool property whose value yes is no boolean, making a syntax error.
            File.WriteAllText(x10, File.ReadAllText(x10).Replace("<Properties>", "<Properties><Bool Name=\"Visible\" Header=\"239748898\">yes</Bool>"));

            // Refused, no m10 file is written; the second argument true ignores the errors and
            // writes it.
            Assert.False(M10Transformer.Encode(x10, false, false));
            Assert.False(File.Exists(m10));
            Assert.True(M10Transformer.Encode(x10, true, false));
            Assert.True(File.Exists(m10));
        }

        [Theory]
        [InlineData(M10TestLevel.Raw)]
        [InlineData(M10TestLevel.High)]
        [InlineData(M10TestLevel.Xml)]
        public void TestPassesOnEveryLevel(M10TestLevel level)
        {
            string m10 = Path.Combine(M10Fixtures.TempFolder(), "rich.m10");
            File.WriteAllBytes(m10, M10Fixtures.Rich(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));

            Assert.True(M10Transformer.Test(level, m10, true, false));
            // A passing test leaves no .m10e file beside the input.
            Assert.False(File.Exists(Path.ChangeExtension(m10, ".m10e")));
        }

        [Fact]
        public void TestFailsOnCorruptedFiles()
        {
            string folder = M10Fixtures.TempFolder();
            byte[] original = M10Fixtures.Minimal();

            // Cut off: the containers run past the end of the file.
            string truncated = Path.Combine(folder, "truncated.m10");
            // Dropping the last 8 bytes leaves the size words pointing past the end.
            File.WriteAllBytes(truncated, original.Take(original.Length - 8).ToArray());
            Assert.False(M10Transformer.Test(M10TestLevel.Raw, truncated, true, false));
            Assert.False(M10Transformer.Decode(truncated, false, false));

            // Data in the last byte, a padding byte, is not rebuilt; the rebuilt bytes are saved beside the file.
            byte[] padded = original.ToArray();
            padded[padded.Length - 1] = 0x55;
            string changed = Path.Combine(folder, "changed.m10");
            File.WriteAllBytes(changed, padded);
            Assert.False(M10Transformer.Test(M10TestLevel.High, changed, true, false));
            // The rebuilt bytes carry zero padding, so they match the unchanged fixture.
            Assert.Equal(original, File.ReadAllBytes(Path.ChangeExtension(changed, ".m10e")));

            // A wrong magic value is no m10 file.
            padded = original.ToArray();
            // Zeroing the first byte breaks the leading file bytes.
            padded[0] = 0;
            File.WriteAllBytes(changed, padded);
            Assert.False(M10Transformer.Test(M10TestLevel.Xml, changed, false, false));
        }
    }
}
