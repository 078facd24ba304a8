/*
 * Holds the main window's workspace state: the loaded solution, open documents, search results,
 * build errors, recent quick searches and which ribbon tabs show. LoadSolution unloads whatever is
 * loaded and only assigns Solution when the new one reports itself loaded. OpenSolutionItem reads
 * file contents on a worker thread, builds or reuses a document and passes it to OpenDocument,
 * which sets CurrentDocument. Setting CurrentDocument updates tab visibility and restores a tab
 * index remembered per document type. Most state changes end in UpdateCommands, which raises
 * CanExecuteUpdateRequested so listeners can refresh commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LogFramework;
using SatisfactionTracker;
using Utilities;
using DALSAFEN.Logic.Base;
using DALSAFEN.Logic.TenSolution;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject;
using DALSAFEN.Logic.TenSolution.TenProject.BuildErrors;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;
using DALSAFEN.Windows.Documents.Base;
using DALSAFEN.Windows.Documents.GenericText;
using DALSAFEN.Windows.Documents.Html;
using DALSAFEN.Windows.Documents.Java;
using DALSAFEN.Windows.Documents.M10;
using DALSAFEN.Windows.Documents.Png;
using DALSAFEN.Windows.Documents.Smali;
using DALSAFEN.Windows.Documents.XML;

namespace DALSAFEN.Windows.MainWindow.ViewModel
{
    /// <summary>
    /// Reaches the rest of the application through MainViewModel; Initialize is empty, so all setup
    /// happens in the constructor.
    /// </summary>
    public class WorkspaceViewModel : MainBaseViewModel
    {
        private ThreadSafeObservableCollection<BuildError> _BuildErrors;
        private BaseDocument _CurrentDocument;
        private bool _IsDevModeEnabled;
        private bool _IsLoadingProjectFiles;
        private ThreadSafeObservableCollection<BaseDocument> _OpenDocuments;
        private ThreadSafeObservableCollection<Windows.FindReplace.SearchResultViewModel> _SearchResults;
        private TenSolutionViewModel _Solution;
        private string _StatusbarMessage;
        private ThreadSafeObservableCollection<string> _RecentQuicksearches;

        /// <summary>
        /// Holds distinct strings in the order they were first registered, because
        /// RegisterQuicksearch skips any text already present.
        /// </summary>
        public ThreadSafeObservableCollection<string> RecentQuicksearches
        {
            get { return _RecentQuicksearches; }
            set
            {
                _RecentQuicksearches = value;
                PropertyChange("RecentQuicksearches");
            }
        }


        /// <summary>
        /// SolutionTabVisible follows whether a solution is set, and SolutionList is notified too
        /// because its value is derived from Solution.
        /// </summary>
        public TenSolutionViewModel Solution
        {
            get { return _Solution; }
            set
            {
                _Solution = value;
                SolutionTabVisible = value != null;
                PropertyChange("Solution");
                PropertyChange("SolutionList");
                UpdateCommands();
            }
        }

        /// <summary>
        /// Builds a new one-item collection on every read, so a binding gets a fresh list each
        /// time; with no solution the list holds a single null entry rather than being empty.
        /// </summary>
        public ThreadSafeObservableCollection<TenSolutionViewModel> SolutionList
        {
            get
            {
                ThreadSafeObservableCollection<TenSolutionViewModel> list = new ThreadSafeObservableCollection<TenSolutionViewModel>();
                list.Add(Solution);
                return list;
            }
        }

        public ThreadSafeObservableCollection<BaseDocument> OpenDocuments
        {
            get { return _OpenDocuments; }
            set
            {
                _OpenDocuments = value;
                PropertyChange("OpenDocuments");
            }
        }

        public BaseDocument CurrentDocument
        {
            get { return _CurrentDocument; }
            // The two typed views are notified because they derive from this field. Visibility is
            // updated before the tab index is restored, and null hides the document tabs and
            // selects the default tab index.
            set
            {
                _CurrentDocument = value;
                PropertyChange("CurrentDocument");
                PropertyChange("CurrentM10Document");
                PropertyChange("CurrentSmaliDocument");
                ActivateDocumentDependingTabs();
                SetDocumentDependingTabIndex();
                if (value != null)
                {
                    //Always set focus to the active document.
                    CurrentDocument.FocusContent();
                }
                UpdateCommands();
            }
        }

        /// <summary>
        /// Returns null both when no document is current and when the current one is another type.
        /// </summary>
        public M10Document CurrentM10Document
        {
            get
            {
                if (CurrentDocument is M10Document)
                    return CurrentDocument as M10Document;
                return null;
            }
        }

        /// <summary>
        /// Same pattern as CurrentM10Document, for Smali documents.
        /// </summary>
        public SmaliDocument CurrentSmaliDocument
        {
            get
            {
                if (CurrentDocument is SmaliDocument)
                    return CurrentDocument as SmaliDocument;
                return null;
            }
        }

        public bool IsLoadingProjectFiles
        {
            get { return _IsLoadingProjectFiles; }
            set
            {
                _IsLoadingProjectFiles = value;
                PropertyChange("IsLoadingProjectFiles");
            }
        }

        public ThreadSafeObservableCollection<Windows.FindReplace.SearchResultViewModel> SearchResults
        {
            get { return _SearchResults; }
            set
            {
                _SearchResults = value;
                PropertyChange("SearchResults");
            }
        }

        public ThreadSafeObservableCollection<BuildError> BuildErrors
        {
            get { return _BuildErrors; }
            set
            {
                _BuildErrors = value;
                PropertyChange("BuildErrors");
            }
        }

        public string StatusbarMessage
        {
            get { return _StatusbarMessage; }
            set
            {
                _StatusbarMessage = value;
                PropertyChange("StatusbarMessage");
            }
        }

        /// <summary>
        /// One-way switch: the first assignment of true turns dev mode on and switches the parent
        /// window to dev-mode colors. Assigning false, or true again, does nothing.
        /// </summary>
        public bool IsDevModeEnabled
        {
            get
            {
                return _IsDevModeEnabled;
            }
            internal set
            {
                if (_IsDevModeEnabled)
                    return;

                if (!value)
                    return;

                _IsDevModeEnabled = true;
                MainViewModel.Parent.EnableDevModeColors();
                PropertyChange("IsDevModeEnabled");
            }
        }


        /// <summary>
        /// The list and IsLoadingProjectFiles are changed together under _locker, so the flag
        /// matches whether the list is non-empty.
        /// </summary>
        private readonly List<TenProjectViewModel> LoadingProjects;
        private readonly object _locker;
        /// <summary>
        /// These five fields remember the last ribbon tab chosen for each kind of document and
        /// start at 0 until a tab is selected.
        /// </summary>
        private int DefaultSelectedRibbonTab;
        private int ImageSelectedRibbonTab;
        private int M10SelectedRibbonTab;
        private int SmaliSelectedRibbonTab;
        private int XmlSelectedRibbonTab;
        private bool _ImageTabVisible;
        private bool _NavigationTabVisible;
        private bool _ProjectTabVisible;
        private int _SelectedRibbonTabIndex;
        private bool _SmaliTabVisible;
        private bool _SolutionTabVisible;

        public bool SolutionTabVisible
        {
            get { return _SolutionTabVisible; }
            set
            {
                _SolutionTabVisible = value;
                PropertyChange("SolutionTabVisible");
            }
        }

        public bool ProjectTabVisible
        {
            get { return _ProjectTabVisible; }
            set
            {
                _ProjectTabVisible = value;
                PropertyChange("ProjectTabVisible");
            }
        }

        public bool ImageTabVisible
        {
            get { return _ImageTabVisible; }
            set
            {
                _ImageTabVisible = value;
                PropertyChange("ImageTabVisible");
            }
        }

        public bool SmaliTabVisible
        {
            get { return _SmaliTabVisible; }
            set
            {
                _SmaliTabVisible = value;
                PropertyChange("SmaliTabVisible");
            }
        }

        public bool NavigationTabVisible
        {
            get { return _NavigationTabVisible; }
            set
            {
                _NavigationTabVisible = value;
                PropertyChange("NavigationTabVisible");
            }
        }

        /// <summary>
        /// Each assignment is also saved into the slot for the current document type. With a Smali
        /// document current, selecting tab 2 stores SmaliSelectedRibbonTab = 2; moving to a Png
        /// document and back to a Smali one restores 2.
        /// </summary>
        public int SelectedRibbonTabIndex
        {
            get { return _SelectedRibbonTabIndex; }
            set
            {
                _SelectedRibbonTabIndex = value;
                PropertyChange("SelectedRibbonTabIndex");
                SaveDocumentDependingTabIndex();
            }
        }

        /// <summary>
        /// Raised by UpdateCommands so subscribers can re-query their commands' CanExecute state.
        /// </summary>
        public event Action CanExecuteUpdateRequested;

        /// <summary>
        /// Creates every collection up front so bindings and callers never see them null.
        /// </summary>
        public WorkspaceViewModel(MainViewModel mainViewModel) : base(mainViewModel)
        {
            OpenDocuments = new ThreadSafeObservableCollection<BaseDocument>();
            LoadingProjects = new List<TenProjectViewModel>();
            SearchResults = new ThreadSafeObservableCollection<Windows.FindReplace.SearchResultViewModel>();

            BuildErrors = new ThreadSafeObservableCollection<BuildError>();
            RecentQuicksearches = new ThreadSafeObservableCollection<string>();

            _locker = new object();
        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Shows a wait cursor for the whole call and resets it on every return path. A request
        /// made while project files are still loading is refused with a warning.
        /// </summary>
        public void LoadSolution(string slnPath)
        {
            MouseHelper.SetCursor(System.Windows.Input.Cursors.Wait, false);

            if (IsLoadingProjectFiles)
            {
                Logger.LogWarning("Please wait until the current solution is loaded before loading another solution.");
                MouseHelper.ResetCursorOverride();
                return;
            }
            // The old solution is unloaded before the new one is checked, so a failed load leaves
            // the workspace with no solution at all.
            UnloadCurrentProject();
            Logger.Log("Loading solution, path: " + slnPath, LogState.Debug);
            TenSolutionViewModel newSlnVm = new TenSolutionViewModel(MainViewModel, slnPath);
            newSlnVm.Initialize();
            if (!newSlnVm.IsSolutionLoaded)
            {
                Logger.LogError("Can't load solution. Aborting loading.");
                MouseHelper.ResetCursorOverride();
                return;
            }

            // Only a loaded solution is assigned and added to the recent files list.
            Solution = newSlnVm;
            MainViewModel.RecentFiles.AddRecentFile(slnPath);
            MouseHelper.ResetCursorOverride();
        }

        /// <summary>
        /// Saves settings and every changed document without prompting, then closes everything. It
        /// expects a loaded solution, since it calls Solution.SaveSettings directly.
        /// </summary>
        public void UnloadSolution()
        {
            Solution.SaveSettings();
            foreach (BaseDocument doc in OpenDocuments.Where(d => d.IsChanged))
                doc.SaveDocument();

            CloseAllDocuments();
            UnloadCurrentProject();
        }

        /// <summary>
        /// Setting Solution to null also hides the solution tab and updates commands. Loading state
        /// is reset under the lock, CurrentDocument is cleared, and a garbage collection is forced.
        /// </summary>
        private void UnloadCurrentProject()
        {
            if (Solution != null)
            {
                Solution.DisposeObject();
                Solution = null;
            }

            CloseAllDocuments();
            // Clears any references still in the list after each document's Close has run.
            OpenDocuments.Clear();
            lock (_locker)
            {
                LoadingProjects.Clear();
                IsLoadingProjectFiles = false;
            }
            CurrentDocument = null;
            GC.Collect();
        }

        /// <summary>
        /// Returns the opened document, or null when the file is null or of an unopenable type. A
        /// performance token times the open, and the timing is reported only when a document is
        /// actually opened.
        /// </summary>
        public async Task<BaseDocument> OpenSolutionItem(FileViewModel selectedFile)
        {
            if (selectedFile != null)
            {
                SatisfactionLogger.TrackFileType(selectedFile.FileType.ToString());
                BaseDocument newDoc = null;
                MouseHelper.SetCursor(System.Windows.Input.Cursors.Wait, true);
                string performanceToken = Logger.StartPerformanceLogger();
                // Runs LoadContentsOnOpen on the thread pool so reading the file does not block
                // the caller while it is awaited.
                Action loadFile = () => selectedFile.LoadContentsOnOpen();
                await Task.Run(loadFile);
                // A file that already has a document reuses it, so opening it twice brings the
                // existing document forward instead of creating a second one.
                if (selectedFile.ParentDocument == null)
                {
                    switch (selectedFile.FileType)
                    {
                        // Unsupported and Undefined file types leave newDoc null, so nothing is
                        // opened and the method returns null.
                        case TenFileType.Unsupported:
                            Logger.LogWarning("Can't open file, unsupported file type: " + selectedFile.Path);
                            break;
                        case TenFileType.Undefined:
                            break;
                        case TenFileType.M10:
                            newDoc = new M10Document(MainViewModel, selectedFile as M10FileViewModel,
                                selectedFile.ParentProject);
                            break;
                        case TenFileType.Smali:
                            newDoc = new SmaliDocument(MainViewModel, selectedFile as SmaliFileViewModel,
                                selectedFile.ParentProject);
                            break;
                        case TenFileType.Xml:
                            newDoc = new XmlDocument(MainViewModel, selectedFile as XmlFileViewModel,
                                selectedFile.ParentProject);
                            break;
                        case TenFileType.Png:
                            newDoc = new PngDocument(MainViewModel, selectedFile as PngFileViewModel,
                                selectedFile.ParentProject);
                            break;
                        case TenFileType.Java:
                            newDoc = new JavaDocument(MainViewModel, selectedFile as JavaFileViewModel,
                                selectedFile.ParentProject);
                            break;
                        case TenFileType.Html:
                            newDoc = new HtmlDocument(MainViewModel, selectedFile as HtmlFileViewModel,
                                selectedFile.ParentProject);
                            break;
                        case TenFileType.GenericText:
                            newDoc = new GenericTextDocument(MainViewModel, selectedFile as GenericTextViewModel,
                                selectedFile.ParentProject);
                            break;
                        // Any file type not listed above throws instead of returning null.
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    newDoc = selectedFile.ParentDocument;
                }

                // This return skips the UpdateCommands below, but OpenDocument sets
                // CurrentDocument, whose setter calls UpdateCommands.
                if (newDoc != null) 
                {
                    OpenDocument(newDoc);
                    MouseHelper.ResetCursorOverride();
                    var t = Logger.GetElapsed(performanceToken);
                    Logger.DeletePerformanceToken(performanceToken);
                    SatisfactionLogger.TrackPerformance("open file", t);
                    return newDoc;
                }
                Logger.DeletePerformanceToken(performanceToken);
                MouseHelper.ResetCursorOverride();
            }
            UpdateCommands();
            return null;
        }

        /// <summary>
        /// The document is added and announced to the parent window only once. Selecting it and
        /// making it current happen on every call, so reopening an already open document just
        /// activates it.
        /// </summary>
        public void OpenDocument(BaseDocument doc)
        {
            if (!OpenDocuments.Contains(doc))
            {
                OpenDocuments.Add(doc);
                MainViewModel.Parent.OpenDocument(doc);
            }

            MainViewModel.Parent.SelectDocument(doc);
            CurrentDocument = doc;
        }

        /// <summary>
        /// Removes and disposes the document but leaves CurrentDocument as it is.
        /// </summary>
        public void RemoveDocumentReference(BaseDocument doc)
        {
            OpenDocuments.Remove(doc);
            doc.DisposeObject();

            UpdateCommands();
        }

        /// <summary>
        /// Walks the list from the end so the remaining indexes stay valid if Close removes the
        /// document from OpenDocuments. The parent window's document list is then cleared.
        /// </summary>
        private void CloseAllDocuments()
        {
            for (int i = MainViewModel.Workspace.OpenDocuments.Count - 1; i >= 0; i--)
            {
                BaseDocument doc = MainViewModel.Workspace.OpenDocuments[i];
                doc.Close();
            }
            MainViewModel.Parent.ClearOpenDocuments();
        }

        /// <summary>
        /// Runs through the parent window's Dispatcher.Invoke, which blocks the caller until it
        /// finishes, so it can be called from a worker thread. It closes only documents whose
        /// ParentProject is the same reference.
        /// </summary>
        public void CloseAllDocumentsWithSpecificParent(TenProjectViewModel parentProject)
        {
            MainViewModel.Parent.Dispatcher.Invoke(() =>
            {
                for (int i = MainViewModel.Workspace.OpenDocuments.Count - 1; i >= 0; i--)
                {
                    BaseDocument doc = MainViewModel.Workspace.OpenDocuments[i];
                    if (doc.ParentProject == parentProject)
                        doc.Close();
                }
            });

        }

        /// <summary>
        /// Recomputes every flag from CurrentDocument on each change, so no tab keeps a state left
        /// over from the previous document.
        /// </summary>
        private void ActivateDocumentDependingTabs()
        {
            SmaliTabVisible = CurrentSmaliDocument != null;
            // The navigation tab is shown only for documents that have a text editor. A null
            // document hides all four document-dependent tabs.
            NavigationTabVisible = CurrentDocument != null && CurrentDocument.HasTextEditor();
            ImageTabVisible = CurrentDocument is PngDocument;
            ProjectTabVisible = CurrentDocument != null && CurrentDocument.ParentProject != null;
        }

        /// <summary>
        /// Checks the types in the order Smali, M10, Xml, Png; any other document, or none, uses
        /// the default slot. Assigning SelectedRibbonTabIndex here saves the same value back into
        /// the slot just read.
        /// </summary>
        private void SetDocumentDependingTabIndex()
        {
            if (CurrentDocument is SmaliDocument)
            {
                SelectedRibbonTabIndex = SmaliSelectedRibbonTab;
            }
            else if (CurrentDocument is M10Document)
            {
                SelectedRibbonTabIndex = M10SelectedRibbonTab;
            }
            else if (CurrentDocument is XmlDocument)
            {
                SelectedRibbonTabIndex = XmlSelectedRibbonTab;
            }
            else if (CurrentDocument is PngDocument)
            {
                SelectedRibbonTabIndex = ImageSelectedRibbonTab;
            }
            else
            {
                SelectedRibbonTabIndex = DefaultSelectedRibbonTab;
            }
        }

        /// <summary>
        /// Mirror of SetDocumentDependingTabIndex: stores the index into the slot that matches the
        /// current document type.
        /// </summary>
        private void SaveDocumentDependingTabIndex()
        {
            if (CurrentDocument is SmaliDocument)
            {
                SmaliSelectedRibbonTab = SelectedRibbonTabIndex;
            }
            else if (CurrentDocument is M10Document)
            {
                M10SelectedRibbonTab = SelectedRibbonTabIndex;
            }
            else if (CurrentDocument is XmlDocument)
            {
                XmlSelectedRibbonTab = SelectedRibbonTabIndex;
            }
            else if (CurrentDocument is PngDocument)
            {
                ImageSelectedRibbonTab = SelectedRibbonTabIndex;
            }
            else
            {
                DefaultSelectedRibbonTab = SelectedRibbonTabIndex;
            }
        }

        /// <summary>
        /// Returns true when nothing is changed or every prompt was answered Yes or No. The Where
        /// query is lazy, so IsChanged is checked for each document as the loop reaches it.
        /// </summary>
        public bool CheckForUnsavedDocuments()
        {
            IEnumerable<BaseDocument> result = OpenDocuments.Where(baseDocument => baseDocument.IsChanged);
            foreach (BaseDocument baseDocument in result)
            {
                // Yes saves the document before going on, No skips the document, and Cancel stops
                // right away with false so the caller can abort. A Cancel on a later document does
                // not undo saves already done.
                var r = baseDocument.RequestDocumentSave(baseDocument.GetDocumentName());
                if (r == System.Windows.MessageBoxResult.Yes)
                    baseDocument.SaveDocument();
                if (r == System.Windows.MessageBoxResult.Cancel)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing when no solution is loaded.
        /// </summary>
        public override void SaveSettings()
        {
            if (Solution != null)
                Solution.SaveSettings();
        }

        /// <summary>
        /// Ignores the project when no solution is loaded.
        /// </summary>
        public void AddProject(TenProjectViewModel project)
        {
            if (Solution != null)
                Solution.AddProject(project);
        }

        /// <summary>
        /// A project that is already registered is logged as a fatal error and the state is left
        /// unchanged. Otherwise the flag is set and the project is added under the lock.
        /// </summary>
        public void RegisterLoadingProject(TenProjectViewModel tenProjectViewModel)
        {
            lock (_locker)
            {
                if (LoadingProjects.Contains(tenProjectViewModel))
                {
                    Logger.LogFatalError("Project was already added to LoadingProjects list! Name: " + tenProjectViewModel.DisplayText);
                    return;
                }
                IsLoadingProjectFiles = true;
                LoadingProjects.Add(tenProjectViewModel);
            }
        }

        /// <summary>
        /// The flag turns false only when the last project leaves. With two registered, removing
        /// one leaves a count of 1 and the flag true; removing the second gives 0 and false. An
        /// unknown project is logged and changes nothing.
        /// </summary>
        public void UnregisterLoadingProject(TenProjectViewModel tenProjectViewModel)
        {
            lock (_locker)
            {
                if (!LoadingProjects.Contains(tenProjectViewModel))
                {
                    Logger.LogFatalError("Can't find loading project to remove! Name: " + tenProjectViewModel.DisplayText);
                    return;
                }
                LoadingProjects.Remove(tenProjectViewModel);
                IsLoadingProjectFiles = LoadingProjects.Count > 0;
            }
        }

        /// <summary>
        /// Appends to the existing list; errors accumulate until ClearBuildErrors is called.
        /// </summary>
        public void RegisterBuildErrors(IEnumerable<BuildError> errors)
        {
            foreach (BuildError error in errors)
            {
                BuildErrors.Add(error);
            }
        }

        public void ClearBuildErrors()
        {
            BuildErrors.Clear();
        }

        /// <summary>
        /// Uses the default string equality, so the match is exact and case-sensitive, and a
        /// repeated search keeps its original position.
        /// </summary>
        public void RegisterQuicksearch(string text)
        {
            if (RecentQuicksearches.Contains(text))
                return;
            RecentQuicksearches.Add(text);
        }

        /// <summary>
        /// The null check covers the case where nothing has subscribed to CanExecuteUpdateRequested
        /// yet.
        /// </summary>
        public void UpdateCommands()
        {
            if (CanExecuteUpdateRequested != null)
                CanExecuteUpdateRequested();
        }

        /// <summary>
        /// Clears IsDebugTarget on every APK project in the solution before marking the given one,
        /// so at most one of them is marked. The given project is still marked and handed to
        /// MainViewModel.Debug when no solution is loaded; it must not be null.
        /// </summary>
        public void SetDebugTargetProject(ApkProjectViewModel project)
        {
            if (Solution != null)
                foreach (
                    ApkProjectViewModel otherProject in
                        Solution.SolutionProjects.Where(p => p is ApkProjectViewModel).Cast<ApkProjectViewModel>())
                {
                    otherProject.IsDebugTarget = false;
                }

            project.IsDebugTarget = true;
            MainViewModel.Debug.DebugTargetProject = project;
        }

    }
}
