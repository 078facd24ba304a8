/*
 * Collects diagnostics about textures and scenes from files loaded as M10File. Static tallies of
 * texture types and resolutions build up until the matching Print method clears them.
 * ExportM10Image writes each texture's raw data and a metadata text file into a randomly named
 * folder under the system temp path; the static constructor creates that folder once, and
 * OpenExportedImagesPath opens it. AnalyseAllImageHashes loads an M10 file from XML and walks its
 * scene tree, registering the names of dynamic images with M10ImageNames.
 */
using System.Collections.Generic;
using System.Linq;
using M10Framework;
using System.IO;
using System.Diagnostics;
using M10Structure2.Contents.Containers;
using M10Structure2.Contents.Properties;
using M10Structure2.Images;
using Utilities;
using System;

namespace M10Structure2
{
    public static class M10AnalysisHelper
    {
        static M10AnalysisHelper()
        {
            ImageTypes = new Dictionary<string, int>();
            ImageResolutions = new Dictionary<string, List<string>>();
            // The export folder is created on first use of any member, using a name from
            // FileSystem.GetRandomName(6), so each process run gets its own folder.
            M10ImagesTempPath = Path.Combine(Path.GetTempPath(), FileSystem.GetRandomName(6));
            Directory.CreateDirectory(M10ImagesTempPath);
        }

        private static readonly Dictionary<string, int> ImageTypes;
        private static readonly Dictionary<string, List<string>> ImageResolutions;
        private static readonly string M10ImagesTempPath;
        /// <summary>
        /// Starts at 1 and grows by one after each export. It keeps file names distinct even when
        /// the same type and id are exported twice.
        /// </summary>
        private static int M10FileCounter = 1;

        public static void RegisterImageType(string type)
        {
            // A type seen for the first time starts at 0 and is then counted, so its first
            // sighting gives 1.
            if (ImageTypes.ContainsKey(type) == false)
                ImageTypes.Add(type, 0);
            ImageTypes[type] += 1;
        }

        public static void PrintImageTypes()
        {
            foreach (KeyValuePair<string, int> pair in ImageTypes)
            {
            }
            // Clearing here makes the next tally start from zero.
            ImageTypes.Clear();
        }

        public static void ExportM10Image(FxTexture texture)
        {
            // Matches any property whose name contains ResourceID. A texture without one is
            // skipped silently, while a texture that has one but lacks any of the properties used
            // below throws from First or int.Parse.
            FxProperty id = texture.Properties.FirstOrDefault(p => p.Name.Contains("ResourceID"));
            if (id == null)
                return;

            int width = int.Parse(texture.Properties.First(p => p.Name == "ImageWidth").Value);
            int height = int.Parse(texture.Properties.First(p => p.Name == "ImageHeight").Value);
            string dimension = texture.Properties.First(p => p.Name == "ImageDimension").Value;
            int type = int.Parse(texture.Properties.First(p => p.Name == "ImageType").Value);
            // The name is built as type_id_counter. For example, type 13, id 42 and counter 1 give
            // 13_42_1_data.bin and 13_42_1_meta.txt.
            string fileName = string.Format("{2}_{0}_{1}", id.Value, M10FileCounter, type);
            string dataPath = Path.Combine(M10ImagesTempPath, fileName + "_data.bin");
            string metaPath = Path.Combine(M10ImagesTempPath, fileName + "_meta.txt");
            string data = texture.Properties.First(p => p.Name == "ImageData").Value;
            File.WriteAllBytes(dataPath, M10Utilities.EncodeStringToBytes(data));
            List<string> metaData = new List<string>()
            {
                "Width: " + width,
                "Height: " + height,
                "Dimension: " + dimension,
                "Type: " + type
            };
            File.WriteAllLines(metaPath, metaData);
            // The counter only advances after both files are written, so a failed export reuses
            // the same number.
            M10FileCounter++;
        }

        public static void RegisterImageResolution(FxTexture texture)
        {
            FxProperty id = texture.Properties.FirstOrDefault(p => p.Name.Contains("ResourceID"));
            if (id == null)
                return;

            int width = int.Parse(texture.Properties.First(p => p.Name == "ImageWidth").Value);
            int height = int.Parse(texture.Properties.First(p => p.Name == "ImageHeight").Value);
            int type = int.Parse(texture.Properties.First(p => p.Name == "ImageType").Value);
            // Groups textures by a "width:height" key such as "640:480". Each entry is "type_id",
            // so the type can be split off later at the first underscore.
            string key = string.Format("{0}:{1}", width, height);
            if (ImageResolutions.ContainsKey(key) == false)
                ImageResolutions.Add(key, new List<string>());
            ImageResolutions[key].Add(string.Format("{0}_{1}", type, id.Value));
        }

        public static void PrintSimilarResolutionPics()
        {
            foreach (KeyValuePair<string, List<string>> pair in ImageResolutions)
            {
                // Only resolutions shared by at least two textures are considered.
                if (pair.Value.Count <= 1)
                    continue;

                string first = pair.Value.First();
                string firstType = first.Substring(0, first.IndexOf("_"));
                // A group is examined only when its first entry has type 13 or 14. A group that
                // starts with another type is skipped, even if 13 and 14 both appear later in it.
                if (firstType != "13" && firstType != "14")
                    continue;

                // An entry fails only when it is the other one of 13 and 14. For example,
                // ["13_a","7_b"] gives true, while ["13_a","14_b"] gives false.
                bool allTypesMatch = pair.Value.All(i =>
                {
                    string type = i.Substring(0, i.IndexOf("_"));
                    if (type == firstType)
                        return true;
                    if (type != "13" && type != "14")
                        return true;
                    return type == firstType;
                });
                if (allTypesMatch == false)
                {
                    foreach (string v in pair.Value)
                    {

                    }
                }
            }
            // The groups are cleared after each report, so the next pass starts empty.
            ImageResolutions.Clear();
        }

        public static void OpenExportedImagesPath()
        {
            Process.Start(M10ImagesTempPath);
        }

        public static void SaveBytesToDesktop(byte[] data, string name)
        {
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string path = Path.Combine(desktopPath, name);
            // WriteAllBytes replaces any existing desktop file with the same name.
            File.WriteAllBytes(path, data);
        }

        public static void AnalyseAllImageHashes(string m10Path)
        {
            M10File file = new M10File();
            string text = File.ReadAllText(m10Path);
            file.LoadFromXmlData(text);
            AnalyseScenes(file.Scenes);
        }

        private static void AnalyseScenes(IEnumerable<FxScene> scenes)
        {
            foreach (FxScene scene in scenes)
            {
                // The walk is depth-first, visiting all children before the scene itself is
                // checked.
                if (scene.Childs != null && scene.Childs.Count > 0)
                    AnalyseScenes(scene.Childs);

                // Only FxDynamicImage scenes with a Name property contribute. RegisterImageName
                // computes the hash, so a repeated name is a no-op.
                if (scene is M10Structure2.Contents.Containers.Scenes.FxDynamicImage)
                {
                    FxProperty nameProperty = scene.Properties.FirstOrDefault(p => p.Name == "Name");
                    if (nameProperty != null)
                    {
                        string name = nameProperty.Value;
                        M10ImageNames.RegisterImageName(name);
                    }
                }
            }
        }
    }
}
