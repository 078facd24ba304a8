/*
 * Creates an empty .smali file inside a folder of a project and adds it to that folder's tree. It
 * asks for a name, forces the .smali extension and refuses to overwrite an existing file. It then
 * creates the file on disk, builds and initializes a SmaliFileViewModel bound to the folder's
 * project, and appends it to the folder contents. Any exception during these steps is logged
 * instead of propagating.
 */
#region USINGS

using System;
using System.IO;
using System.Windows.Input;
using LogFramework;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;

using DALSAFEN.Windows.Documents.Smali;
using Microsoft.VisualBasic;
using DALSAFEN.Windows.Documents.XML;

#endregion

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject.FileFolder
{
    public class AddNewSmaliFileCommand : BaseCommand
    {
        #region SINGLETON

        private static ICommand _Instance;

        private AddNewSmaliFileCommand()
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new AddNewSmaliFileCommand());
            }
        }

        #endregion

        #region OVERRIDES ICommand

        public override void Execute(object parameter)
        {
            LogUsage();

            // Only folders can receive a new file; any other parameter type becomes null here.
            var parentFolder = parameter as FolderViewModel;

            if (parentFolder == null)
            {
                Logger.LogFatalError("No parameter, can't add solution item!");
                return;
            }

            // The new view model is constructed with the owning project, so a folder without one
            // cannot host it.
            if (parentFolder.ParentProject == null)
            {
                Logger.LogError("No parent project, can't add solution item!");
                return;
            }

            try
            {
                var filename = Interaction.InputBox("Please enter the desired filename", "Filename", "NewFile.smali");
                // Any typed extension is replaced, e.g. Foo.txt becomes Foo.smali and Foo becomes
                // Foo.smali.
                filename = Path.ChangeExtension(filename, ".smali");

                var fullPath = Path.Combine(parentFolder.Path, filename);

                if (File.Exists(fullPath))
                {
                    Logger.LogError("Can't create new file, file does already exists!");
                    return;
                }
                // Close releases the stream that File.Create returns, so the file is not held open
                // afterwards.
                File.Create(fullPath).Close();

                var vm = new SmaliFileViewModel(MainViewModel, fullPath, parentFolder.ParentProject);
                vm.Initialize();
                // The file already exists on disk at this point, so a throw from Initialize leaves
                // it on disk but not listed in the folder.
                parentFolder.FileFolderContents.Add(vm);
            }
            catch (Exception e)
            {
                Logger.LogError("Error while creating new file, exception: " + e.Message);
            }
        }

        #endregion
    }
}
