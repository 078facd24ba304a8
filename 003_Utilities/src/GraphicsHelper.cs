/*
 * Converts between color strings and WPF brushes, and between indexed and RGB bitmap pixel formats
 * using System.Drawing. A single BrushConverter, built in the static constructor, serves every
 * brush lookup. The image methods catch and log their failures, returning the input data or false
 * instead, and both bitmaps are disposed in finally blocks.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Media;
using LogFramework;

namespace Utilities
{
    public static class GraphicsHelper
    {
        private static readonly BrushConverter BrushConverter;

        static GraphicsHelper()
        {
            BrushConverter = new BrushConverter();
        }

        public static SolidColorBrush GetBrushFromHex(string hexColor)
        {
            // A length other than 7 or 9 returns null without parsing, and a value the converter
            // rejects also returns null.
            if (!MightBeBrush(hexColor))
                return null;

            try
            {
                return (SolidColorBrush) BrushConverter.ConvertFrom(hexColor);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks only the length, which fits forms such as #RRGGBB and #AARRGGBB; the characters
        /// themselves are not checked, and hexColor must not be null.
        /// </summary>
        public static bool MightBeBrush(string hexColor)
        {
            return hexColor.Length == 9 || hexColor.Length == 7;
        }

        public static byte[] ConvertIndexedToRGBImage(byte[] data)
        {
            Bitmap bit = null;
            Bitmap rgbBit = null;
            try
            {
                bit = new Bitmap(new MemoryStream(data));

                // Anything other than 8-bit indexed data is handed back as given; indexed images
                // are redrawn as 32-bit ARGB and returned as PNG bytes.
                if (bit.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                    return data;

                MemoryStream ms = new MemoryStream();
                rgbBit = bit.Clone(new Rectangle(0, 0, bit.Width, bit.Height),
                    System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                rgbBit.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // ToArray returns only the written PNG data.
                return ms.ToArray();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(string.Format("Error while converting non RGB image. Exception: '{0}'", ex.Message));
                return data;
            }
            finally
            {
                if (bit != null)
                    bit.Dispose();

                if (rgbBit != null)
                    rgbBit.Dispose();
            }
        }

        public static bool ConvertRGBToIndexedImage(string path, System.Drawing.Imaging.PixelFormat targetFormat)
        {
            Bitmap bit = null;
            Bitmap rgbBit = null;
            try
            {
                Logger.LogDebug(string.Format("Trying to convert RGB image to '{0}'. Path: '{1}'", targetFormat, path));
                // Loading from a copy of the bytes leaves the file itself unopened by the bitmap,
                // so the save below can overwrite the same path.
                bit = new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
                rgbBit = bit.Clone(new Rectangle(0, 0, bit.Width, bit.Height), targetFormat);
                // Save with the source's format, since the clone's raw format is an in-memory one.
                rgbBit.Save(path, bit.RawFormat);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while converting RGB image: " + ex.Message);
                return false;
            }
            finally
            {
                if (bit != null)
                    bit.Dispose();

                if (rgbBit != null)
                    rgbBit.Dispose();
            }
        }
    }
}
