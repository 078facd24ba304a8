using System;

namespace DALSAFEN.Windows.ImportBinaryFile
{
    /// <summary>
    /// An application file on the device, by its remote path; the file type follows from its
    /// extension.
    /// </summary>
    public class DeviceAppViewModel
    {
        public DeviceAppViewModel(string remotePath)
        {
            Path = remotePath;
            string ext = System.IO.Path.GetExtension(remotePath);
            if (string.Equals(ext, ".apk", StringComparison.OrdinalIgnoreCase))
                Type = ImportFileType.Apk;
            else if (string.Equals(ext, ".jar", StringComparison.OrdinalIgnoreCase))
                Type = ImportFileType.Jar;
            else
                Type = ImportFileType.Any;
        }

        public ImportFileType Type { get; private set; }

        public string Path { get; private set; }
    }
}
