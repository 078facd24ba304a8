/*
 * Keeps the list of build events for one project folder, stored as XML in a file named buildevents
 * inside that folder. The constructor loads the file if it exists, turning each child element into
 * an event by its element name. Unknown names and events that fail to load are logged and skipped.
 * New events are added in memory with RegisterEvent and reach the disk only when SaveEventsToFile
 * rewrites the whole file from the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LogFramework;

namespace DALSAFEN.Logic.TenSolution.TenProject.BuildEvents
{
    public class BuildEventManager
    {

        #region Fields

        private const string BuildEventsFileName = "buildevents";

        private readonly string FilePath;
        private readonly string FolderPath;
        private readonly List<BaseBuildEvent> RegisteredEvents;
        #endregion Fields

        #region Properties

        public Boolean HasEvents { get { return RegisteredEvents.Any(); } }
        #endregion Properties

        /// <summary>
        /// If the folder is missing, FilePath stays null and the list stays empty. A later save
        /// then fails inside its try and is only logged, and delete does nothing.
        /// </summary>
        public BuildEventManager(String folderPath)
        {
            RegisteredEvents = new List<BaseBuildEvent>();
            FolderPath = folderPath;

            if (!Directory.Exists(FolderPath))
            {
                Logger.LogFatalError("Can't find folder: " + FolderPath);
                return;
            }

            FilePath = Path.Combine(FolderPath, BuildEventsFileName);
            // A folder with no events file is normal and gives an empty list without logging.
            if (!File.Exists(FilePath)) return;

            LoadEventsFromFile(FilePath);
        }

        #region Private helpers

        private void LoadEventsFromFile(String path)
        {
            // Clearing first makes a load replace the current events rather than add to them.
            RegisteredEvents.Clear();
            if (!File.Exists(path))
            {
                Logger.LogError("Can't load build events, file is missing: " + path);
                return;
            }

            var doc = XDocument.Load(path);
            var root = doc.Root;
            if (root == null)
            {
                Logger.LogError("Broken build events file! Root node is missing! Path: " + path);
                return;
            }

            foreach (var element in root.Elements())
            {
                var typeString = element.Name.ToString();
                BuildEventTypes type;

                // Element names are matched case-insensitively, so <compilejgif> maps to
                // BuildEventTypes.CompileJGIF. The root element's own name is not checked.
                var success = Enum.TryParse(typeString, true, out type);
                if (!success)
                {
                    Logger.LogError("Can't find build event type for name: "+typeString);
                    continue;
                }

                BaseBuildEvent evt;

                // Each event gets the project folder so that its stored relative paths resolve
                // against it.
                switch (type)
                {
                    case BuildEventTypes.CompileJGIF:
                        evt = new JGIFPreBuildEvent(FolderPath);
                        break;
                    case BuildEventTypes.ConvertIndexedImage:
                        evt = new ConvertIndexedImagePreBuildEvent(FolderPath);
                        break;
                    default:
                        Logger.LogError("Unhandled build event type found: " + type);
                        continue;
                }

                // Load event from XML
                var valid = evt.LoadFromXElement(element);
                if (!valid)
                {
                    Logger.LogError("Loading build event from XML failed!");
                    continue;
                }

                // Register successfully loaded event
                RegisteredEvents.Add(evt);
            }
        }

        #endregion Private helpers

        #region Public Actions

        public void RegisterEvent(BaseBuildEvent baseEvent)
        {
            RegisteredEvents.Add(baseEvent);
        }

        /// <summary>
        /// Events whose SaveToXElement returns null are left out of the written file, so they are
        /// lost once the file is reloaded.
        /// </summary>
        public void SaveEventsToFile()
        {
            var doc = new XDocument();
            var root = new XElement("BuildEvents");
            doc.Add(root);

            foreach (var evt in RegisteredEvents)
            {
                var xml = evt.SaveToXElement();
                if (xml == null)
                {
                    Logger.LogError("Creating XML for a build event failed!");
                    continue;
                }

                root.Add(xml);
            }

            try
            {
                doc.Save(FilePath);    
            }
            catch (Exception e)
            {
                Logger.LogError("Error while saving the build events file! Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Runs in list order: loaded events first, then registered ones. The two event types shown
        /// catch and log their own exceptions.
        /// </summary>
        public void ExecuteAllEvents()
        {
            foreach (var evt in RegisteredEvents)
            {
                evt.Execute();
            }
        }

        #endregion Public Actions


        public void DeleteEventsFile() {
            if (!File.Exists(FilePath)) return;

            try {
                File.Delete(FilePath);
            }
            catch (Exception e) {
                Logger.LogError("Error while deleting build events file! Exception: " + e.Message);
            }
        }
    }
}
