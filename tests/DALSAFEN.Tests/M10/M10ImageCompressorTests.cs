/*
 * Runs image extraction and recompression on a decoded x10 file: DecompressImages writes PNG files
 * and a tracker, and CompressChangedImages writes only images whose PNG changed back into the x10
 * text, zipped or not as the flag and tracker decide. The tracker is reopened to inspect or reset
 * it between steps.
 */
using System.IO;
using System.Linq;
using Ionic.Zlib;
using M10Framework;
using M10Structure2.Images;
using StbImageSharp;
using StbImageWriteSharp;
using Xunit;

namespace DALSAFEN.Tests.M10
{
    public class M10ImageCompressorTests
    {
        private static readonly byte[] Pixels = { 10, 20, 30, 255, 40, 50, 60, 128 };
        private static readonly byte[] NewPixels = { 1, 2, 3, 4, 5, 6, 7, 8 };

        [Fact]
        public void ChangedImageIsCompressedBackIntoX10()
        {
            string folder = M10Fixtures.TempFolder();
            string m10 = Path.Combine(folder, "rich.m10");
            // The image data is zlib-compressed, so the tracker records it as zipped.
            File.WriteAllBytes(m10, M10Fixtures.Rich(ZlibStream.CompressBuffer(Pixels)));
            Assert.True(M10Transformer.Decode(m10, false, false));
            string x10 = Path.Combine(folder, "rich", "rich.x10");
            string images = Path.Combine(folder, "rich", "Images");

            Assert.True(M10ImageCompressor.DecompressImages(x10));

            // The PNG is named after the texture's ResourceID in hex.
            string png = Path.Combine(images, "0280880B.png");
            ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(png), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            // Decoding the PNG as RGBA must give the original pixels.
            Assert.Equal(Pixels, image.Data);
            var tracker = new M10FileImageTracker(images);
            tracker.LoadFromExistingTrackerFile();
            Assert.True(tracker.GetImageInformation("0280880B").WasZipped);

            // Unchanged images leave the x10 file as it is.
            string before = File.ReadAllText(x10);
            Assert.True(M10ImageCompressor.CompressChangedImages(x10, false));
            Assert.Equal(before, File.ReadAllText(x10));

            using (var stream = File.Create(png))
                new ImageWriter().WritePng(NewPixels, 2, 1, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            Assert.True(M10ImageCompressor.CompressChangedImages(x10, false));

            // With the flag false the image went back zlib-compressed, as it was read.
            Assert.Equal(NewPixels, ZlibStream.UncompressBuffer(ImageData(x10)));

            // After a reset every image counts as changed; version 1 stores it unzipped.
            tracker = new M10FileImageTracker(images);
            tracker.LoadFromExistingTrackerFile();
            tracker.ResetAllMD5s();
            tracker.CloseTracker();
            Assert.True(M10ImageCompressor.CompressChangedImages(x10, true));

            Assert.Equal(NewPixels, ImageData(x10));
            // The recompressed x10 must still encode to an m10 file.
            Assert.True(M10Transformer.Encode(x10, false, false));
        }

        private static string ImageHex(string x10Text)
        {
            // The one element whose Name attribute is ImageData holds the image bytes as hex text.
            return System.Xml.Linq.XDocument.Parse(x10Text).Descendants().Single(e => (string)e.Attribute("Name") == "ImageData").Value;
        }

        private static byte[] ImageData(string x10)
        {
            return M10Utilities.EncodeStringToBytes(ImageHex(File.ReadAllText(x10)));
        }
    }
}
