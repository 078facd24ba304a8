/*
 * Per-image record holding a replaceable MD5 string and a zip flag fixed at construction.
 */
namespace M10Structure2.Images
{
    public class ImageInformation
    {
        public ImageInformation(string md5, bool wasZipped)
        {
            MD5 = md5;
            WasZipped = wasZipped;
        }

        public string MD5 { get; set; }

        public bool WasZipped { get; private set; }
    }
}
