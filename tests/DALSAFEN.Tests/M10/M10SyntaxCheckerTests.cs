/*
 * Decodes the rich fixture to x10 text and checks that CheckSyntax finds nothing in it, then
 * breaks lines on purpose and checks the reported line numbers and exceptions.
 */
using System.IO;
using System.Linq;
using M10Framework;
using Xunit;

namespace DALSAFEN.Tests.M10
{
    public class M10SyntaxCheckerTests
    {
        private static string DecodeRich()
        {
            string folder = M10Fixtures.TempFolder();
            string m10 = Path.Combine(folder, "rich.m10");
            File.WriteAllBytes(m10, M10Fixtures.Rich(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
            Assert.True(M10Transformer.Decode(m10, false, false));
            return File.ReadAllText(Path.Combine(folder, "rich", "rich.x10"));
        }

        [Fact]
        public void DecodedFileHasNoErrors()
        {
            Assert.Empty(M10SyntaxChecker.CheckSyntax(DecodeRich()));
        }

        [Fact]
        public void BrokenFileGivesLineOfError()
        {
            string[] lines = DecodeRich().Replace("\r\n", "\n").Split('\n');
            int line = System.Array.FindIndex(lines, l => l.Contains("Name=\"ImageWidth\""));
            // A non-number int value and, two lines further, a misspelled Header attribute.
            lines[line] = lines[line].Replace(">2<", ">two<");
            lines[line + 2] = lines[line + 2].Replace("Header=", "Heeder=");

            var errors = M10SyntaxChecker.CheckSyntax(string.Join("\n", lines));

            // Errors carry 1-based line numbers, one per broken line, in text order.
            Assert.Equal(new[] { line + 1, line + 3 }, errors.Select(e => e.LineNumber).Distinct());

            // A mismatched closing tag makes the text unparsable, reported with its exception.
            errors = M10SyntaxChecker.CheckSyntax(string.Join("\n", lines).Replace("</Childs>", "</Child>"));
            Assert.Contains(errors, e => e.Exception != null);
        }
    }
}
