/*
 * Installs every framework APK from one source under a single tag chosen by the user. It asks for
 * the tag and normalises it. It then offers a three-way dialog: a local folder of .apk files, the
 * framework apps of a device reached over ADB, or cancel. Either source runs inside a task that
 * reports progress per file and logs each failed file, then carries on with the rest instead of
 * stopping. The accepted tag is kept in a static field and offered as the default the next time
 * the command runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LogFramework;
using TaskFramework;
using ToolWrapper;
using ToolWrapper.ApkTool;
using Utilities;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.ImportBinaryFile;
using DALSAFEN.Windows.Misc;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Logic.Commands.Backstage.ApkToolCommands 
{
    public class AddAllFrameworksCommand : BaseCommand
    {
        #region Singleton

        private static ICommand _Instance;
        /// <summary>
        /// Last accepted tag, shared across runs for the life of the process. It is null until the
        /// first accepted entry, so the first prompt has no default. It is separate from the field
        /// of the same name in AddFrameworkCommand.
        /// </summary>
        private static string LastTag;

        public static ICommand Instance 
        { 
            get 
            { 
                return _Instance ?? (_Instance = new AddAllFrameworksCommand()); 
            } 
        }
        private AddAllFrameworksCommand() : base(false) { }

        #endregion

        #region Public methods

        public override void Execute(object parameter)
        {
            LogUsage();

            string tag = InputBoxWindow.RequestInput("Please enter your desired framework tag.", LastTag);
            // A cancelled or empty prompt stops here, before any dialog or task is started.
            if (string.IsNullOrEmpty(tag))
            {
                MessageBox.Show("You have to provide a framework tag!",
                                "No tag provided",
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                Logger.LogError("Can't install framework, user didn't provide a tag!");
                return;
            }
            // Spaces are replaced instead of rejected, e.g. "my rom" becomes "my_rom". That
            // normalised form is what gets remembered and installed.
            if (tag.Contains(" "))
            {
                Logger.LogWarning("Replacing spaces with in framework name with underscores.");
                tag = tag.Replace(" ", "_");
            }
            LastTag = tag;
            var localFiles = new Ookii.Dialogs.Wpf.TaskDialogButton(Ookii.Dialogs.Wpf.ButtonType.Custom) 
                             { 
                                 Text = "Use local files", 
                                 CommandLinkNote = "Opens a new dialog where you need to select the folder containing your framework apks."
                             };
            var remoteFiles = new Ookii.Dialogs.Wpf.TaskDialogButton(Ookii.Dialogs.Wpf.ButtonType.Custom)
                              {
                                  Text = "Use remote files",
                                  CommandLinkNote = "Uses an ADB connection to install all framework files from a remote device. Make sure the device is connected before proceeding."
                              };
            var cancel = new Ookii.Dialogs.Wpf.TaskDialogButton(Ookii.Dialogs.Wpf.ButtonType.Custom)
                         {
                             Text = "Cancel",
                             CommandLinkNote = "Cancels the operation and does not install any frameworks."
                         };
            // The returned button is compared by reference with the three buttons created above to
            // pick the branch.
            var answer = TaskDialogHelper.ShowNewTaskDialog("Frameworks source", "Please select the source of your framework files.", "", "", localFiles, remoteFiles, cancel);
            if (answer == cancel)
            {
                return;
            }
            // Any answer that is neither cancel nor the local button takes the ADB branch below.
            bool isLocal = answer == localFiles;
            if (isLocal)
            {
                ShowDialogResult result = FileSystem.ShowFolderBrowserDialog("Please select the framework folder");
                // Dismissing the folder browser ends the command without starting a task.
                if (!result.Result)
                {
                    return;
                }
                string path = result.Path;
                TaskManager.StartTask("Install frameworks", t =>
                   {
                       t.Status = TaskFramework.TaskStatus.RunningProgress;
                       // Only the top level of the folder is searched for *.apk, and subfolders
                       // are ignored. If nothing matches, the loop never runs, so the division by
                       // fileCount is never reached and the task just finishes.
                       List<string> fileList = Directory.EnumerateFiles(path, "*.apk").ToList();
                       int fileCount = fileList.Count();
                       int installedCount = 0;
                       foreach (string file in fileList)
                       {
                           t.Message = "Installing: " + Path.GetFileName(file);
                           if (!ApkTool.InstallFramework(file, tag))
                           {
                               Logger.LogError("Error while installing framework file!");
                           }
                           // Counted whether or not the install succeeded, so progress reaches 1
                           // once every file has been tried; e.g. the 3rd of 4 files sets Progress
                           // to 0.75.
                           installedCount++;
                           t.Progress = (float)installedCount / fileCount;
                       }
                       t.FinishTask();
                   });
            }
            else
            {
                TaskManager.StartTask("Install frameworks",
                                      t =>
                                      {
                                          // The wait cursor is reset both on the empty-list exit
                                          // and at the normal finish below.
                                          MouseHelper.SetCursor(Cursors.Wait);
                                          t.Message = "Querying device frameworks";
                                          DeviceApplications appList = ADBTool.ListAppsOnDevice();
                                          // Only framework apps whose view model type is Apk are
                                          // kept. An empty result, whether it comes from the
                                          // device query or from this filter, fails the task.
                                          List<DeviceAppViewModel> list =
                                              appList.FrameworkApps.Select(a => new DeviceAppViewModel(a)).ToList()
                                                     .Where(a => a.Type == ImportFileType.Apk).ToList();
                                          if (list.Count < 1)
                                          {
                                              Logger.LogError("Querying device framework failed!");
                                              t.FinishTask("Querying device framework failed!", result: TaskResult.Failed);
                                              MouseHelper.ResetCursorOverride();
                                              return;
                                          }
                                          int frameworkCount = list.Count;
                                          int frameworksInstalled = 0;
                                          // Switched to determinate progress only once the number
                                          // of frameworks to install is known.
                                          t.Status = TaskFramework.TaskStatus.RunningProgress;
                                          foreach (DeviceAppViewModel framework in list)
                                          {
                                              string fileName = Path.GetFileName(framework.Path);
                                              // Each pulled file goes into its own randomly named
                                              // subfolder of the temp path, so it keeps its device
                                              // file name for the install.
                                              string tempPath = Path.Combine(Path.GetTempPath(), FileSystem.GetRandomName(4), fileName);
                                              t.Message = string.Format("Installing '{0}'", fileName);
                                              string dir = Path.GetDirectoryName(tempPath);
                                              if (!Directory.Exists(dir))
                                              {
                                                  Directory.CreateDirectory(dir);
                                              }
                                              bool pullResult = ADBTool.Pull(framework.Path, tempPath);
                                              if (!pullResult)
                                              {
                                                  Logger.LogError(string.Format("Pulling '{0}' failed!", fileName));
                                                  // A failed pull is logged and skipped, and the
                                                  // remaining frameworks are still tried.
                                                  continue;
                                              }
                                              bool installResult = ApkTool.InstallFramework(tempPath, tag);
                                              if (!installResult)
                                              {
                                                  Logger.LogError(string.Format("Installing '{0}' failed!", fileName));
                                                  continue;
                                              }
                                              frameworksInstalled++;
                                              // Only successful installs move progress, so with
                                              // failures it ends below 1; e.g. 3 of 4 installed
                                              // leaves 0.75 when the task finishes.
                                              t.Progress = (float) frameworksInstalled/frameworkCount;
                                          }
                                          MouseHelper.ResetCursorOverride();
                                          t.FinishTask();
                                      });
            }
        }

        #endregion
    }
}
