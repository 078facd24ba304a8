/*
 * Disassembles the fixture's dex to smali at API level 15, assembles it back, and checks that a
 * syntax error is caught through the missing dex. It also checks that CheckSmaliSyntax, given the
 * lines of a smali source, reports each error with its one-based line.
 */
using System.IO;
using System.Linq;
using global::ToolWrapper;
using Xunit;

namespace DALSAFEN.Tests.ToolWrapper
{
    [Collection("Tools")]
    public class SmaliToolTests
    {
        readonly ToolSetup setup;

        public SmaliToolTests(ToolSetup setup)
        {
            this.setup = setup;
        }

        [Fact]
        public void BakSmaliThenSmaliGivesADexAgain()
        {
            string smaliDir = Path.Combine(setup.Folder, "smali");
            // The add method's body comes out as the same add-int line as in ToolSetup's source.
            Assert.True(SmaliTool.BakSmali(setup.Dex, 15, smaliDir, "--sequential-labels ", true, true));
            string smali = Path.Combine(smaliDir, "org", "example", "tiny", "Main.smali");
            Assert.Contains("add-int v0, p0, p1", File.ReadAllText(smali));

            string dex = Path.Combine(setup.Folder, "again.dex");
            SmaliResult result = SmaliTool.Smali(smaliDir, 15, dex, "");
            Assert.True(result.Succeeded, string.Join("\n", result.Messages));
            Assert.True(File.Exists(dex));

            // smali exits with 0 on syntax errors; the missing dex tells the failure.
            File.AppendAllText(smali, "\n.method bogus\n");
            result = SmaliTool.Smali(smaliDir, 15, dex, "");
            Assert.False(result.Succeeded);
            // The message names the file followed by a bracketed position.
            Assert.Contains(result.Messages, m => m.Contains("Main.smali["));
        }

        [Fact]
        public void CheckSmaliSyntaxGivesTheLineOfEachError()
        {
            string[] lines = ToolSetup.SmaliSource.Split('\n');
            // The unchanged source gives no errors.
            Assert.Empty(SmaliTool.CheckSmaliSyntax(lines, 15));

            // Index 5 is the sixth line, the add-int line of ToolSetup's source, replaced here by
            // an unknown opcode.
            lines[5] = "    bogus-op v0";
            SmaliError error = SmaliTool.CheckSmaliSyntax(lines, 15).Single();
            // The error line is one-based, 6 for index 5.
            Assert.Equal(6, error.Line);
            // The column is 4, where the opcode starts after the four spaces of indentation.
            Assert.StartsWith("[6,4]: ", error.ToString());
        }
    }
}
