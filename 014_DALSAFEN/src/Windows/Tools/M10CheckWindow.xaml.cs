/*
 * Checks the m10 files packed inside every .apk under a chosen folder by running
 * M10Transformer.Test on each one and reporting how many fail. The properties raise
 * PropertyChanged so the window's bindings show the text logs, the progress and the options.
 * Browse_Click fills M10Path, and Start_Click unpacks all apks into a fresh temp folder, then
 * tests each m10 file found there on its own task while a shared lock guards the error count, the
 * logs and the progress. Initialize must be called to give the fields their starting values,
 * because the constructor only loads the XAML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using M10Framework;
using System.ComponentModel;
using DALSAFEN.Windows.MainWindow.ViewModel;
using System.IO;
using Ionic.Zip;

namespace DALSAFEN.Windows.Tools
{
    /// <summary>
    /// Interaction logic for M10CheckWindow.xaml
    /// </summary>
    public partial class M10CheckWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the bound properties; each setter below raises PropertyChanged with
        /// the property's own name so the view refreshes.
        /// </summary>
        private string _OutputText;
        private string _ErrorText;
        private string _M10Path;
        private float _Progress;
        private M10TestLevel _TestLevel;
        private bool _SaveEncodedFiles;

        public string OutputText
        {
            get { return _OutputText; }
            private set
            {
                _OutputText = value;
                PropertyChange("OutputText");
            }
        }
        public string ErrorText
        {
            get { return _ErrorText; }
            private set
            {
                _ErrorText = value;
                PropertyChange("ErrorText");
            }
        }
        public string M10Path
        {
            get { return _M10Path; }
            set
            {
                _M10Path = value;
                PropertyChange("M10Path");
            }
        }
        public float Progress
        {
            get { return _Progress; }
            set
            {
                _Progress = value;
                PropertyChange("Progress");
            }
        }
        public M10TestLevel TestLevel
        {
            get { return _TestLevel; }
            set
            {
                _TestLevel = value;
                PropertyChange("TestLevel");
            }
        }
        public bool SaveEncodedFiles
        {
            get { return _SaveEncodedFiles; }
            set
            {
                _SaveEncodedFiles = value;
                PropertyChange("SaveEncodedFiles");
            }
        }

        public M10CheckWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Clears both logs, the progress and the path, and turns SaveEncodedFiles on; TestLevel
        /// keeps whatever value it already has.
        /// </summary>
        public void Initialize()
        {
            OutputText = "";
            ErrorText = "";
            Progress = 0;
            M10Path = "";
            SaveEncodedFiles = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name only when a handler is attached; the name must
        /// match the property name the bindings use.
        /// </summary>
        void PropertyChange(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            // M10Path changes only when the dialog reports a confirmed choice, so cancelling keeps
            // the old path.
            var result = Utilities.FileSystem.ShowFolderBrowserDialog("Choose m10 path", "");
            if (result.Result)
            {
                M10Path = result.Path;
            }
        }

        private async void Start_Click(object sender, RoutedEventArgs e)
        {
            // The Xml level only triggers a warning; the run goes on once it is dismissed.
            if (TestLevel == M10TestLevel.Xml)
            {
                MessageBox.Show("Due to float encoding the the encoded xml will NEVER be the same as the original m10 file.\r\n" +
                    "(This does not apply to 'Raw' and 'High' level tests)\r\n" +
                    "However, this is not a problem, but the test can't decide properly if an encoded file is completely valid or not.\r\n" +
                    "That's why a heuristical test is used. The number of errors found must not pass a limit which depends on the file size.\r\n" +
                    "So don't expect perfect results. If you are interested in the exact numbers, have a look at the log.",
                    "Information on Xml test", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            if (!Directory.Exists(M10Path))
            {
                MessageBox.Show("Please select a valid path!", "Path not found", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            OutputText = "";
            ErrorText = "";
            Progress = 0;
            // An array so the task lambdas can increment the count in place; the same array is the
            // lock object shared by all test tasks.
            int[] errors = new int[] { 0 };
            int fileCount = 0;

            await System.Threading.Tasks.Task.Run(() =>
            {
                List<System.Threading.Tasks.Task> tasks = new List<Task>();

                var foundFiles = Directory.EnumerateFiles(M10Path, "*.apk", SearchOption.AllDirectories).ToList();
                // One folder under the system temp path, named by GetRandomName(4), holds every
                // extracted apk, each in its own GetRandomName(6) subfolder so the contents of
                // different apks stay apart.
                var tmpDirApk = Path.Combine(Path.GetTempPath(), Utilities.FileSystem.GetRandomName(4));
                
                Directory.CreateDirectory(tmpDirApk);

                int apks = foundFiles.Count();
                int extractedApks = 0;
                foreach (var file in foundFiles)
                {
                    OutputText += string.Format("Extracting: {0}\r\n", Path.GetFileName(file));
                    var apkDir = Path.Combine(tmpDirApk, Utilities.FileSystem.GetRandomName(6));
                    var zip = new ZipFile(file);
                    zip.ExtractAll(apkDir);
                    extractedApks++;
                    // Extraction progress in percent: for example, 3 of 4 apks gives 3 / 4 * 100 =
                    // 75; it restarts at 0 for the test phase.
                    Progress = ((float)extractedApks / apks) * 100f;
                }

                Progress = 0;
                // Only m10 files that came out of the extracted apks are tested, searched through
                // all subfolders.
                var files = Directory.EnumerateFiles(tmpDirApk, "*.m10", SearchOption.AllDirectories).ToList();
                int size = files.Count(), i = 0;
                fileCount = size;
                foreach (string file in files)
                {
                    if (file.EndsWith(".m10"))
                    {
                        // One task per file, started at once, so the tests run concurrently; the
                        // lock keeps the error count, both logs, the finished counter i and
                        // Progress consistent across them.
                        var t = new Task(() =>
                        {
                            var currentTestResult = M10Transformer.Test(TestLevel, file, SaveEncodedFiles, MainViewModel.Instance.Workspace.IsDevModeEnabled);
                            lock (errors)
                            {
                                if (!currentTestResult)
                                {
                                    errors[0]++;
                                    ErrorText += string.Format("Failed test: '{0}'\r\n", file);
                                }
                                var text = string.Format("Testing '{0}' --> {1}\r\n", Path.GetFileName(file), currentTestResult ? "Passed" : "Failed");
                                OutputText += text;
                                i++;
                                // i counts finished tests, so progress rises in completion order,
                                // not file order; for example, 5 of 20 done gives 25.
                                Progress = ((float)i / size) * 100f;
                            }
                        });
                        tasks.Add(t);
                        t.Start();
                    }
                }

                // Blocks the worker thread until every test task ends, so errors and fileCount are
                // final when the await returns.
                System.Threading.Tasks.Task.WaitAll(tasks.ToArray());
                tasks.Clear();
                Progress = 100f;
            });

            // fileCount is the number of m10 files found; with none, the success message reports 0
            // files in total.
            if (errors[0] > 0)
            {
                MessageBox.Show(string.Format("{0} files failed the test!", errors[0]), "Errors!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                MessageBox.Show(string.Format("All files passed the test ({0} files in total).", fileCount), "Tests successful", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
