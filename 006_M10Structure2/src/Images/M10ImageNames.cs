/*
 * Keeps a process-wide table from an 8-hex-digit hash to an image name. The static constructor
 * fills it once from Resources/ImageNames.dic beside the executing assembly, one name per line.
 * More names can be added through RegisterImageName, looked up by hash with GetImageName, and
 * written back with SaveM10ImageNamesToFile. The hash is a djb2-style value (times 33 plus each
 * UTF-16 char), cut to 31 bits and printed with its bytes in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LogFramework;

namespace M10Structure2.Images
{
    public static class M10ImageNames
    {
        static M10ImageNames()
        {
            ImageNames = new Dictionary<string, string>();
            Initialize();
        }

        public static int ImageNameCount
        {
            get
            {
                if (ImageNames == null)
                    return 0;
                return ImageNames.Count;
            }
        }

        private static readonly Dictionary<string, string> ImageNames;

        private static void Initialize()
        {
            string filePath = GetDictionaryPath();
            // GetDictionaryPath only creates the Resources folder, so on a first run the file is
            // usually missing and the table stays empty.
            if (File.Exists(filePath) == false)
            {
                Logger.LogWarning("Can't find list of known m10 image names! Expected path: " + filePath);
                return;
            }

            string[] lines = File.ReadAllLines(filePath);
            foreach (string name in lines)
            {
                string hash = GenerateImageNameHash(name);
                RegisterImageName(name, hash);
            }

            Logger.LogDebug(string.Format("Loaded {0} registered image names!", ImageNames.Count));
        }

        public static void SaveM10ImageNamesToFile(string path)
        {
            if (File.Exists(path) == true)
                File.Delete(path);

            // Only names are saved, in dictionary order, and loading recomputes their hashes. A
            // name registered under an explicit hash that differs from its computed hash will
            // therefore come back under a different key.
            File.WriteAllLines(path, ImageNames.Select(i => i.Value));
        }

        private static string GetDictionaryPath()
        {
            string dllPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string resourceFolderPath = Path.Combine(dllPath, "Resources");
            if (Directory.Exists(resourceFolderPath) == false)
                Directory.CreateDirectory(resourceFolderPath);
            return Path.Combine(resourceFolderPath, "ImageNames.dic");
        }

        public static string GetImageName(string hash)
        {
            // An unknown hash gives null.
            if (ImageNames.ContainsKey(hash) == false)
                return null;
            return ImageNames[hash];
        }

        public static void RegisterImageName(string name)
        {
            string hash = GenerateImageNameHash(name);
            RegisterImageName(name, hash);
        }

        public static void RegisterImageName(string name, string hash)
        {
            // The same name under the same hash is a silent no-op. A different name under the same
            // hash is logged as fatal, and the existing name is kept.
            if (ImageNames.ContainsKey(hash) == true)
            {
                string expectedName = ImageNames[hash];
                if (name != expectedName)
                    Logger.LogFatalError(string.Format("Two image hashes with different names found!!! Existing name: {0}, new name: {1}, hash: {2}", expectedName, name, hash));
                return;
            }
            ImageNames.Add(hash, name);
        }

        public static string GenerateImageNameHash(string name)
        {
            long hash = 5381;

            foreach (char c in name)
            {
                // Adding the value shifted left by 5 multiplies it by 33.
                hash += (hash << 5);
                hash += (int)c;
                // Reducing modulo 2^32 after every char keeps the value below 2^32, so the next
                // multiply by 33 plus a char always fits in a long.
                hash %= (((Int64)UInt32.MaxValue) + 1);
            }
            // Reducing modulo 2^31 drops bit 31, leaving a non-negative 31-bit value.
            hash %= ((long)Int32.MaxValue + 1);

            string hex = string.Format("{0:X08}", hash);
            string reversed = "";
            // Walks the 8 zero-padded uppercase digits backwards two at a time to reverse the byte
            // order. For "A": 5381*33+65 = 177638 = "0002B5E6", which becomes "E6B50200".
            for (int i = hex.Length - 2; i >= 0; i -= 2)
                reversed += hex.Substring(i, 2);
            return reversed;
        }
    }
}
