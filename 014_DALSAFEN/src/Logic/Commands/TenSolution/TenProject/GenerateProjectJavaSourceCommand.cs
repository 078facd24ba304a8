/*
 * Triggers Java source generation for an APK or framework project. It sets the project's
 * CreateJavaCode flag and only then calls its GenerateJavaSources. Any other project type is
 * logged and left unchanged.
 */
#region USINGS

using System.Windows;
using System.Windows.Input;
using LogFramework;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;
using DALSAFEN.Logic.TenSolution.TenProject.FrameworkProject;

#endregion

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class GenerateProjectJavaSourceCommand : BaseCommand
    {
        #region SINGLETON

        private static ICommand _Instance;

        private GenerateProjectJavaSourceCommand()
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new GenerateProjectJavaSourceCommand());
            }
        }

        #endregion

        #region OVERRIDES ICommand

        public override void Execute(object parameter)
        {
            LogUsage();

            // Parameters that are not projects become null and are logged as fatal.
            var proj = parameter as TenProjectViewModel;

            if (proj == null)
            {
                Logger.LogFatalError("parameter == NULL!!!");
                return;
            }

            // first set the flag
            if (proj is ApkProjectViewModel)
            {
                (proj as ApkProjectViewModel).CreateJavaCode = true;
            }
            else if (proj is FrameworkProjectViewModel)
            {
                (proj as FrameworkProjectViewModel).CreateJavaCode = true;
            }
            else
            {
                // Reached for any other project type before any flag has been set, so nothing is
                // changed.
                Logger.LogFatalError("Project is not apk or framework project! Can't generate java sources!");
                return;
            }

            // Only the two handled types get this far, so the else branch always holds a framework
            // project.
            if (proj is ApkProjectViewModel)
            {
                (proj as ApkProjectViewModel).GenerateJavaSources();
            }
            else
            {
                (proj as FrameworkProjectViewModel).GenerateJavaSources();
            }
        }

        #endregion
    }
}
