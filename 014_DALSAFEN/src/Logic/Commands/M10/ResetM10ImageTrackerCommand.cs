/*
 * After a Yes/No confirmation, finds every file named "ImageTracker" anywhere under the data
 * folder of the project passed as parameter and resets the MD5 values it stores. The work runs as
 * a named task through TaskManager. Each tracker is loaded from its existing file, reset and
 * closed before the next one is opened.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using LogFramework;

using M10Structure2.Images;
using TaskFramework;

using DALSAFEN.Logic.TenSolution.TenProject;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.M10
// ReSharper restore CheckNamespace
{

    /// <summary>
    /// RelayCommand to reset the M10 image tracker for every frame and image in the current project
    /// </summary>
    public class ResetM10ImageTrackerCommand : Misc.BaseCommand
    {

        #region Instance

        private static ICommand _Instance;

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new ResetM10ImageTrackerCommand());
            }
        }

        // ReSharper disable once UnusedMember.Local
        private ResetM10ImageTrackerCommand() : base(false) { }

        #endregion

        #region Execute, CanExecute and/or EventHandlers

        public override void Execute(object parameter)
        {
            LogUsage();

            TenProjectViewModel project = parameter as TenProjectViewModel;
            if (project == null) return;

            // The default result is No, and any answer other than Yes ends the command before a
            // task is started.
            MessageBoxResult result = MessageBox.Show("Do you really want to continue?\r\n" +
                                                      "Please only use this feature if you were told to do so. (for example to remove m10 image watermarks from existing projects)",
                                                      "Really?",
                                                      MessageBoxButton.YesNo,
                                                      MessageBoxImage.Exclamation,
                                                      MessageBoxResult.No);

            if(result != MessageBoxResult.Yes) return;

            TaskManager.StartTask("Reset M10 Image Tracker", t => {
                
                // DataPath is read inside the task body, so the value used is the one current when
                // the task runs.
                string dataPath = project.DataPath;

                // The pattern has no wildcard, so only files named exactly "ImageTracker" match,
                // at any depth. ToList takes a snapshot, so the logged count and the loop see the
                // same files.
                var dataFiles = Directory.EnumerateFiles(dataPath, "ImageTracker", SearchOption.AllDirectories).ToList();
                Logger.Log(string.Format("Resetting {0} image tracker files", dataFiles.Count()), LogState.Debug);

                foreach (string dataFile in dataFiles)
                {
                    // The tracker is built from the folder that holds the file, not from the file
                    // path itself.
                    M10FileImageTracker tracker = new M10FileImageTracker(Path.GetDirectoryName(dataFile));
                    // The order matters: the existing data must be loaded before ResetAllMD5s, and
                    // CloseTracker comes last, before the next folder is handled.
                    tracker.LoadFromExistingTrackerFile();
                    tracker.ResetAllMD5s();
                    tracker.CloseTracker();
                }

                // Success is reported only after every tracker has been processed; an exception
                // inside the loop leaves it before this line is reached.
                t.FinishTask(string.Empty, TaskResult.Success);

            });
        }

        #endregion

    }

}
