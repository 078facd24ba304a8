/*
 * Runs the main window: startup, dock layouts, document tabs, keyboard and mouse shortcuts,
 * drag-and-drop, and shutdown. The constructor starts logging, taskbar progress and licensing,
 * then gets the view model from the XAML resources. The Loaded handler does the rest of startup.
 * It hands later steps to TimeoutHelper, such as restoring the saved dock layout, checking
 * licenses and searching for updates. Three string fields share layout state: DockLayout backs
 * hide/show panels, PreFullscreenModeDockLayout is non-empty only in fullscreen, and closing saves
 * the layout that was in place before fullscreen. A static flag carries Ctrl+K across key presses
 * for chords.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using AppSettings;
using DevComponents.WpfDock;
using DevComponents.WpfRibbon;
using LogFramework;
using SatisfactionTracker;
using TaskFramework;
using Utilities;
using DALSAFEN.Logic.Commands.Documents.Generic;
using DALSAFEN.Logic.Commands.Documents.Navigation;
using DALSAFEN.Logic.Commands.Documents.Smali;
using DALSAFEN.Logic.Commands.TenSolution;
using DALSAFEN.Logic.Commands.View.Windows;
using DALSAFEN.Logic.Communication;
using DALSAFEN.Logic.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;
using DALSAFEN.Logic.TenSolution.TenProject.Presets;
using DALSAFEN.Windows.Documents.Base;
using DALSAFEN.Windows.Documents.Welcome;
using DALSAFEN.Windows.MainWindow.DockWindows;
using DALSAFEN.Windows.MainWindow.DockWindows.SolutionExplorer;
using DALSAFEN.Windows.MainWindow.ViewModel;
using BuildErrorsDockWindow = DALSAFEN.Windows.MainWindow.DockWindows.BuildErrorsDockWindow;
using LicenseManager = DALSAFEN.Logic.Misc.LicenseManager;
using LogsDockWindow = DALSAFEN.Windows.MainWindow.DockWindows.LogsDockWindow;
using Path = System.IO.Path;
using SearchResultDockWindow = DALSAFEN.Windows.MainWindow.DockWindows.SearchResultDockWindow;
using StructureDockWindow = DALSAFEN.Windows.MainWindow.DockWindows.StructureDockWindow;
using TaskDockWindow = DALSAFEN.Windows.MainWindow.DockWindows.TaskDockWindow;

namespace DALSAFEN.Windows.MainWindow
{
    /// <summary>
    ///     Interaction logic for MainRibbonWindow.xaml
    /// </summary>
    public partial class MainRibbonWindow
    {
        #region Statics

        /// <summary>
        /// True when the last key pressed with Control held was K, so a following Ctrl+C or Ctrl+U
        /// runs as the second key of a chord. Keys pressed without Control leave it unchanged.
        /// </summary>
        private static bool IsCommandKey;

        #endregion

        #region Members

        private readonly MainViewModel MainView;
        private readonly DateTime StartTime;
        private readonly string StartupToken; //Token for measuring time of startup of the application
        /// <summary>
        /// Snapshot taken by HideAllPanels and used and cleared by ShowAllPanels; empty means there
        /// is nothing to restore.
        /// </summary>
        private string DockLayout = string.Empty;
        /// <summary>
        /// Non-empty only while fullscreen is on. ToggleFullscreenMode reads its emptiness to
        /// choose a direction, and the closing handler saves it instead of the fullscreen layout.
        /// </summary>
        private string PreFullscreenModeDockLayout = string.Empty;

        #endregion

        #region Properties

        /// <summary>
        /// Counted from StartTime, which is set at the end of the constructor, and reported to
        /// SatisfactionLogger on close.
        /// </summary>
        private TimeSpan Uptime
        {
            get { return DateTime.Now - StartTime; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The order matters. The performance token comes first so startup time covers everything
        /// else. TaskManager gets the taskbar item, which may be null, before other setup.
        /// InitializeComponent must run before TryFindResource can see the XAML resources. If the
        /// view model is missing, the early return leaves MainDirectory and StartTime unset.
        /// </summary>
        public MainRibbonWindow()
        {
            StartupToken = Logger.StartPerformanceLogger();
            ThreadHelper.SetUIContext();

            try
            {
                // Creating the taskbar item can throw; the fallback to null still lets
                // TaskManager.Initialize run.
                TaskbarItemInfo = new TaskbarItemInfo();
            }
            catch (Exception ex)
            {
                TaskbarItemInfo = null;
                Logger.LogWarning("Can't create taskbar progress item. Exception: " + ex.Message);
            }
            TaskManager.Initialize(TaskbarItemInfo);

            StartupManager.HandleStartup();

            LicenseManager.Initialize();

            InitializeComponent();

            MainView = (MainViewModel) TryFindResource("mainViewKey");
            if (MainView == null)
            {
                MessageBox.Show("Can't find MainViewModel in resources!!!");
                return;
            }

            // The view model keeps a reference back to this window.
            MainView.Parent = this;
            MainView.SetWindowTitle();

            //Find main directory
            MainView.MainDirectory = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);

            // Set last, so Uptime doesn't include the construction work above.
            StartTime = DateTime.Now;

        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Startup time is recorded only after the find/replace dialog is wired, and the token is
        /// then deleted. The steps handed to TimeoutHelper get delays of 200, 250, 3000 and 10000
        /// and run after this handler returns.
        /// </summary>
        private void myWindow_Loaded(object sender, RoutedEventArgs e)
        {
            StartupManager.LogSystemInformation();

            SmaliStructure2.SmaliHelp.SmaliHelpResources.Initialize();

            TenProjectPresetManager.LoadPresets();

            MainView.Workspace.StatusbarMessage = "Welcome to Evbelix Ten Studio";

            ChangeBaseColor(UISettings.Instance.BaseColor);

            //Initialize dialogs
            var frep = (FindReplace.FindReplaceMgr) TryFindResource("FRep");
            // A missing FRep resource returns here and skips everything below: performance
            // tracking, update search, command-line handling, license checks and layout restore.
            if (frep == null)
            {
                MessageBox.Show("Can't find FRep in resources!!!");
                return;
            }
            frep.OwnerWindow = this;
            // When the find/replace dialog closes, the main window is activated again through
            // Dialog_Closed.
            frep.Dialog.Closed += Dialog_Closed;

            SatisfactionLogger.TrackPerformance("startup", Logger.GetElapsed(StartupToken));
            Logger.DeletePerformanceToken(StartupToken);

            // The usage upload runs on a task so the network work doesn't hold up the UI thread.
            Task.Factory.StartNew(() =>
            {
                if (DALSAFENSettings.Instance.UploadUsageData)
                    SatisfactionLogger.UploadSatisfactionData();
            });

            if (DALSAFENSettings.Instance.SearchForUpdates)
            {
                TimeoutHelper.RegisterTimeOut(10000, UpdateChecker.SearchForUpdates);
            }

            // Index 0 of the arguments is the executable path, which HandleCmdArguments skips.
            HandleCmdArguments(Environment.GetCommandLineArgs());

            TimeoutHelper.RegisterTimeOut(3000, () =>
            {
                LicenseManager.CheckLicense();
                LicenseManager.CheckLicenseTokens();
            });

            TimeoutHelper.RegisterTimeOut(200, LoadOldDockLayoutOnStartup);

            TimeoutHelper.RegisterTimeOut(250, AskForUserKnowledge);
        }

        /// <summary>
        /// Only args[1] is examined, and the extension match is case-sensitive, so ".APK" falls
        /// into the default branch. Every branch, default included, returns early. So the welcome
        /// document is shown only when there is no second argument or an exception was thrown.
        /// Example: "app.exe x.tensln" loads the solution and shows no welcome page.
        /// </summary>
        public async void HandleCmdArguments(string[] args)
        {
            try
            {
                if (args.Length > 1) //First is always EXE file
                {
                    string path = args[1];
                    string ext = Path.GetExtension(path);
                    switch (ext)
                    {
                        case ".tensln":
                            MainView.Workspace.LoadSolution(path);
                            return;
                        case ".apk":
                        case ".jar":
                            // Creating a project is delayed, and CreateNewProjectFromContextMenu
                            // marshals the command back through the Dispatcher, whatever thread
                            // the timeout fires on.
                            TimeoutHelper.RegisterTimeOut(700, () => CreateNewProjectFromContextMenu(path));
                            return;
                        case ".smali":
                        case ".x10":
                        case ".xml":
                        case ".rc":
                        case ".prop":
                        case ".sh":
                            // The file view model is built with no parent folder, and Initialize
                            // must run on it before it is opened in the workspace.
                            FileViewModel tmpFileViewModel = FolderViewModel.HandleFileByExtension(path, MainView, null);

                            if (tmpFileViewModel == null)
                            {
                                Logger.LogError("Error while opening single file!");
                                return;
                            }
                            tmpFileViewModel.Initialize();

                            await MainView.Workspace.OpenSolutionItem(tmpFileViewModel);
                            return;
                        default:
                            Logger.LogWarning("Unknown cmd line arg: " + path);
                            return;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while handling cmd arguments! Exception: " + ex.Message);
            }

            //Show welcome document
            if (UISettings.Instance.ShowWelcomeDocument)
                ShowWelcomeDocument();
        }

        private void CreateNewProjectFromContextMenu(string binaryPath)
        {
            Logger.Log("Creating new project with binary: " + binaryPath);

            // Invoke blocks the calling thread until the command finishes on the UI thread.
            Dispatcher.Invoke(() =>
            {
                CreateNewProjectCommand.Instance.Execute(binaryPath);
            });
        }

        private void LoadOldDockLayoutOnStartup()
        {
            Dispatcher.Invoke(() => //We need to call it in dispatcher as it will throw an exception
            {
                // The layout captured here, before any saved one is applied, is what
                // RestoreDefaultDocking later returns to.
                UISettings.Instance.DefaultDockLayout = dockSite.Layout; //Save it!

                // When saving is off or a reset was requested, the stored layout is replaced with
                // the default. Clearing ResetLayout makes the reset happen only once.
                if (!UISettings.Instance.SaveDockLayout || Properties.Settings.Default.ResetLayout)
                {
                    UISettings.Instance.DockLayout = UISettings.Instance.DefaultDockLayout; //Ok so we have to save a new layout
                    Properties.Settings.Default.ResetLayout = false;
                }

                else
                {
                    //We could have an empty layout definition which tells us that wo don't need to restore it
                    if (string.IsNullOrEmpty(UISettings.Instance.DockLayout)) return;

                    // A saved layout that fails to apply is only logged, and the window keeps the
                    // default layout.
                    try
                    {
                        dockSite.Layout = UISettings.Instance.DockLayout;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogDebug("Could not load dock layout. Error: " + ex.Message);
                    }
                }
            });
        }

        private void AskForUserKnowledge()
        {
            if (UISettings.Instance.AskForUserKnowledge)
            {
                UISettings.Instance.AskForUserKnowledge = false;
            }
        }

        #endregion

        /// <summary>
        /// A document already in the host is ignored, so calling this twice does not add a
        /// duplicate tab. The host is made visible and its tabs refreshed, since it may have been
        /// hidden while empty.
        /// </summary>
        public void OpenDocument(BaseDocument doc)
        {
            if (dwDocumentHost.Items.Contains(doc)) return;

            dwDocumentHost.Items.Add(doc);

            dwDocumentHost.Visibility = Visibility.Visible;

            dwDocumentHost.UpdateVisibility();
            dwDocumentHost.UpdateTabVisibility();
        }

        /// <summary>
        /// The document must already sit in a dock group, for example after OpenDocument. A null
        /// parent is logged and nothing is selected.
        /// </summary>
        public void SelectDocument(BaseDocument doc)
        {
            DockWindowGroup p = doc.ParentGroup;
            if (p == null)
            {
                Logger.LogFatalError("Parent group of document is NULL!!!");
                return;
            }

            p.SelectedItem = doc;
            p.Visibility = Visibility.Visible;
            p.UpdateTabVisibility();
            p.UpdateVisibility();
        }

        public void ClearOpenDocuments()
        {
            // Removes the tabs without calling Close on the documents.
            dwDocumentHost.Items.Clear();
        }

        private void MainRibbonWindow_OnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // The mouse back button (XButton1) goes to the previous bookmark and the forward
            // button (XButton2) to the next.
            switch (mouseButtonEventArgs.ChangedButton)
            {
                case MouseButton.XButton2:
                    JumpToNextMarkerCommand.Instance.Execute(null);
                    mouseButtonEventArgs.Handled = true;
                    break;
                case MouseButton.XButton1:
                    JumpToPreviousMarkerCommand.Instance.Execute(null);
                    mouseButtonEventArgs.Handled = true;
                    break;
            }
        }

        private void MainRibbonWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The equality test means Control must be the only modifier; Ctrl+Shift+W, for
            // example, is not handled here.
            bool isCtrlDown = Keyboard.Modifiers == ModifierKeys.Control;

            //Handle exclusive key modifier inputs
            if (isCtrlDown)
            {
                // Prior and Next are PageUp and PageDown, so Ctrl+PageUp and Ctrl+PageDown move
                // through the document tabs.
                if (e.Key == Key.Prior)
                {
                    CycleDocumentsLeftCommand.Instance.Execute(null);
                    e.Handled = true;
                }
                else if (e.Key == Key.Next)
                {
                    CycleDocumentsRightCommand.Instance.Execute(null);
                    e.Handled = true;
                }
                else if (e.Key == Key.F4 || e.Key == Key.W)
                {
                    if (MainView.Workspace.CurrentDocument != null)
                    {
                        MainView.Workspace.CurrentDocument.Close();
                    }
                    e.Handled = true;
                }
                else if (e.Key == Key.C && IsCommandKey)
                {
                    IsCommandKey = false;
                    CommentSmaliSelectionCommand.Instance.Execute(true);
                    e.Handled = true;
                }
                else if (e.Key == Key.U && IsCommandKey)
                {
                    IsCommandKey = false;
                    CommentSmaliSelectionCommand.Instance.Execute(false);
                    e.Handled = true;
                }

                //Bookmarks
                else if (e.Key == Key.M)
                {
                    MarkCurrentLineCommand.Instance.Execute(null);
                    e.Handled = true;
                }
                else if (e.Key == Key.Oem4)
                {
                    JumpToPreviousMarkerCommand.Instance.Execute(null);
                    e.Handled = true;
                }
                else if (e.Key == Key.Oem6)
                {
                    JumpToNextMarkerCommand.Instance.Execute(null);
                    e.Handled = true;
                }

                // Runs after the branches above for every key held with Ctrl except Ctrl itself,
                // so Ctrl key auto-repeat does not reset the chord. Trace: Ctrl+K sets the flag.
                // Ctrl+C clears it in its branch, runs the command, then leaves it false here.
                // Ctrl+K followed by Ctrl+X just ends with false.
                if (e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl)
                {
                    IsCommandKey = e.Key == Key.K;
                }
            }
        }

        public void BringMainWindowToFront()
        {
            Activate();
        }

        private void Dialog_Closed(object sender, EventArgs e)
        {
            BringMainWindowToFront();
        }

        public void HideAllPanels()
        {
            // The layout is captured before any window changes. A second call without
            // ShowAllPanels in between overwrites it with the already-hidden layout.
            DockLayout = dockSite.Layout;
            try
            {
                foreach (var w in dockSite.GetDockWindows())
                {
                    // Only tool windows, those that can't dock as documents, are auto-hidden;
                    // document tabs stay as they are.
                    if (!w.CanDockAsDocument) w.IsAutoHide = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Error while hiding windows, exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Every dock window leaves auto-hide first. The snapshot is then applied and cleared, so a
        /// second call does not restore it again.
        /// </summary>
        public void ShowAllPanels()
        {
            try
            {
                foreach (var w in dockSite.GetDockWindows())
                {
                    w.IsAutoHide = false;
                }

                if (DockLayout != string.Empty)
                {
                    dockSite.Layout = DockLayout;
                    dockSite.UpdateLayout();
                    DockLayout = "";
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Error while showing all windows, exception: " + ex.Message);
            }
        }

        private void ShowRibbonBar()
        {
            ribbon.IsMinimized = false;
        }

        private void HideRibbonBar()
        {
            ribbon.IsMinimized = true;
        }

        public void RestoreDefaultDocking()
        {
            try
            {
                // This is the layout captured in LoadOldDockLayoutOnStartup; before that runs, it
                // is whatever the settings already held.
                dockSite.Layout = UISettings.Instance.DefaultDockLayout;
                dockSite.UpdateLayout();
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Couldn't restore docking, Error: " + ex.Message);
            }
        }

        public void OpenAllWindows()
        {
            foreach (var w in dockSite.GetDockWindows())
            {
                // As with the close loop below, windows that can dock as documents are skipped.
                if (!w.CanDockAsDocument) w.Open();
            }
        }

        public void CloseAllWindows()
        {
            foreach (var w in dockSite.GetDockWindows())
            {
                if (!w.CanDockAsDocument) w.Close();
            }
        }

        /// <summary>
        /// Entering fullscreen saves the current layout, hides the panels and minimizes the ribbon.
        /// Leaving applies the saved layout directly and empties the field, which marks fullscreen
        /// as off.
        /// </summary>
        public void ToggleFullscreenMode()
        {
            if (string.IsNullOrEmpty(PreFullscreenModeDockLayout)) //Full screen
            {
                PreFullscreenModeDockLayout = dockSite.Layout;
                HideAllPanels();
                HideRibbonBar();
            }
            else
            {
                dockSite.Layout = PreFullscreenModeDockLayout;
                ShowRibbonBar();
                PreFullscreenModeDockLayout = "";
            }
        }

        private void btnRestoreDefaultDocking_Click(object sender, RoutedEventArgs e)
        {
            RestoreDefaultDocking();
        }

        private void btnOpenAllWindows_Click(object sender, RoutedEventArgs e)
        {
            OpenAllWindows();
        }

        private void btnCloseAllWindows_Click(object sender, RoutedEventArgs e)
        {
            CloseAllWindows();
        }

        private void btnHideAllPanels_Click(object sender, RoutedEventArgs e)
        {
            HideAllPanels();
        }

        private void btnShowAllPanels_Click(object sender, RoutedEventArgs e)
        {
            ShowAllPanels();
        }

        private void btnShowPanel_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's Tag must hold a DockWindowNames value, or the cast throws.
            BringWindowToFront((DockWindowNames) ((FrameworkElement) sender).Tag);
        }

        private void btnPrintDocument_Click(object sender, RoutedEventArgs e)
        {
            if (MainView.Workspace.CurrentDocument != null)
                MainView.Workspace.CurrentDocument.PrintDocument();
        }

        private void btnPrintSelection_Click(object sender, RoutedEventArgs e)
        {
            if (MainView.Workspace.CurrentDocument != null)
                MainView.Workspace.CurrentDocument.PrintSelection();
        }

        /// <summary>
        /// Prints the method that holds the caret (the one picked in the document's method list).
        /// </summary>
        private void btnPrintSmaliMethod_Click(object sender, RoutedEventArgs e)
        {
            var document = MainView.Workspace.CurrentSmaliDocument;
            if (document != null && document.SelectedMethod != null)
                document.PrintSmaliMethod(document.SelectedMethod);
        }

        /// <summary>
        /// Maps the enum value to the dock window named in XAML; a value with no case is logged as
        /// fatal. The window is opened if hidden and slid out if auto-hidden, and its tab is then
        /// selected.
        /// </summary>
        public void BringWindowToFront(DockWindowNames name)
        {
            DockWindow w = null;

            switch (name)
            {
                case DockWindowNames.M10Structure:
                    w = dwM10Structure;
                    break;
                case DockWindowNames.Log:
                    w = dwLogs;
                    break;
                case DockWindowNames.SolutionExplorer:
                    w = dwSolutionExplorer;
                    break;
                case DockWindowNames.SearchResults:
                    w = dwSearchResults;
                    break;
                case DockWindowNames.TaskList:
                    w = dwTasks;
                    break;
                case DockWindowNames.BuildErrors:
                    w = dwBuildErrors;
                    break;
                case DockWindowNames.Registers:
                    w = dwRegisters;
                    break;
            }

            if (w == null)
            {
                Logger.LogFatalError("Can't find dock window for name: " + name);
                return;
            }

            if (!w.IsVisible)
                w.Open();

            if (w.IsAutoHide)
            {
                w.AutoHideOpen = true;
            }
            w.IsSelected = true;
        }

        private void myWindow_DragOver(object sender, DragEventArgs e)
        {
            // An empty drop list returns before Effects or Handled are set, leaving the default
            // drag behaviour.
            var drops = Utilities.DragDrop.GetDragDropFilePaths(e);
            if (!drops.Any()) return;

            bool allOk = true;
            // Checking stops at the first path that is empty, missing on disk or has an
            // unsupported extension. Copy is allowed only if every path passes.
            foreach (string drop in drops)
            {
                if (string.IsNullOrEmpty(drop))
                {
                    Logger.LogError("Drop path is empty");
                    allOk = false;
                    break;
                }
                if (!File.Exists(drop))
                {
                    Logger.LogError("Drop file does not exist: " + drop);
                    allOk = false;
                    break;
                }

                if (!CanDropFile(drop))
                {
                    Logger.LogError("Drop file has invalid extension: " + drop);
                    allOk = false;
                    break;
                }
            }

            e.Effects = allOk ? DragDropEffects.Copy : DragDropEffects.None;

            e.Handled = true;
        }

        /// <summary>
        /// Exact, case-sensitive extension match. ".img" is accepted for drops, unlike the
        /// command-line handler.
        /// </summary>
        private bool CanDropFile(string path)
        {
            string ext = Path.GetExtension(path);
            switch (ext)
            {
                case ".tensln":
                case ".apk":
                case ".jar":
                case ".img":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A single file loads a solution or creates a project. A single file with any other
        /// extension does nothing but still closes the backstage.
        /// </summary>
        private void myWindow_Drop(object sender, DragEventArgs e)
        {
            if (MainView == null) return;

            var drops = Utilities.DragDrop.GetDragDropFilePaths(e);
            if (!drops.Any()) return;

            if (drops.Count == 1) //Just one file, normal behavior (open solution or create project)
            {
                string path = drops[0];
                if (string.IsNullOrEmpty(path)) return;

                string ext = Path.GetExtension(path);
                switch (ext)
                {
                    case ".tensln":
                        MainView.Workspace.LoadSolution(path);
                        break;
                    case ".apk":
                    case ".jar":
                    case ".img":
                        CreateNewProjectCommand.Instance.Execute(path);
                        break;
                }
            }

            //Multiple files, we'll create projects for each one
            else
            {
                // Both checks always run, so a drop can log both errors. Either one stops project
                // creation, but the backstage is still closed below.
                bool allFilesAreValid = true;

                if (MainView.Workspace.Solution == null)
                {
                    Logger.LogError("No solution loaded. Can't create projects for dropped binaries. Please open or create a solution first.");
                    allFilesAreValid = false;
                }

                string firstExt = Path.GetExtension(drops[0]);
                if (drops.Any(path => Path.GetExtension(path) != firstExt))
                {
                    Logger.LogError("All files need to have the same extension!");
                    allFilesAreValid = false;
                }
                
                if (allFilesAreValid)
                {
                    Logger.Log(string.Format("Creating new projects for {0} binaries", drops.Count));

                    //Get preset for all files -> this also means all files must have the same extension
                    var preset = TenProjectPresetManager.RequestPresetFromUser(firstExt);

                    if (preset != null)
                    {
                        foreach (string path in drops)
                        {
                            string projectName = Path.GetFileNameWithoutExtension(path);

                            TenProjectViewModel project = TenProjectFactory.CreateProjectViewModelSilently(preset, projectName);

                            // A project that can't be created stops the loop, and the remaining
                            // files are not imported.
                            if (project == null) break;

                            MainView.Workspace.AddProject(project);

                            Logger.Log(string.Format("Project '{0}' created, importing file: {1}", project.ProjectName, path));

                            project.ImportFile(path);
                        }
                    }

                    //User Cancelled
                    else
                    {
                        Logger.LogDebug("User cancelled preset selection, aborting batch import");
                        // Cancelling returns before the backstage is closed and without marking
                        // the event handled.
                        return;
                    }
                }
            }

            CloseBackstage();
            e.Handled = true;
        }

        public void CloseBackstage()
        {
            // Goes through the Dispatcher so it can be called from any thread.
            Dispatcher.Invoke(() => { backstage.IsPopupOpen = false; });
        }

        private void ShowWelcomeDocument()
        {
            MainView.Workspace.OpenDocument(new WelcomeDocument(MainView));
        }

        internal void EnableDevModeColors()
        {
            // Green is applied only while the user keeps the default base color, and it is not
            // written back to the settings.
            if (UISettings.Instance.BaseColor != UISettings.Instance.DefaultBaseColor) return;

            ChangeBaseColor(Brushes.Green.Color);
        }

        internal void ChangeBaseColor(Color baseColor)
        {
            // The default color uses the plain built-in scheme; any other color is passed in as a
            // tint. Errors in either path are caught, so a failed change keeps the current look.
            if (baseColor == UISettings.Instance.DefaultBaseColor) //Will be default
            {
                try
                {
                    Dispatcher.Invoke(() =>
                    {
                        ribbon.ChangeColorScheme(eRibbonVisualStyle.VistaGlass);
                        dockSite.ChangeColorScheme(eDockVisualStyle.VistaGlass);
                    });
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    Dispatcher.Invoke(() =>
                    {
                        ribbon.ChangeColorScheme(eRibbonVisualStyle.VistaGlass, baseColor);
                        dockSite.ChangeColorScheme(eDockVisualStyle.VistaGlass, baseColor);
                    });
                }
                catch
                {
                }
            }
        }
        public void BringToFront()
        {
            // Minimizing and then restoring brings the window back before it is activated; a
            // maximized window ends up in Normal state.
            WindowState = WindowState.Minimized;
            WindowState = WindowState.Normal;
            Activate();
        }

        private void myWindow_Closing(object sender, CancelEventArgs e)
        {
            // The view model can cancel the close, in which case nothing below is saved.
            if (!MainView.AppClosing())
            {
                e.Cancel = true;
                return;
            }

            TenProjectPresetManager.SavePresets();
            VTSIPC.CloseServer();
            UACHelperIPCClient.KillServer();

            // In fullscreen the layout from before fullscreen is saved, so the next start does not
            // open with hidden panels.
            UISettings.Instance.DockLayout = string.IsNullOrEmpty(PreFullscreenModeDockLayout) ? dockSite.Layout : PreFullscreenModeDockLayout;
            UISettings.Instance.Save();

            // There is a 100 ms pause between recording the uptime and closing the satisfaction
            // log file.
            SatisfactionLogger.TrackUptime(Uptime);
            Thread.Sleep(100);
            SatisfactionLogger.CloseLogFile();
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Close goes through myWindow_Closing, so the view model can still veto it.
            Close();
        }

        private void myWindow_Closed(object sender, EventArgs e)
        {
            // Exit(0) ends the whole process, including any upload task or pending timeouts
            // started at startup.
            Environment.Exit(0);
        }
    }
}
