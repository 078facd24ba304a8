using System.Reflection;
using AppSettings;
using DALSAFEN.Logic.Base;
using DALSAFEN.Windows.Debugger;

namespace DALSAFEN.Windows.MainWindow.ViewModel
{
    /// <summary>
    /// Root view model of the main window, created as the window's resource "mainViewKey". It
    /// creates and loads the workspace, paths, log, recent files and debugger models and saves
    /// them when the application closes.
    /// </summary>
    public class MainViewModel : BaseINCPViewModel
    {
        #region Properties

        public static MainViewModel Instance { get; private set; }

        public WorkspaceViewModel Workspace { get; private set; }
        public PathViewModel Paths { get; private set; }
        public LogViewModel Logs { get; private set; }
        public RecentFilesViewModel RecentFiles { get; private set; }
        public DebugViewModel Debug { get; private set; }

        /// <summary>
        /// Folder of the executable; External\ and Resources\ are looked up beside it.
        /// </summary>
        public string MainDirectory { get; set; }

        public MainRibbonWindow Parent { get; set; }

        #endregion

        #region Constructor

        public MainViewModel()
        {
            Instance = this;

            Workspace = new WorkspaceViewModel(this);
            Paths = new PathViewModel(this);
            Logs = new LogViewModel(this);
            RecentFiles = new RecentFilesViewModel(this);
            Debug = new DebugViewModel(this);

            Logs.Initialize();
            Workspace.Initialize();
            Paths.Initialize();
            RecentFiles.Initialize();
        }

        #endregion

        public void SetWindowTitle()
        {
            if (Parent == null)
                return;

            AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();
            Parent.Title = assembly.Name + " " + assembly.Version;
        }

        /// <summary>
        /// False when the user cancels closing over unsaved documents; otherwise the solution and
        /// all settings are written to disk.
        /// </summary>
        public bool AppClosing()
        {
            if (!Workspace.CheckForUnsavedDocuments())
                return false;

            Workspace.SaveSettings();
            Paths.SaveSettings();
            RecentFiles.SaveSettings();
            SettingsManager.WriteAllSettingsToDisk();
            return true;
        }

        public override void DisposeObject()
        {
        }
    }
}
