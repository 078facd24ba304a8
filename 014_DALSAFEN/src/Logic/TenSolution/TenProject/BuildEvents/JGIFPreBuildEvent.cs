/*
 * A build event that passes one image file through the SenseImagesTool JGIF compiler and replaces
 * it with the resulting .jpg. Its XML form holds only ImagePath, stored relative to the project
 * folder. Loading rejects the event if that attribute is missing or empty, or if it names a file
 * that does not exist.
 */
using System;
using System.IO;
using System.Xml.Linq;
using LogFramework;
using Utilities;

namespace DALSAFEN.Logic.TenSolution.TenProject.BuildEvents
{
    public class JGIFPreBuildEvent : BaseBuildEvent
    {
        #region Fields

        private String ImagePath;
        #endregion Fields

        public JGIFPreBuildEvent(String baseFolderPath) : base(BuildEventTypes.CompileJGIF, baseFolderPath)
        { }

        /// <summary>
        /// Used when creating an event; the path is made relative to baseFolderPath on save.
        /// </summary>
        public JGIFPreBuildEvent(String imagePath, String baseFolderPath)
            : base(BuildEventTypes.CompileJGIF, baseFolderPath)
        {
            ImagePath = imagePath;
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

            // The stored path is resolved against the project folder given at construction.
            ImagePath = Path.Combine(BaseFolderPath, relativePath);
            if (!File.Exists(ImagePath))
            {
                Logger.LogError("Can't find image file: " + ImagePath);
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

            return root;
        }

        /// <summary>
        /// Example: bg.jgif is read, compiled and written as bg.jpg beside it, and then bg.jgif is
        /// deleted. Once the source is gone, reloading this event fails the existence check in
        /// LoadFromXElement and the event is dropped.
        /// </summary>
        public override void Execute()
        {
            try
            {
                Logger.LogDebug("Compiling Sense jpg: " + ImagePath);
                var rawData = File.ReadAllBytes(ImagePath);

                var data = ToolWrapper.SenseImagesTool.CompileJGIF(rawData);
                // With no data, nothing is written and the source file is kept.
                if (data == null)
                {
                    Logger.LogError("Fixing Sense jpg image failed, compiler did not return any data!");
                    return;
                }

                // ChangeExtension also works on names without an extension, appending .jpg.
                var jpgPath = Path.ChangeExtension(ImagePath, ".jpg");
                File.WriteAllBytes(jpgPath, data);
                // Runs only after the write succeeded; if the source already ends in ".jpg", the
                // file just written is kept.
                if (!String.Equals(jpgPath, ImagePath, StringComparison.OrdinalIgnoreCase))
                    File.Delete(ImagePath);
            }
            catch (Exception e)
            {
                Logger.LogError("Can't execute build event! Exception: " + e.Message);
            }

        }

        #endregion Overriden methods
    }
}
