/*
 * Checks that unzipping a path with no file behind it returns false instead of throwing, into a
 * fresh empty temp folder.
 */
using System.IO;
using global::ToolWrapper;
using Xunit;

namespace DALSAFEN.Tests.ToolWrapper
{
    public class ZipToolTests
    {
        [Fact]
        public void UnzipOfMissingFileFails()
        {
            string folder = TestFolders.Create();
            Assert.False(ZipTool.UnzipAPK(Path.Combine(folder, "missing.apk"), folder));
        }
    }
}
