/*
 * Holds the open solution's state for the UI and keeps it in step with the solution file.
 * Initialize must run before the rest: it writes a template file if none exists, loads the file
 * through TenSolutionIOWrapper, and creates, initializes and checks a view model for each listed
 * project. Only projects that report themselves loaded are kept. AddProject, RemoveProject and
 * RenameSolution change the in-memory state and then call SaveSettings, which rewrites the
 * solution file from the current project list and asks every project to save its own settings. The
 * _SolutionSaveFailed flag set by SaveSettings is how RenameSolution learns whether its write
 * succeeded.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using LogFramework;
using SatisfactionTracker;
using Utilities;
using DALSAFEN.Logic.Base;
using DALSAFEN.Logic.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;

namespace DALSAFEN.Logic.TenSolution
{
    public sealed class TenSolutionViewModel : MainBaseViewModel
    {
        #region Public members

        /// <summary>
        /// Replacing the collection raises a change notification. DisposeObject later sets it to
        /// null, so reads after disposal return null.
        /// </summary>
        public ThreadSafeObservableCollection<TenProjectViewModel> SolutionProjects
        {
            get { return _SolutionProjects; }
            set
            {
                _SolutionProjects = value;
                PropertyChange("SolutionProjects");
            }
        }

        public string DisplayText
        {
            get { return _DisplayText; }
            set
            {
                _DisplayText = value;
                PropertyChange("DisplayText");
            }
        }

        public string SolutionPath
        {
            get { return _SolutionPath; }
            set
            {
                _SolutionPath = value;
                PropertyChange("SolutionPath");
            }
        }

        public string SolutionName
        {
            get { return _SolutionName; }
            set
            {
                _SolutionName = value;
                PropertyChange("SolutionName");
            }
        }

        public string SolutionDataFolder
        {
            get { return _SolutionDataFolder; }
            set
            {
                _SolutionDataFolder = value;
                PropertyChange("SolutionDataFolder");
            }
        }

        /// <summary>
        /// Becomes true only at the end of an Initialize that loaded the file. It stays false when
        /// the solution file fails to load.
        /// </summary>
        public bool IsSolutionLoaded { get; private set; }
        #endregion

        #region private members

        private string _DisplayText;
        private string _SolutionDataFolder;
        private string _SolutionName;
        private string _SolutionPath;
        private ThreadSafeObservableCollection<TenProjectViewModel> _SolutionProjects;
        /// <summary>
        /// Reset and set by every SaveSettings call, then read by RenameSolution right after its
        /// save to decide whether to roll back.
        /// </summary>
        private bool _SolutionSaveFailed;

        #endregion
        public TenSolutionViewModel(DALSAFEN.Windows.MainWindow.ViewModel.MainViewModel mainViewModel, string path)
            : base(mainViewModel)
        {
            SolutionProjects = new ThreadSafeObservableCollection<TenProjectViewModel>();
            SolutionPath = path;
            IsSolutionLoaded = false;
        }

        public override void Initialize()
        {
            // When the file is missing, a fresh template is written first so the load below finds
            // a file at SolutionPath.
            if (!File.Exists(SolutionPath))
            {
                //no solution exists, load the new solution template
                TenSolutionIOWrapper.CreateNewSolutionFile(SolutionPath);
            }

            var perfToken = Logger.StartPerformanceLogger();
            var loadedSolution = TenSolutionIOWrapper.LoadSolutionFromFile(SolutionPath);
            // On a failed load the method returns early. IsSolutionLoaded stays false, and
            // SolutionName, DisplayText and SolutionDataFolder keep their previous values.
            if (loadedSolution == null)
            {
                Logger.LogError("Error loading solution file!");
                return;
            }
            SolutionName = loadedSolution.Settings.GetSettingString("SolutionName");
            DisplayText = SolutionName;
            SolutionDataFolder = Path.GetDirectoryName(SolutionPath);

            // Each project is loaded inside its own try, so a failing project is logged and
            // skipped while the remaining ones still load.
            foreach (var project in loadedSolution.Projects)
            {
                try
                {
                    // Create a project for the project path
                    var projectViewModel = TenProjectFactory.CreateProjectViewModel(project);

                    // Open the project - starts the initialization and asynchronous solution loading
                    projectViewModel.Initialize();

                    //run minor re-init
                    projectViewModel.CheckProjectSettings();

                    // Add the project to the list if it is created successfully 
                    if (projectViewModel.IsProjectLoaded)
                        SolutionProjects.Add(projectViewModel);

                    // Tracked for every project that reaches this line, including ones not added
                    // because they did not report loaded.
                    SatisfactionLogger.TrackProjectType(projectViewModel.ProjectType.ToString());
                }
                catch (Exception ex)
                {
                    Logger.LogError(string.Format("Can't load project '{0}', exception: '{1}'", project,
                        ex.Message));
                }
            }
            Logger.LogPerformance(perfToken, "Solution loading");
            SatisfactionLogger.TrackProjectCount(SolutionProjects.Count);

            IsSolutionLoaded = true;
        }

        #region Project handling

        /// <summary>
        /// Null is ignored. After adding, the list is re-sorted by name and the solution file is
        /// rewritten immediately.
        /// </summary>
        public void AddProject(TenProjectViewModel proj)
        {
            if (proj == null) return;
            SolutionProjects.Add(proj);
            
            SortProjects();
            SaveSettings();
            MainViewModel.Workspace.UpdateCommands();
        }

        /// <summary>
        /// Projects not in the list are ignored. The project's open documents are closed before it
        /// leaves the list; no re-sort follows, since removal keeps the existing order.
        /// </summary>
        public void RemoveProject(TenProjectViewModel proj)
        {
            if (proj != null && SolutionProjects.Contains(proj))
            {
                //first close all documents that belong this project:
                MainViewModel.Workspace.CloseAllDocumentsWithSpecificParent(proj);

                SolutionProjects.Remove(proj);

                SaveSettings();
                MainViewModel.Workspace.UpdateCommands();
            }
        }

        /// <summary>
        /// Rebuilds the collection in ProjectName order. ToList takes a snapshot first because
        /// OrderBy is lazy: enumerating the live collection after Clear would yield nothing.
        /// </summary>
        private void SortProjects()
        {
            // sort projects by name
            var sorted = SolutionProjects.ToList().OrderBy(p => { return p.ProjectName; });
            SolutionProjects.Clear();
            foreach (var project in sorted)
            {
                SolutionProjects.Add(project);
            }
        }

        #endregion

        public override void SaveSettings()
        {
            // Paths come from the current view models, so the file lists exactly the projects held
            // now, in their display order.
            var projectList = SolutionProjects.Select(projectViewModel => projectViewModel.ProjectPath).ToList();

            // The new settings object carries only SolutionName into the file.
            var settings = new XmlSettingsObject();
            settings.AddSetting("SolutionName", SolutionName);
            var tenSolutionValues = new TenSolutionValues(SolutionPath, settings, projectList);
            // Reset before each attempt so the flag reflects only this save.
            _SolutionSaveFailed = false;
            try
            {
                if (!TenSolutionIOWrapper.SaveSolutionToFile(tenSolutionValues))
                {
                    _SolutionSaveFailed = true;
                    Logger.LogError("Error while saving solution file.");
                }
            }
            catch (Exception ex)
            {
                _SolutionSaveFailed = true;
                Logger.LogError("Error while saving solution file. Message: " + ex.Message);
            }

            // Projects save their own settings even when the solution file failed to write.
            foreach (var projectViewModel in SolutionProjects)
            {
                projectViewModel.SaveSettings();
            }
        }

        /// <summary>
        /// Disposes each project, then empties and drops the collection. SolutionProjects is null
        /// afterwards, so members that iterate it cannot run after disposal.
        /// </summary>
        public override void DisposeObject()
        {
            base.DisposeObject();

            foreach (var projectViewModel in SolutionProjects)
            {
                projectViewModel.DisposeObject();
            }
            SolutionProjects.Clear();
            SolutionProjects = null;
        }

        /// <summary>
        /// Returns the new solution path on success and null on failure. The name and path are
        /// switched before saving because SaveSettings writes to SolutionPath, and both are
        /// restored if that write fails. For example, C:\s\Old.xml renamed to "New" is written to
        /// C:\s\New.xml, and then Old.xml is deleted.
        /// </summary>
        public string RenameSolution(string newName)
        {
            Logger.LogDebug(string.Format("Renaming solution from '{0}' to '{1}'.", SolutionName, newName));
            try
            {
                var oldSolutionName = SolutionName;
                SolutionName = newName;

                //rename the solution file:
                var ext = Path.GetExtension(SolutionPath);
                var newSolutionFile = Path.Combine(Path.GetDirectoryName(SolutionPath), newName + ext);

                var oldSolutionFile = SolutionPath;

                SolutionPath = newSolutionFile;

                //write all data to new file.
                SaveSettings();

                if (_SolutionSaveFailed)
                {
                    SolutionPath = oldSolutionFile;
                    SolutionName = oldSolutionName;
                    Logger.LogError("Renaming solution failed! The new solution file could not be written.");
                    return null;
                }

                try
                {
                    // The delete is skipped when old and new resolve to the same file ignoring
                    // case, as when only the letter case of the name changes. Otherwise it would
                    // remove the file just written.
                    if (!string.Equals(Path.GetFullPath(oldSolutionFile), Path.GetFullPath(newSolutionFile), StringComparison.OrdinalIgnoreCase))
                        File.Delete(oldSolutionFile);
                }
                catch (Exception ex)
                {
                    // A failed delete does not undo the rename. The new file is already written,
                    // so only warnings are logged and the new path is still returned.
                    Logger.LogWarning("Can't delete old solution file! Please delete it manually. Error: " + ex.Message);
                    Logger.LogWarning("Old solution path: " + oldSolutionFile);
                }
                Logger.LogDebug("Renaming successful!");
                return SolutionPath;
            }
            catch (Exception ex)
            {
                Logger.LogError("Renaming solution failed! Data might be corrupted. Exception: " + ex.Message);
                return null;
            }
        }
    }
}
