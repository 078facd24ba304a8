using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ionic.Zlib;
using LogFramework;
using M10Framework;
using StbImageSharp;
using StbImageWriteSharp;
using Utilities;

namespace M10Structure2.Images
{
    /// <summary>
    /// Turns the textures of an x10 file into editable png images and writes changed images back.
    /// Nothing in the files tells the texture data apart by ImageType, so every texture is taken
    /// as 32-bit RGBA pixels, rows from the top, ImageWidth by ImageHeight; stored either as is
    /// (version 1) or as one zlib stream ("zipped", version 2). Images go into the folder "Images"
    /// beside the x10 file, named after their image name when known, else after their ResourceID.
    /// </summary>
    public static class M10ImageCompressor
    {
        private const string ImageFolderName = "Images";
        private const string TextureListHeader = "0x72aa706b";

        /// <summary>
        /// Writes every texture of the x10 file as png and starts a new image tracker for them.
        /// </summary>
        public static bool DecompressImages(string x10Path)
        {
            try
            {
                XDocument document = XDocument.Load(x10Path, LoadOptions.PreserveWhitespace);
                string imageFolder = GetImageFolder(x10Path);
                Directory.CreateDirectory(imageFolder);

                var tracker = new M10FileImageTracker(imageFolder);

                foreach (XElement properties in GetTextureProperties(document))
                {
                    string id = GetValue(properties, "ResourceID");
                    XElement imageData = GetProperty(properties, "ImageData");
                    if (id == null || imageData == null)
                        continue;

                    int width = int.Parse(GetValue(properties, "ImageWidth"));
                    int height = int.Parse(GetValue(properties, "ImageHeight"));
                    byte[] data = M10Utilities.EncodeStringToBytes(imageData.Value);

                    bool wasZipped = data.Length != width * height * 4;
                    byte[] pixels = wasZipped ? ZlibStream.UncompressBuffer(data) : data;
                    if (pixels.Length != width * height * 4)
                    {
                        Logger.LogWarning(string.Format("Texture {0} doesn't hold {1}x{2} RGBA pixels, skipping it.", id, width, height), "M10");
                        continue;
                    }

                    string imagePath = GetImagePath(imageFolder, id);
                    using (var stream = File.Create(imagePath))
                        new ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);

                    tracker.TrackImage(id, FileSystem.GetMD5FileHash(imagePath), wasZipped);
                }

                tracker.CloseTracker();
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(string.Format("Can't decompress m10 images! Exception: '{0}' Path: '{1}'", ex.Message, x10Path), "M10");
                return false;
            }
        }

        /// <summary>
        /// Writes the images changed since the last run back into the x10 file.
        /// </summary>
        /// <param name="forceVersion1">If true, images are stored unzipped (version 1) even when
        /// they were zipped.</param>
        public static bool CompressChangedImages(string x10Path, bool forceVersion1)
        {
            try
            {
                string imageFolder = GetImageFolder(x10Path);
                if (Directory.Exists(imageFolder) == false)
                    return true;

                XDocument document = XDocument.Load(x10Path, LoadOptions.PreserveWhitespace);
                var tracker = new M10FileImageTracker(imageFolder);
                tracker.LoadFromExistingTrackerFile();
                bool changed = false;

                foreach (XElement properties in GetTextureProperties(document))
                {
                    string id = GetValue(properties, "ResourceID");
                    ImageInformation info = id == null ? null : tracker.GetImageInformation(id);
                    string imagePath = id == null ? null : GetImagePath(imageFolder, id);
                    if (info == null || File.Exists(imagePath) == false)
                        continue;

                    string md5 = FileSystem.GetMD5FileHash(imagePath);
                    if (md5 == info.MD5)
                        continue;

                    ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(imagePath), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                    if (image.Width != int.Parse(GetValue(properties, "ImageWidth")) || image.Height != int.Parse(GetValue(properties, "ImageHeight")))
                    {
                        Logger.LogError(string.Format("Image '{0}' must keep the size of its texture!", imagePath), "M10");
                        continue;
                    }

                    byte[] data = info.WasZipped && forceVersion1 == false ? ZlibStream.CompressBuffer(image.Data) : image.Data;
                    GetProperty(properties, "ImageData").Value = M10Utilities.DecodeBytesToString(data);
                    tracker.UpdateImageMD5(id, md5);
                    changed = true;
                }

                if (changed)
                    document.Save(x10Path, SaveOptions.DisableFormatting);

                tracker.CloseTracker();
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(string.Format("Can't compress m10 images! Exception: '{0}' Path: '{1}'", ex.Message, x10Path), "M10");
                return false;
            }
        }

        private static string GetImageFolder(string x10Path)
        {
            return Path.Combine(Path.GetDirectoryName(x10Path), ImageFolderName);
        }

        private static string GetImagePath(string imageFolder, string id)
        {
            return Path.Combine(imageFolder, (M10ImageNames.GetImageName(id) ?? id) + ".png");
        }

        /// <summary>
        /// Properties elements of the textures in the texture list.
        /// </summary>
        private static IEnumerable<XElement> GetTextureProperties(XDocument document)
        {
            return document.Root.Elements()
                .Where(e => (string)e.Attribute("Header") == TextureListHeader)
                .Elements("Childs").Elements().Elements("Properties");
        }

        private static XElement GetProperty(XElement properties, string name)
        {
            return properties.Elements().FirstOrDefault(e => (string)e.Attribute("Name") == name);
        }

        private static string GetValue(XElement properties, string name)
        {
            XElement property = GetProperty(properties, name);
            return property == null ? null : property.Value;
        }
    }
}
