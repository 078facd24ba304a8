/*
 * Shows an image loaded from a file inside a BackgroundChangingToolTip. Assigning ImagePath reads
 * the whole file into memory and decodes it, and a null or empty path or any failure leaves the
 * tooltip without an image.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DALSAFEN.Windows.Misc;
using LogFramework;

namespace DALSAFEN.Windows.Documents.XML
{
    public class ImageToolTip : BackgroundChangingToolTip
    {
        private readonly Image Image;
        public ImageToolTip()
        {
            this.Image = new Image();
            this.Content = this.Image;
        }
        /// <summary>
        /// Write-only, and each assignment reads the file again because nothing is kept between
        /// assignments.
        /// </summary>
        public string ImagePath
        {
            set
            {
                SetImagePath(value);
            }
        }
        private void SetImagePath(string path)
        {
            this.Image.Source = GetCachedImage(path);

        }

        private BitmapImage GetCachedImage(string path)
        {
            if (path == null)
            {
                return null;
            }
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    MemoryStream imgStream = new MemoryStream();
                    FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                    imgStream.SetLength(fileStream.Length);
                    // Reading into the buffer of the presized stream leaves its Position at 0, so
                    // BitmapImage decodes from the first byte.
                    fileStream.Read(imgStream.GetBuffer(), 0, (int)fileStream.Length);
                    imgStream.Flush();
                    fileStream.Close();

                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = imgStream;
                    // OnLoad makes EndInit decode the whole stream at once, so the bitmap no
                    // longer reads from the stream afterwards.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                    return bitmapImage;
                }
                catch (Exception ex)
                {
                    // Missing, locked or undecodable files end here, and returning null clears the
                    // shown image.
                    Logger.LogWarning(string.Format("Failed to load image, error: {0}", ex.Message));
                }
            }

            return null;
        }
    }
}
