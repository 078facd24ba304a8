using System;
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
            string folder = Path.Combine(Path.GetTempPath(), "ZipToolTests_" + Guid.NewGuid().ToString("N"));
            Assert.False(ZipTool.UnzipAPK(Path.Combine(folder, "missing.apk"), folder));
        }
    }
}
