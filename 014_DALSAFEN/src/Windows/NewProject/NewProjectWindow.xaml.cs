/*
 * Runs a wizard window that gathers what a new project needs: an imported binary file, a solution
 * folder and name, a project name and type, and signing, tool and smali options. Choosing a binary
 * narrows a fixed list of project types to those whose file extension matches, selects the first
 * one and reloads the presets stored for that type; a type selection also hides the tab panes that
 * type does not list. On load the import dialog runs before defaults are applied, so the last used
 * preset is restored only if its type is still allowed. Finishing and cancelling both save the
 * current options as the last used preset before closing, and the caller then reads WizardFinished
 * and the path properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppSettings;
using DevComponents.WpfEditors;
using LogFramework;
using Microsoft.Win32;
using Utilities;
using DALSAFEN.Logic.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject;
using DALSAFEN.Logic.TenSolution.TenProject.Presets;
using DALSAFEN.Properties;
using DALSAFEN.Windows.ImportBinaryFile;
using DALSAFEN.Windows.MainWindow.ViewModel;
using DALSAFEN.Windows.Misc;

namespace DALSAFEN.Windows.NewProject
{
    /// <summary>
    /// Interaktionslogik für NewProjectWindow.xaml
    /// </summary>
    public partial class NewProjectWindow : Window, INotifyPropertyChanged
    {
        #region Public Properties

        /// <summary>
        /// Computed only in PathParametersChanged, as folder, then solution name, then the solution
        /// name plus ".tensln"; it keeps its old value while SolutionFolder or SolutionName is
        /// null.
        /// </summary>
        public string SolutionPath { get; private set; }

        /// <summary>
        /// Set by PathParametersChanged to folder, solution name and project name combined, or to
        /// an empty string while ProjectName is empty.
        /// </summary>
        public string ProjectFolder { get; private set; }

        /// <summary>
        /// Like SolutionName and SolutionFolder, every assignment recomputes SolutionPath,
        /// ProjectFolder and CanCloseAndCreateProject, so the three stay in step with whatever the
        /// user types.
        /// </summary>
        public string ProjectName
        {
            get { return _ProjectName; }
            set
            {
                _ProjectName = value;
                OnPropertyChanged("ProjectName");
                PathParametersChanged();
            }
        }

        public string SolutionName
        {
            get { return _SolutionName; }
            set
            {
                _SolutionName = value;
                OnPropertyChanged("SolutionName");
                PathParametersChanged();
            }
        }

        public string SolutionFolder
        {
            get { return _SolutionFolder; }
            set
            {
                _SolutionFolder = value;
                OnPropertyChanged("SolutionFolder");
                PathParametersChanged();
            }
        }

        public ApkToolType ApkToolType
        {
            get { return _ApkToolType; }
            set
            {
                _ApkToolType = value;
                OnPropertyChanged("ApkToolType");
            }
        }

        public string CustomApkToolVersion
        {
            get { return _CustomApkToolVersion; }
            set
            {
                _CustomApkToolVersion = value;
                OnPropertyChanged("CustomApkToolVersion");
            }
        }

        public bool DecompileResources
        {
            get { return _DecompileResources; }
            set
            {
                _DecompileResources = value;
                OnPropertyChanged("DecompileResources");
            }
        }

        public bool UseDedicatedAapt
        {
            get { return _UseDedicatedAapt; }
            set
            {
                _UseDedicatedAapt = value;
                OnPropertyChanged("UseDedicatedAapt");
            }
        }

        public bool CreateJavaCode
        {
            get { return _CreateJavaCode; }
            set
            {
                _CreateJavaCode = value;
                OnPropertyChanged("CreateJavaCode");
            }
        }

        /// <summary>
        /// The setter first recomputes the paths, then re-filters project types and presets; the
        /// re-filter replaces SelectedProjectType, which runs PathParametersChanged a second time.
        /// </summary>
        public string BinaryPath
        {
            get { return _BinaryPath; }
            set
            {
                _BinaryPath = value;
                OnPropertyChanged("BinaryPath");
                PathParametersChanged();
                BinaryPathUpdated();
            }
        }

        public string FrameworkTag
        {
            get { return _FrameworkTag; }
            set
            {
                _FrameworkTag = value;
                OnPropertyChanged("FrameworkTag");
            }
        }

        public bool UseM10Tools
        {
            get { return _UseM10Tools; }
            set
            {
                _UseM10Tools = value;
                OnPropertyChanged("UseM10Tools");
            }
        }

        /// <summary>
        /// Needed when we are asking for a solution name that may not have been set, since the value should be determined by the project
        /// </summary>
        public bool CanCloseAndCreateProject
        {
            // Only PathParametersChanged sets this to true, when SolutionName, SolutionFolder and
            // ProjectName are all non-empty; the preset double-click uses it to decide whether it
            // may finish the wizard.
            get { return _CanCloseAndCreateProject; }
            set
            {
                _CanCloseAndCreateProject = value;
                OnPropertyChanged("CanCloseAndCreateProject");
            }
        }

        public bool UseSign
        {
            get { return _UseSign; }
            set
            {
                _UseSign = value;
                OnPropertyChanged("UseSign");
            }
        }

        public TenProjectSignType SignType
        {
            get { return _SignType; }
            set
            {
                _SignType = value;
                OnPropertyChanged("SignType");
            }
        }

        public string CustomSignKey
        {
            get { return _CustomSignKey; }
            set
            {
                _CustomSignKey = value;
                OnPropertyChanged("CustomSignKey");
            }
        }

        public string CustomSignCert
        {
            get { return _CustomSignCert; }
            set
            {
                _CustomSignCert = value;
                OnPropertyChanged("CustomSignCert");
            }
        }

        public bool UseZipalign
        {
            get { return _UseZipalign; }
            set
            {
                _UseZipalign = value;
                OnPropertyChanged("UseZipalign");
            }
        }

        public APILevel APILevel
        {
            get { return _APILevel; }
            set
            {
                _APILevel = value;
                OnPropertyChanged("APILevel");
            }
        }

        public bool UseSmaliDebugOutput
        {
            get { return _UseSmaliDebugOutput; }
            set
            {
                _UseSmaliDebugOutput = value;
                OnPropertyChanged("UseSmaliDebugOutput");
            }
        }

        public ThreadSafeObservableCollection<TenProjectDescription> AllowedProjectTypes
        {
            get { return _AllowedProjectTypes; }
            set
            {
                _AllowedProjectTypes = value;
                OnPropertyChanged("AllowedProjectTypes");
            }
        }

        /// <summary>
        /// Assigning a type recomputes the paths only; pane visibility and the preset list are
        /// refreshed separately through FilterVisiblePanes and FilterPresets.
        /// </summary>
        public TenProjectDescription SelectedProjectType
        {
            get { return _SelectedProjectType; }
            set
            {
                _SelectedProjectType = value;
                OnPropertyChanged("SelectedProjectType");
                PathParametersChanged();
            }
        }

        public ThreadSafeObservableCollection<TenProjectPresetViewModel> AllowedPresets
        {
            get { return _AllowedPresets; }
            set
            {
                _AllowedPresets = value;
                OnPropertyChanged("AllowedPresets");
            }
        }

        /// <summary>
        /// Points at an entry of AllowedPresets; the apply, delete and double-click handlers do
        /// nothing while it is null.
        /// </summary>
        public TenProjectPresetViewModel SelectedPreset
        {
            get { return _SelectedPreset; }
            set
            {
                _SelectedPreset = value;
                OnPropertyChanged("SelectedPreset");
            }
        }


        /// <summary>
        /// If we are creating a new solution right after closing the window, or if we are only creating a project
        /// UNUSED
        /// </summary>
        public bool CreateNewSolution { get; private set; }

        /// <summary>
        /// Did the user complete the wizard, or did he cancelled it
        /// </summary>
        public bool WizardFinished { get; private set; }

        #endregion
        #region Private Attributes

        /// <summary>
        /// Indicates what tool should be used to edit the Apk
        /// </summary>
        private ApkToolType _ApkToolType;

        /// <summary>
        /// Backing fields for the bound properties above; each setter writes its field and then
        /// raises PropertyChanged with the matching name.
        /// </summary>
        private bool _CanCloseAndCreateProject;
        private string _CustomApkToolVersion;
        private string _CustomSignCert;
        private string _CustomSignKey;

        /// <summary>
        /// Indicates if Apktool should decompile resources or not (zerotoleranceprojects can't do this)
        /// </summary>
        private bool _DecompileResources;

        private string _FrameworkTag;
        private bool _CreateJavaCode;

        /// <summary>
        /// The path to the imported file (could be an Apk or a Framework or even an m10 file)
        /// </summary>
        private string _BinaryPath;

        /// <summary>
        /// ProjectName == FileSystemName (no spaces)
        /// </summary>
        private string _ProjectName;

        /// <summary>
        /// What type of certificate should be used
        /// </summary>
        private TenProjectSignType _SignType;

        private APILevel _APILevel;

        private bool _UseSmaliDebugOutput;

        private string _SolutionFolder;
        private string _SolutionName;
        private bool _UseDedicatedAapt;
        private bool _UseM10Tools;
        private bool _UseSign;
        private bool _UseZipalign;

        /// <summary>
        /// List of project descriptions allowed to create (based on imported file's type)
        /// </summary>
        private ThreadSafeObservableCollection<TenProjectDescription> _AllowedProjectTypes;

        /// <summary>
        /// Null whenever AllowedProjectTypes is empty, for example after importing a file whose
        /// extension no type accepts.
        /// </summary>
        private TenProjectDescription _SelectedProjectType;

        private ThreadSafeObservableCollection<TenProjectPresetViewModel> _AllowedPresets;

        private TenProjectPresetViewModel _SelectedPreset;

        /// <summary>
        /// List of all possible project types, to filter it whenever a binary path was selected
        /// </summary>
        private readonly List<TenProjectDescription> PossibleProjectTypes;


        /// <summary>
        /// true, if we need to ask for a binary, false if it was already set
        /// </summary>
        private bool NeedToRequestABinary;



        #endregion

        /// <summary>
        /// Parameterless constructor for the designer to work properly
        /// </summary>
        public NewProjectWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="createNewSolution"></param>
        public NewProjectWindow(bool createNewSolution)
        {
            // The collections are created before InitializeComponent so bindings made from the
            // XAML find non-null lists, and PossibleProjectTypes must be filled by
            // BuildProjectTypeList before FilterProjectTypes copies from it.
            PossibleProjectTypes = new List<TenProjectDescription>();
            AllowedProjectTypes = new ThreadSafeObservableCollection<TenProjectDescription>();
            AllowedPresets = new ThreadSafeObservableCollection<TenProjectPresetViewModel>();
            CreateNewSolution = createNewSolution;
            InitializeComponent();
            // NeedToRequestABinary starts true so the Loaded handler opens the import dialog
            // unless PreSetValuesFromBinary was called before the window was shown.
            WizardFinished = false;
            CanCloseAndCreateProject = false;
            NeedToRequestABinary = true;
            BuildProjectTypeList();
            FilterProjectTypes();
        }



        /// <summary>
        /// Build possible project type descriptions, ie: the title, description and list of visible panes for that type
        /// </summary>
        private void BuildProjectTypeList()
        {
            // The order of this list matters: FilterProjectTypes selects the first allowed entry,
            // so an ".apk" file defaults to Apk-Project ahead of M10-Project. Each pane name must
            // equal the Name of a tab item, because FilterVisiblePanes matches on those names.
            PossibleProjectTypes.Clear();
            PossibleProjectTypes.AddRange(new List<TenProjectDescription>
            {
                new TenProjectDescription(TenProjectType.Apk, "Apk-Project", DALSAFEN.Properties.Resources.ApkProjectDescription, ".apk", new List<string>
                {
                    "projectPane", "presetsPane", "apktoolPane", "smaliPane", "m10Pane", "buildPane"
                }),

                new TenProjectDescription(TenProjectType.Framework, "Jar-Project", DALSAFEN.Properties.Resources.FrameworkProjectDescription, ".jar", new List<string>
                {
                    "projectPane", "presetsPane", "smaliPane", "buildPane"
                }),

                new TenProjectDescription(TenProjectType.M10, "M10-Project", DALSAFEN.Properties.Resources.M10ProjectDescription, ".apk", new List<string>
                {
                    "projectPane", "presetsPane", "buildPane"
                }),

                new TenProjectDescription(TenProjectType.Boot, "Boot-Project", DALSAFEN.Properties.Resources.BootProjectDescription, ".img", new List<string>
                {
                    "projectPane", "presetsPane"
                }),
            });
        }


        /// <summary>
        /// Called once after the import dialog; the solution folder is always set here, but the
        /// option defaults below run only when no last used preset can be applied.
        /// </summary>
        private void LoadDefaultValues()
        {
            //Projects folder
            string baseProjectsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Virtuous Ten Studio", "Projects");
            // A custom project path is used only if the directory exists at that moment; otherwise
            // the folder under the user's Documents directory is used, whether or not it exists
            // yet.
            SolutionFolder = Directory.Exists(PathSettings.Instance.CustomProjectPath) ? PathSettings.Instance.CustomProjectPath : baseProjectsPath;

            var lastPreset = TenProjectPresetManager.GetLastUsedPreset();
            // A successful preset load returns early, so none of the hard-coded defaults below
            // overwrite the restored options.
            if (LoadSettingsFromPreset(lastPreset))
            {
                return;
            }

            //certs
            SignType = TenProjectSignType.TestKeys;
            UseSign = true;
            UseZipalign = true;
            DecompileResources = true;
            UseM10Tools = false;

            //apk-tool
            ApkToolType = ApkToolType.UseNewest;
            UseDedicatedAapt = true;

            //smali
            APILevel = APILevel.IceCreamSandwichMR1;   //The 2.3.7 build.prop has 10, but still uses the "v14" resources for v5+ images
            UseSmaliDebugOutput = true;
            CreateJavaCode = false;            
        }

        /// <summary>
        /// Applies a stored preset to the bound properties and returns whether it did; options the
        /// preset's type does not store keep their current values.
        /// </summary>
        private bool LoadSettingsFromPreset(TenProjectPresetViewModel preset)
        {
            if (preset == null)
                return false;

            //find the proper project type description
            TenProjectDescription desc = AllowedProjectTypes.FirstOrDefault(pt => pt.ProjectType == preset.ProjectType);
            // Presets are looked up only among AllowedProjectTypes, so after importing a ".jar"
            // only Framework presets can load and an Apk preset returns false here.
            if(desc == null)
            {
                Logger.LogDebug("Allowed project types don't match preset project type, can't load preset settings.", "");
                return false;
            }

            SelectedProjectType = desc;

            //load settings
            XmlSettingsObject xso = preset.Settings;

            //common settings
            UseZipalign = xso.GetSettingBool("usezipalign", false);
            UseSign = xso.GetSettingBool("usesign", true);
            SignType = xso.GetSettingEnum<TenProjectSignType>("signtype", TenProjectSignType.TestKeys);
            CustomSignCert = xso.GetSettingString("signcert");
            CustomSignKey = xso.GetSettingString("signkey");
            APILevel = xso.GetSettingEnum<APILevel>("apilevel", DALSAFEN.Logic.TenSolution.TenProject.APILevel.IceCreamSandwichMR1);
            UseSmaliDebugOutput = xso.GetSettingBool("usesmalidebug", true);

            // Apk presets carry the full tool and resource options, Framework presets only the
            // Java source flag, and M10 and Boot presets add nothing beyond the common options;
            // any other type value throws.
            switch(preset.ProjectType)
            {
                case TenProjectType.Apk:
                    UseM10Tools = xso.GetSettingBool("usem10tools", false);
                    ApkToolType = xso.GetSettingEnum("apktooltype", ApkToolType.UseNewest);
                    CustomApkToolVersion = xso.GetSettingString("customapktoolversion");
                    FrameworkTag = xso.GetSettingString("frameworktag");
                    UseDedicatedAapt = xso.GetSettingBool("dedicatedaapt", false);
                    DecompileResources = xso.GetSettingBool("decompileresources", false);
                    CreateJavaCode = xso.GetSettingBool("generatejavasource", false);
                    break;
                case TenProjectType.Framework:
                    CreateJavaCode = xso.GetSettingBool("generatejavasource", false);
                    break;
                case TenProjectType.M10:
                case TenProjectType.Boot:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return true;
        }

        /// <summary>
        /// After the window has been called
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewProjectWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The import must come first: it sets BinaryPath, which filters AllowedProjectTypes,
            // and LoadDefaultValues can restore the last preset only if its type is in that
            // filtered list.
            ShowImportDialog();
            LoadDefaultValues();
        }

        /// <summary>
        /// Set ProjectName and BinaryPath, and change NeedToRequestABinary to false
        /// </summary>
        /// <param name="binaryPath"></param>
        public void PreSetValuesFromBinary(string binaryPath)
        {
            // Setting BinaryPath here already filters the project types and presets; clearing the
            // flag afterwards makes ShowImportDialog return at once, both on load and from the
            // import button.
            BinaryPath = binaryPath;
            ProjectName = Path.GetFileNameWithoutExtension(binaryPath);
            NeedToRequestABinary = false;
        }

        private void ShowImportDialog()
        {
            if (!NeedToRequestABinary)
                return;

            string newPath;
            // Accepts any file type with no restrictions, starting from the recent imports
            // location; a cancelled dialog leaves the path, name and type unchanged.
            bool result = ImportFileDialog.ImportFile(ImportFileType.Any, ImportFileRestrictions.None, RecentPaths.Imports, out newPath);

            if (!result)
                return;

            // Captured before BinaryPath is set, because that assignment re-filters the types and
            // replaces SelectedProjectType.
            var oldType = SelectedProjectType;

            //set the new Path
            BinaryPath = newPath;

            // The project name is replaced by the file name without extension when it is empty,
            // when the previously selected type is not allowed for the new file, or when the UI
            // setting forces it. Example: importing "C:\in\Settings.apk" with an empty name gives
            // ProjectName "Settings".
            if (string.IsNullOrEmpty(ProjectName) || !AllowedProjectTypes.Contains(oldType) || UISettings.Instance.AlwaysResetProjectNameWhenChangingBinaryPathInNewProjectWindow)
                ProjectName = Path.GetFileNameWithoutExtension(newPath);
        }

        #region Button Callbacks

        /// <summary>
        /// Finish the wizard
        /// </summary>
        private void Finish()
        {
            // WizardFinished is set before closing so the caller can tell a finished wizard from a
            // cancelled one after the window returns.
            WizardFinished = true;
            SaveDefaultValues();
            Close();
        }

        /// <summary>
        /// Cancel the wizard
        /// </summary>
        private void Cancel()
        {
            // Cancelling also records the current options as the last used preset, so the next
            // wizard opens with them.
            WizardFinished = false;
            SaveDefaultValues();
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Finish();
        }


        /// <summary>
        /// Builds a preset named "Last used settings" from the current options and hands it to the
        /// preset manager; when no project type is selected the preset passed on is null.
        /// </summary>
        private void SaveDefaultValues()
        {
            TenProjectPresetViewModel preset = SaveCurrentSettingsToPreset("Last used settings");
            TenProjectPresetManager.SetLastUsedPreset(preset);
        }

        /// <summary>
        /// Returns null and logs an error when no type is selected, because the stored keys depend
        /// on the type.
        /// </summary>
        private TenProjectPresetViewModel SaveCurrentSettingsToPreset(string name)
        {
            if(SelectedProjectType == null)
            {
                Logger.LogError("No project type selected, can't save settings to preset!", "");
                return null;
            }

            //apply all default settings depending on project type
            XmlSettingsObject xso = new XmlSettingsObject();
            
            //certificate settings
            xso.AddSetting("usezipalign", UseZipalign);
            xso.AddSetting("usesign", UseSign);
            xso.AddSetting("signtype", SignType);
            xso.AddSetting("signcert", CustomSignCert);
            xso.AddSetting("signkey", CustomSignKey);
            xso.AddSetting("apilevel", APILevel);
            xso.AddSetting("usesmalidebug", UseSmaliDebugOutput);

            //if we add more common settings, we also have to edit LoadSettingsFromPreset()

            switch (SelectedProjectType.ProjectType)
            {
                case TenProjectType.Apk:
                    xso.AddSetting("apktooltype", ApkToolType);
                    xso.AddSetting("customapktoolversion", CustomApkToolVersion);
                    xso.AddSetting("dedicatedaapt", UseDedicatedAapt);
                    xso.AddSetting("frameworktag", FrameworkTag);
                    xso.AddSetting("usem10tools", UseM10Tools);
                    xso.AddSetting("decompileresources", DecompileResources);
                    xso.AddSetting("generatejavasource", CreateJavaCode);

                    xso.AddSetting("pushpath", "/system/app/");
                    xso.AddSetting("useadbinstall", false);
                    xso.AddSetting("useoptipng", false);
                    xso.AddSetting("isdebugtarget", false);
                    xso.AddSetting("additionalsmaliargs", ExternalSettings.Instance.DefaultAdditionalSmaliArgs);
                    xso.AddSetting("additionalbaksmaliargs", ExternalSettings.Instance.DefaultAdditionalBaksmaliArgs);
                    xso.AddSetting("additionalapktooldecompileargs", ExternalSettings.Instance.DefaultAdditionalApktoolDecompileArgs);
                    xso.AddSetting("additionalapktoolcompileargs", ExternalSettings.Instance.DefaultAdditionalApktoolCompileArgs);

                    break;

                case TenProjectType.Framework:
                    xso.AddSetting("generatejavasource", CreateJavaCode);

                    xso.AddSetting("pushpath", "/system/framework/");
                    xso.AddSetting("additionalsmaliargs", ExternalSettings.Instance.DefaultAdditionalSmaliArgs);
                    xso.AddSetting("additionalbaksmaliargs", ExternalSettings.Instance.DefaultAdditionalBaksmaliArgs);
                    break;

                case TenProjectType.M10:
                    xso.AddSetting("pushpath", "/system/app/");
                    break;

                case TenProjectType.Boot:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            //create a selectable preset with favourite name
            return new TenProjectPresetViewModel(name, SelectedProjectType.ProjectType, xso);
        }

        #endregion

        #region Private Helper Methods

        //Called whenever some value involved with path calculation is changed
        private void PathParametersChanged()
        {
            // Both parts must be non-null before Path.Combine is called. Example: folder "C:\Sol",
            // solution "Demo", project "App" gives SolutionPath "C:\Sol\Demo\Demo.tensln" and
            // ProjectFolder "C:\Sol\Demo\App".
            if (SolutionFolder != null && SolutionName != null)
            {
                SolutionPath = Path.Combine(SolutionFolder, SolutionName, SolutionName + ".tensln");
                ProjectFolder = (!string.IsNullOrEmpty(ProjectName)) ? Path.Combine(SolutionFolder, SolutionName, ProjectName) : "";
            }
            // Empty strings block closing as well as nulls, so all three inputs must hold text
            // before the wizard can be finished through the double-click shortcut.
            CanCloseAndCreateProject = (!(string.IsNullOrEmpty(SolutionName) || string.IsNullOrEmpty(SolutionFolder) || string.IsNullOrEmpty(ProjectName)));
        }

        /// <summary>
        /// Shows only the tab items whose Name appears in the selected type's VisiblePanes, and
        /// shows every tab when no type is selected. Example: Boot-Project leaves only projectPane
        /// and presetsPane visible. Every item in TabControl must be a SuperTabItem, or the cast
        /// throws.
        /// </summary>
        private void FilterVisiblePanes()
        {
            if (SelectedProjectType != null)
            {
                var visiblePanes = SelectedProjectType.VisiblePanes;

                foreach (var t in TabControl.Items)
                {
                    //pane visibilitu is defined by its name
                    var pane = (SuperTabItem) t;
                    pane.Visibility = visiblePanes.Contains(pane.Name) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            else
            {
                foreach (var t in TabControl.Items)
                {
                    //pane visibilitu is defined by its name
                    var pane = (SuperTabItem) t;
                    pane.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Rebuilds AllowedProjectTypes from PossibleProjectTypes and selects its first entry, or
        /// null if it ends up empty.
        /// </summary>
        private void FilterProjectTypes()
        {
            AllowedProjectTypes.Clear();

            // Without a path, or when the file does not exist, all four types are offered.
            if (!String.IsNullOrEmpty(BinaryPath) && File.Exists(BinaryPath))
            {
                var binaryExtension = Path.GetExtension(BinaryPath);

                //only add project types with compatible file extensions
                foreach (var possibleType in PossibleProjectTypes.Where(possibleType => !(possibleType.AllowedExtension != binaryExtension)))
                {
                    AllowedProjectTypes.Add(possibleType);
                }
            }
            else
            {
                foreach (var tenProjectDescription in PossibleProjectTypes)
                {
                    AllowedProjectTypes.Add(tenProjectDescription);
                }
            }

            SelectedProjectType = AllowedProjectTypes.FirstOrDefault();
        }

        /// <summary>
        /// Lists the presets from TenProjectPresetManager that belong to the selected project type;
        /// with no type selected the list stays empty.
        /// </summary>
        private void FilterPresets()
        {
            AllowedPresets.Clear();
            if (SelectedProjectType == null)
                return;
            foreach(var p in TenProjectPresetManager.Presets)
            {
                if (SelectedProjectType.ProjectType == p.ProjectType)
                {
                    AllowedPresets.Add(p);
                }
            }
        }

        /// <summary>
        /// Types are filtered before presets because FilterPresets reads the SelectedProjectType
        /// that FilterProjectTypes has just chosen.
        /// </summary>
        private void BinaryPathUpdated()
        {
            FilterProjectTypes();
            FilterPresets();
        }
        #endregion

        #region Listbox stuff

        /// <summary>
        /// FilterVisiblePanes is called only from here, so pane visibility follows the list box
        /// selection rather than every assignment of SelectedProjectType.
        /// </summary>
        private void projectListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterVisiblePanes();
            FilterPresets();
        }

        #endregion
        #region Browse Button Callbacks

        private void btnSelectSolutionFolder_Click(object sender, RoutedEventArgs e)
        {
            // The solution browser both starts from and updates the recent "Solutions" entry, and
            // it stores the chosen folder itself.
            string recentlyUsedPath = MainViewModel.Instance.Paths.GetRecentlyUsedPath(RecentPaths.Solutions);
            ShowDialogResult res = FileSystem.ShowFolderBrowserDialog("", recentlyUsedPath);

            if (res.Result)
            {
                SolutionFolder = res.Path;
                MainViewModel.Instance.Paths.SetRecentlyUsedPath(RecentPaths.Solutions, SolutionFolder);
            }
        }

        private void btnImportPath_Click(object sender, RoutedEventArgs e)
        {
            ShowImportDialog();
        }

        /// <summary>
        /// Key and certificate pickers share the recent "SignApk" entry and store the directory of
        /// the chosen file, so each picker opens where the last signing file was picked.
        /// </summary>
        private void btnOwnKey_Click(object sender, RoutedEventArgs e)
        {
            string recentlyUsedPath = MainViewModel.Instance.Paths.GetRecentlyUsedPath(RecentPaths.SignApk);
            ShowDialogResult res = FileSystem.ShowOpenFileDialog("*.pk8", "Key files", "", recentlyUsedPath, false);
            if (res.Result)
            {
                CustomSignKey = res.Path;
                MainViewModel.Instance.Paths.SetRecentlyUsedPath(RecentPaths.SignApk, Path.GetDirectoryName(res.Path));
            }
        }

        private void btnOwnCert_Click(object sender, RoutedEventArgs e)
        {
            string recentlyUsedPath = MainViewModel.Instance.Paths.GetRecentlyUsedPath(RecentPaths.SignApk);
            ShowDialogResult res = FileSystem.ShowOpenFileDialog("*.pem", "Certificate files", "", recentlyUsedPath, false);
            if (res.Result)
            {
                CustomSignCert = res.Path;
                MainViewModel.Instance.Paths.SetRecentlyUsedPath(RecentPaths.SignApk, Path.GetDirectoryName(res.Path));
            }
        }

        #endregion
        #region Windows 7 Glass Stuff

        //http://msdn.microsoft.com/en-us/library/aa969773.aspx
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // A Thickness of -1 on every side asks for the glass frame to extend across the whole
            // client area rather than a border of fixed width.
            GlassHelper.ExtendGlassFrame(this, new Thickness(-1));
        }
        #endregion
        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// Property Changed Event Handler for Data Binding
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Channel for notifying views of changes
        /// </summary>
        /// <param name="name"></param>
        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            // The handler is copied to a local first so a subscriber that detaches between the
            // null check and the call cannot leave a null delegate to invoke.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        /// <summary>
        /// The listed presets already match the selected type, so loading one keeps that type and
        /// overwrites only the options the preset stores.
        /// </summary>
        private void btnApplyPreset_Click(object sender, RoutedEventArgs e)
        {
            if(SelectedPreset != null)
            {
                LoadSettingsFromPreset(SelectedPreset);
            }
        }

        private void btnCreatePreset_Click(object sender, RoutedEventArgs e)
        {
            //Ask the user for a name.
            string name = DALSAFEN.Windows.Misc.InputBoxWindow.RequestInput("Please enter a name for the preset.", "");
            // Null when the user cancelled the prompt.
            if (name == null) return;
            // Saving returns null when no project type is selected, and then nothing is added to
            // the manager.
            var preset = SaveCurrentSettingsToPreset(name);
            if (preset == null) return;
            TenProjectPresetManager.AddPreset(preset);
            // Reloads the list so the new preset appears without reopening the window.
            FilterPresets();
        }

        private void btnDeletePreset_Click(object sender, RoutedEventArgs e)
        {
            if(SelectedPreset != null)
            {
                TenProjectPresetManager.DeletePreset(SelectedPreset);
                // The list is rebuilt so the deleted preset disappears; the binding then
                // determines what SelectedPreset points to afterwards.
                FilterPresets();
            }
        }

        /// <summary>
        /// Double-clicking a preset applies it and, if all three path inputs are filled, finishes
        /// the wizard in the same step.
        /// </summary>
        private void lblPresetItem_OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SelectedPreset == null)
                return;

            LoadSettingsFromPreset(SelectedPreset);

            // The result of LoadSettingsFromPreset is not checked here; whether the wizard closes
            // depends only on CanCloseAndCreateProject.
            if (CanCloseAndCreateProject)
                Finish();
        }
    }
}
