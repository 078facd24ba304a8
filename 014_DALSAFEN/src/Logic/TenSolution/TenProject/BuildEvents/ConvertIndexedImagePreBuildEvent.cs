/*
 * A build event that converts one image file to a given pixel format through GraphicsHelper. It is
 * saved as an element with ImagePath, relative to the project folder, and TargetFormat, the
 * PixelFormat name. Loading reverses both, and rejects the event if either attribute is absent or
 * empty, the file does not exist or the format does not parse.
 */
using System;
using System.IO;
using System.Xml.Linq;
using LogFramework;
using Utilities;

namespace DALSAFEN.Logic.TenSolution.TenProject.BuildEvents
{
    public class ConvertIndexedImagePreBuildEvent : BaseBuildEvent
    {
        #region Fields

        private System.Drawing.Imaging.PixelFormat TargetFormat;
        private String ImagePath;

        #endregion Fields

        /// <summary>
        /// Used when loading; the fields are filled by LoadFromXElement.
        /// </summary>
        public ConvertIndexedImagePreBuildEvent(String baseFolderPath)
            : base(BuildEventTypes.ConvertIndexedImage, baseFolderPath)
        { }

        /// <summary>
        /// Used when creating a new event; SaveToXElement makes imagePath relative to
        /// baseFolderPath.
        /// </summary>
        public ConvertIndexedImagePreBuildEvent(String imagePath, System.Drawing.Imaging.PixelFormat targetFormat, String baseFolderPath)
            : base(BuildEventTypes.ConvertIndexedImage, baseFolderPath)
        {
            ImagePath = imagePath;
            TargetFormat = targetFormat;
        }

        #region Overriden methods

        public override bool LoadFromXElement(XElement element)
        {
            var pathAttr = element.Attribute("ImagePath");
            if (pathAttr == null)
            {
                Logger.LogError("Broken build event! Can't find 'ImagePath' attribute! XML: " + element);
                return false;
            }
            var relativePath = pathAttr.Value;
            if (String.IsNullOrEmpty(relativePath))
            {
                Logger.LogError("Broken build event! Invalid path attribute value: " + relativePath);
                return false;
            }

            // Path.Combine returns relativePath unchanged when it is rooted, so an absolute path
            // in the file is also accepted.
            ImagePath = Path.Combine(BaseFolderPath, relativePath);
            // The image must already exist when the events file is loaded. Otherwise the event is
            // dropped from the list, and so from the next save.
            if (!File.Exists(ImagePath))
            {
                Logger.LogError("Can't find image file: " + ImagePath);
                return false;
            }

            var formatAttr = element.Attribute("TargetFormat");
            if (formatAttr == null)
            {
                Logger.LogError("Broken build event! Can't find 'TargetFormat' attribute! XML: " + element);
                return false;
            }

            var formatVal = formatAttr.Value;
            if (String.IsNullOrEmpty(formatVal))
            {
                Logger.LogError("Broken build event! Invalid value attribute value: " + relativePath);
                return false;
            }

            // The parse is case-insensitive, so 'format8bppindexed' gives Format8bppIndexed; the
            // result goes straight into the field.
            var success = Enum.TryParse(formatVal, true, out TargetFormat);
            if (!success)
            {
                Logger.LogError("Broken build event! Invalid target format string: " + formatVal);
                return false;
            }

            return true;
        }

        public override XElement SaveToXElement()
        {
            if (String.IsNullOrEmpty(ImagePath))
            {
                Logger.LogError("Can't save BuildEvent, ImagePath is empty!");
                return null;
            }

            // Store image path as relative path
            var relative = FileSystem.GetRelativePath(BaseFolderPath, ImagePath);

            var root = new XElement(Type.ToString());
            root.Add(new XAttribute("ImagePath", relative));
            // An enum attribute is written as its member name, which the TryParse in
            // LoadFromXElement reads back.
            root.Add(new XAttribute("TargetFormat", TargetFormat));

            return root;
        }

        /// <summary>
        /// Failures are logged, not thrown, so one failing event does not stop ExecuteAllEvents
        /// from running the rest.
        /// </summary>
        public override void Execute()
        {
            try
            {
                Logger.LogDebug("Converting RGB image: " + ImagePath);
                var success = GraphicsHelper.ConvertRGBToIndexedImage(ImagePath, TargetFormat);
                if (!success)
                {
                    Logger.LogError(String.Format("Converting RGB image to target format failed! Target: '{0}', path: '{1}'",TargetFormat,ImagePath));
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Can't execute build event! Exception: " + e.Message);
            }

        }

        #endregion Overriden methods
    }
}
