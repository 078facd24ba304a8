using System;
using System.IO;
using Ionic.Zip;
using LogFramework;

namespace ToolWrapper
{
    /// <summary>
    /// Unpacks and packs apk files as plain zip archives.
    /// </summary>
    public static class ZipTool
    {
        public static bool UnzipAPK(string apk, string dir)
        {
            try
            {
                using (var zip = ZipFile.Read(apk))
                {
                    zip.ExtractAll(dir, ExtractExistingFileAction.OverwriteSilently);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(string.Format("Can't unzip '{0}', exception: {1}", apk, ex.Message));
                return false;
            }
        }

        /// <summary> Packs the contents of dir into apk, replacing it. </summary>
        public static bool RezipAPK(string dir, string apk)
        {
            try
            {
                if (File.Exists(apk))
                {
                    File.Delete(apk);
                }
                using (var zip = new ZipFile())
                {
                    zip.AddDirectory(dir, "");
                    zip.Save(apk);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(string.Format("Can't zip '{0}', exception: {1}", dir, ex.Message));
                return false;
            }
        }
    }
}
