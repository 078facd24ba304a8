/*
 * Base for the build events that a project's build events file stores and that run on request.
 * Subclasses return false from LoadFromXElement and null from SaveToXElement on failure.
 * BaseFolderPath is the folder their stored relative paths resolve against.
 */
using System;
using System.Xml.Linq;

namespace DALSAFEN.Logic.TenSolution.TenProject.BuildEvents
{
    public abstract class BaseBuildEvent
    {

        #region Fields

        protected readonly string BaseFolderPath;
        protected readonly BuildEventTypes Type;

        #endregion Fields

        #region Abstract methods

        public abstract bool LoadFromXElement(XElement element);

        public abstract XElement SaveToXElement();

        public abstract void Execute();

        #endregion Abstract methods


        protected BaseBuildEvent(BuildEventTypes type, String baseFolderPath)
        {
            Type = type;
            BaseFolderPath = baseFolderPath;
        }

    }
}
