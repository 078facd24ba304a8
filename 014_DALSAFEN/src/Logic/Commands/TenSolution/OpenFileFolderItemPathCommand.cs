/*
 * Opens the location of a project tree item passed as the parameter: a directory is opened
 * directly and a file is shown selected in Explorer. Failures to start are logged instead of
 * thrown. A parameter that is null or not a FileFolderViewModel is logged as a fatal error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using LogFramework;
using TaskFramework;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;

namespace DALSAFEN.Logic.Commands.TenSolution
{
    public class OpenFileFolderItemPathCommand : BaseCommand
    {
        private static ICommand _Instance;
        private OpenFileFolderItemPathCommand() : base(false)
        {
        }

        public static ICommand Instance => _Instance ?? (_Instance = new OpenFileFolderItemPathCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            FileFolderViewModel filefolder = parameter as FileFolderViewModel;

            if (filefolder != null)
            {
                // The directory test comes first; a path that exists as neither a directory nor a
                // file does nothing and logs nothing.
                if (Directory.Exists(filefolder.Path))
                {
                    try
                    {
                        Process.Start(filefolder.Path);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError($"Can't open path: '{filefolder.Path}', error: {e.Message}");
                    }
                }
                else if (File.Exists(filefolder.Path))
                {
                    try
                    {
                        // dirPath serves only as the guard below; the Explorer argument uses the
                        // full file path, e.g. /select,C:\proj\a.txt shows C:\proj with a.txt
                        // selected.
                        string dirPath = Path.GetDirectoryName(filefolder.Path);
                        if (dirPath != null)
                            Process.Start("explorer.exe", " /select," + filefolder.Path);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError($"Can't open path: '{filefolder.Path}', error: {e.Message}");
                    }
                }
            }
            else
            {
                Logger.LogFatalError("Parameter is not FileFolder or NULL!!!");
            }
        }
    }
}
