/*
 * Keeps an in-memory map from image id to checksum and zip flag, saved as a text file named
 * ImageTracker inside the folder given to the constructor. A caller loads the existing file with
 * LoadFromExistingTrackerFile, adds or changes entries through TrackImage and UpdateImageMD5,
 * reads them with GetImageInformation, and writes the whole map back with CloseTracker. Each file
 * line has the form id|md5|wasZipped. A repeated id is logged and ignored, so the first entry for
 * an id always wins, both when loading and when tracking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LogFramework;

namespace M10Structure2.Images
{
    public class M10FileImageTracker
    {
        private const string FileName = "ImageTracker";
        /// <summary>
        /// CloseTracker writes the separator as a literal '|' in its format string, so both must
        /// change together or saved files will no longer load.
        /// </summary>
        private const char Delimiter = '|';

        private readonly Dictionary<string, ImageInformation> ImageCheckSums;
        private readonly string ImageFolder;

        public M10FileImageTracker(string imageFolder)
        {
            ImageCheckSums = new Dictionary<string, ImageInformation>();
            ImageFolder = imageFolder;
        }

        public void LoadFromExistingTrackerFile()
        {
            string file = Path.Combine(ImageFolder, FileName);
            if (File.Exists(file) == false)
            {
                // A missing file is only logged, and the map keeps whatever it already holds.
                Logger.LogError("Can't find image tracker file!");
                return;
            }

            string[] lines = File.ReadAllLines(file);
            foreach (string line in lines)
            {
                string[] cut = line.Split(Delimiter);
                // Lines without exactly three fields are skipped, including blank lines (one
                // field) and any line whose checksum itself contains '|'.
                if (cut.Length != 3)
                {
                    Logger.LogError("Broken tracking entry: " + line);
                    continue;
                }

                string id = cut[0];
                string md5 = cut[1];
                // bool.Parse accepts the "True"/"False" text that CloseTracker writes, but it
                // throws on any other text, which ends the whole load.
                bool wasZipped = bool.Parse(cut[2]);
                if (ImageCheckSums.ContainsKey(id) == true)
                {
                    Logger.LogError("Got duplicated image id: " + id);
                    continue;
                }

                ImageCheckSums.Add(id, new ImageInformation(md5, wasZipped));
            }
        }

        public void TrackImage(string id, string md5, bool wasZipped)
        {
            if (ImageCheckSums.ContainsKey(id) == true)
            {
                Logger.LogError("Got duplicated image id: " + id);
                return;
            }

            ImageCheckSums.Add(id, new ImageInformation(md5, wasZipped));
        }

        public void UpdateImageMD5(string id, string md5)
        {
            if (ImageCheckSums.ContainsKey(id) == false)
            {
                Logger.LogError("Can't update non-existing id: " + id);
                return;
            }

            // The record is a shared reference, so callers that earlier got it from
            // GetImageInformation see the new checksum as well.
            ImageCheckSums[id].MD5 = md5;
        }

        public ImageInformation GetImageInformation(string id)
        {
            // An unknown id gives null instead of throwing, so callers must check for it.
            if (ImageCheckSums.ContainsKey(id) == false)
                return null;
            return ImageCheckSums[id];
        }

        public void CloseTracker()
        {
            string file = Path.Combine(ImageFolder, FileName);
            if (File.Exists(file) == true)
                File.Delete(file);

            // Entries are written in dictionary enumeration order, and WasZipped is formatted as
            // True or False, ready for bool.Parse on the next load.
            IEnumerable<string> lines = ImageCheckSums.Select(p => string.Format("{0}|{1}|{2}", p.Key, p.Value.MD5, p.Value.WasZipped));
            File.WriteAllLines(file, lines);
        }

        public void ResetAllMD5s()
        {
            // Every entry keeps its id and zip flag, but its checksum becomes the literal "---",
            // which CloseTracker then saves as-is.
            foreach (KeyValuePair<string, ImageInformation> info in ImageCheckSums)
                info.Value.MD5 = "---";
        }
    }
}
