/*
 * Generates Java sources from the fixture's classes.dex and checks that Main.java lands under its
 * package's folders, org/example/tiny, with the add method from ToolSetup's smali.
 */
using System.IO;
using global::ToolWrapper.JavaSource;
using Xunit;

namespace DALSAFEN.Tests.ToolWrapper
{
    [Collection("Tools")]
    public class JavaGeneratorTests
    {
        readonly ToolSetup setup;

        public JavaGeneratorTests(ToolSetup setup)
        {
            this.setup = setup;
        }

        [Fact]
        public void JavaSourcesAreGeneratedFromADex()
        {
            string outDir = Path.Combine(setup.Folder, "JavaSrc");
            Assert.True(JavaGenerator.GenerateJavaSources(setup.Dex, outDir));
            string java = File.ReadAllText(Path.Combine(outDir, "org", "example", "tiny", "Main.java"));
            Assert.Contains("public static int add(", java);
        }
    }
}
