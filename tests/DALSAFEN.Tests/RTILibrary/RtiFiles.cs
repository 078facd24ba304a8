using System;
using System.Diagnostics;
using System.IO;
using Ionic.Zip;
using Xunit;

namespace DALSAFEN.Tests.RTILibrary
{
    /// <summary>
    /// Builds the small apks, themes and signing tools the RTI tests run on, with Debian's aapt,
    /// openssl, signapk and zipalign.
    /// </summary>
    internal static class RtiFiles
    {
        public const string PackageName = "com.example.app";

        /// <summary>
        /// Runs a tool to its end (killed after a minute) and returns its output; it must exit with 0.
        /// </summary>
        public static string Run(string file, string arguments, string workingDirectory = "", string input = "")
        {
            var info = new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workingDirectory
            };
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    throw new TimeoutException(file + " " + arguments + " did not end within a minute");
                }
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, file + " " + arguments + " failed: " + output.Result + error.Result);
                return output.Result + error.Result;
            }
        }

        /// <summary>
        /// Puts SignTools/ (Debian's signapk.jar, a fresh test key and certificate) and zipalign.exe
        /// (Debian's zipalign) into a folder, as RTIPatcher expects them beside the executable.
        /// </summary>
        public static void SetUpTools(string folder)
        {
            var signFolder = Directory.CreateDirectory(Path.Combine(folder, "SignTools")).FullName;
            File.Copy("/usr/share/signapk/signapk.jar", Path.Combine(signFolder, "signapk.jar"), true);
            if (!File.Exists(Path.Combine(signFolder, "key.pk8")))
            {
                Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out certificate.pem -days 2 -subj /CN=test", signFolder);
                Run("openssl", "pkcs8 -topk8 -nocrypt -outform DER -in key.pem -out key.pk8", signFolder);
            }
            Run("ln", "-sf /usr/bin/zipalign zipalign.exe", folder);
        }

        /// <summary>
        /// An apk of version 42 (targetSdk 28) with an icon, a file to delete, an old signature file and entries
        /// stored uncompressed, which zipalign has to align. Like aapt's, its entries carry no Windows times.
        /// </summary>
        public static string MakeApk(string folder)
        {
            File.WriteAllText(Path.Combine(folder, "AndroidManifest.xml"),
                "<manifest xmlns:android=\"http://schemas.android.com/apk/res/android\" package=\"" + PackageName + "\" " +
                "android:versionCode=\"42\"><uses-sdk android:minSdkVersion=\"21\" android:targetSdkVersion=\"28\" /></manifest>");
            var apk = Path.Combine(folder, "app.apk");
            Run("aapt", "package -f -M AndroidManifest.xml -I /usr/share/android-framework-res/framework-res.apk -F app.apk", folder);
            File.Delete(Path.Combine(folder, "AndroidManifest.xml"));
            using (var zip = ZipFile.Read(apk))
            {
                zip.EmitTimesInWindowsFormatWhenSaving = false;
                zip.AddEntry("res/drawable/icon.png", "old");
                zip.AddEntry("assets/gone.txt", "gone");
                zip.AddEntry("META-INF/OLD.SF", "old signature");
                // Two such entries side by side can't both start on a 4 byte boundary.
                zip.AddEntry("res/raw/a.bin", "12").CompressionMethod = CompressionMethod.None;
                zip.AddEntry("res/raw/b.bin", "12").CompressionMethod = CompressionMethod.None;
                zip.Save();
            }
            return apk;
        }

        /// <summary>
        /// A theme that replaces the icon with its own name, adds bytes that DotNetZip stores
        /// uncompressed and deletes assets/gone.txt. A theme
        /// that keeps the old signature also tries to replace the manifest.
        /// </summary>
        public static string MakeTheme(string folder, string name, string packageName, string signMethod, bool zipalign)
        {
            var path = Path.Combine(folder, name + ".rti");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("meta.xml",
                    "<Theme><Settings>" +
                    "<Setting><Name>PackageName</Name><Value>" + packageName + "</Value></Setting>" +
                    "<Setting><Name>TargetVersion</Name><Value>42</Value></Setting>" +
                    "<Setting><Name>SignMethod</Name><Value>" + signMethod + "</Value></Setting>" +
                    "<Setting><Name>UseZipalign</Name><Value>" + zipalign + "</Value></Setting>" +
                    "</Settings><FileActions>" +
                    "<CopyFile Source=\"img/icon.png\" Target=\"res/drawable/icon.png\" />" +
                    "<CopyFile Source=\"img/noise.bin\" Target=\"res/raw/noise.bin\" />" +
                    "<DeleteFile Target=\"assets/gone.txt\" />" +
                    (signMethod == "KeepOld" ? "<CopyFile Source=\"img/icon.png\" Target=\"AndroidManifest.xml\" />" : "") +
                    "</FileActions></Theme>");
                zip.AddEntry("img/icon.png", name);
                zip.AddEntry("img/noise.bin", Guid.NewGuid().ToByteArray());
                zip.Save(path);
            }
            return path;
        }

        /// <summary>
        /// Reads an entry as text, or null when the archive lacks it. System.IO.Compression reads
        /// the padding zipalign leaves in extra fields, which DotNetZip refuses.
        /// </summary>
        public static string Read(string archivePath, string entryName)
        {
            using (var zip = System.IO.Compression.ZipFile.OpenRead(archivePath))
            {
                var entry = zip.GetEntry(entryName);
                if (entry == null)
                {
                    return null;
                }
                using (var reader = new StreamReader(entry.Open()))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rti-test-" + Guid.NewGuid().ToString("N"))).FullName;
        }
    }
}
