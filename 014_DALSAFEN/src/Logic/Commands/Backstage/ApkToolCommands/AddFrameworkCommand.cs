/*
 * Installs one framework APK chosen by the user under a tag. The tag prompt and the
 * space-to-underscore rule match the all-frameworks command, with their own remembered tag. The
 * file comes from the import dialog, limited to framework APKs and seeded with the recent
 * frameworks list. The install runs directly in Execute under a wait cursor and shows a message
 * box if it fails.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LogFramework;
using ToolWrapper.ApkTool;
using Utilities;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.ImportBinaryFile;
using DALSAFEN.Windows.Misc;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Logic.Commands.Backstage.ApkToolCommands 
{
    public class AddFrameworkCommand : BaseCommand
    {
        #region Singleton

        private static ICommand _Instance;
        /// <summary>
        /// Last accepted tag, offered as the prompt default on the next run. Being static, it lasts
        /// for the life of the process.
        /// </summary>
        private static string LastTag;

        private AddFrameworkCommand() : base(false) { }

        public static ICommand Instance 
        { 
            get 
            { 
                return _Instance ?? (_Instance = new AddFrameworkCommand()); 
            } 
        }

        #endregion

        #region Public methods

        public override void Execute(object parameter)
        {
            LogUsage();

            string tag = InputBoxWindow.RequestInput("Please enter your desired framework tag.", LastTag);
            if (string.IsNullOrEmpty(tag))
            {
                MessageBox.Show("You have to provide a framework tag!",
                                "No tag provided",
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                Logger.LogError("Can't install framework, user didn't provide a tag!");
                return;
            }
            if (tag.Contains(" "))
            {
                Logger.LogWarning("Replacing spaces with in framework name with underscores.");
                tag = tag.Replace(" ", "_");
            }
            LastTag = tag;
            string path;
            bool result = ImportFileDialog.ImportFile(ImportFileType.Apk, ImportFileRestrictions.OnlyFramework,
                                                      RecentPaths.Frameworks, out path);
            // Cancelling the import dialog ends the command here, before the cursor changes.
            if (!result) return;
            MouseHelper.SetCursor(Cursors.Wait);
            bool installResult = ApkTool.InstallFramework(path, tag);
            if (!installResult)
            {
                MessageBox.Show("Error while installing framework file!", "Error", MessageBoxButton.OK,
                                MessageBoxImage.Hand);
            }
            // Reset whether or not the install succeeded, after any error box has been closed.
            MouseHelper.ResetCursorOverride();
        }

        #endregion
    }
}
