using System;
using System.IO;

namespace DALSAFEN.Tests
{
    /// <summary>
    /// A new empty folder under the system's temp folder
    /// </summary>
    public static class TestFolders
    {
        public static string Create()
        {
            string path = Path.Combine(Path.GetTempPath(), "dalsafen-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
