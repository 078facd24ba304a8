/*
 * Parses the manifest file and, when its root is the manifest element, copies the package name and
 * the two version attributes into the properties. A load or parse error is logged and gives false.
 */
using System;
using System.Xml.Linq;
using LogFramework;

namespace DALSAFEN.Logic.TenSolution.TenProject.ApkProject.Manifest
{
    /// <summary>
    /// Package data read from a decoded (text) AndroidManifest.xml.
    /// </summary>
    public class ManifestInformation
    {
        /// <summary>
        /// The version attributes are qualified with this namespace, while package has no namespace
        /// and is read by its bare name.
        /// </summary>
        private static readonly XNamespace AndroidNamespace = "http://schemas.android.com/apk/res/android";

        public string PackageName { get; private set; }
        public string VersionCode { get; private set; }
        public string VersionName { get; private set; }

        /// <summary>
        /// False when the file is no manifest with a package name.
        /// </summary>
        public bool LoadFromFile(string path)
        {
            try
            {
                XElement xManifest = XDocument.Load(path).Root;
                // The root must be named manifest with no namespace. On this early return the
                // properties keep any values from an earlier call.
                if (xManifest == null || xManifest.Name != "manifest")
                    return false;

                PackageName = (string) xManifest.Attribute("package");
                // Casting a missing attribute to string gives null, so either version may be null
                // while the method still returns true.
                VersionCode = (string) xManifest.Attribute(AndroidNamespace + "versionCode");
                VersionName = (string) xManifest.Attribute(AndroidNamespace + "versionName");
                return !string.IsNullOrEmpty(PackageName);
            }
            catch (Exception ex)
            {
                Logger.LogError("Can't read manifest: " + path + ", exception: " + ex.Message);
                return false;
            }
        }
    }
}
