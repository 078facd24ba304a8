/*
 * Creates project view models of four kinds: Apk, Framework, M10 and Boot. The kind can come from
 * a preset, from a project file's extension, or directly from a TenProjectType. Every path ends in
 * one switch that constructs the matching class with the shared MainViewModel instance. Only the
 * preset path builds the file name from the kind's extension and then runs Initialize, applies the
 * preset settings and checks them, in that order. Separate lookups map kinds to project-file
 * extensions and binary extensions to candidate kinds.
 */
using LogFramework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject;
using DALSAFEN.Logic.TenSolution.TenProject.BootProject;
using DALSAFEN.Logic.TenSolution.TenProject.FrameworkProject;
using DALSAFEN.Logic.TenSolution.TenProject.M10Project;
using DALSAFEN.Logic.TenSolution.TenProject.Presets;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Logic.TenSolution.TenProject
{
    public static class TenProjectFactory
    {
        public static TenProjectViewModel CreateProjectViewModel( TenProjectPresetViewModel preset, string projectName, string folderPath )
        {
            // For example, folder 'Sol\MyBoot', name 'MyBoot' and a Boot preset give
            // 'Sol\MyBoot\MyBoot.bootproject'. An unknown type throws here instead of returning
            // null.
            string finalPath = Path.Combine( folderPath, projectName + GetProjectTypeExtension( preset.ProjectType ) );
            TenProjectViewModel proj = CreateProjectViewModel( preset.ProjectType, finalPath );
            if (proj == null)
                return null;
            // Initialize runs first, so the project file exists and base settings are loaded
            // before the preset's settings are applied over them and then checked.
            proj.Initialize();
            proj.LoadXmlSettings( preset.Settings );
            proj.CheckProjectSettings();

            return proj;
        }

        public static TenProjectViewModel CreateProjectViewModel( string projectFilePath )
        {
            // The extension includes the dot, for example '.bootproject'. Unlike the preset
            // overload, the project returned here is not initialized.
            string extension = Path.GetExtension( projectFilePath );

            return CreateProjectViewModel( extension, projectFilePath );
        }

        private static TenProjectViewModel CreateProjectViewModel( string projectExtension, string projectFilePath )
        {
            TenProjectType projectType;
            // The match is exact and case-sensitive; any other extension is logged as fatal and
            // yields null.
            switch (projectExtension)
            {
                case ".apkproject": projectType = TenProjectType.Apk; break;
                case ".frwproject": projectType = TenProjectType.Framework; break;
                case ".m10project": projectType = TenProjectType.M10; break;
                case ".bootproject": projectType = TenProjectType.Boot; break;
                default:
                    Logger.LogFatalError( "Unknown project extension: " + projectExtension );
                    return null;
            }

            return CreateProjectViewModel( projectType, projectFilePath );
        }

        /// <summary>
        /// Creates a new ProjectViewModel of the given project type
        /// </summary>
        /// <returns>The new project, or null on error</returns>
        public static TenProjectViewModel CreateProjectViewModel( TenProjectType projectType, string path )
        {
            TenProjectViewModel proj = null;
            // Every project receives the same MainViewModel singleton.
            MainViewModel mainViewModel = MainViewModel.Instance;
            switch (projectType)
            {
                case TenProjectType.Apk: proj = new ApkProjectViewModel( mainViewModel, path ); break;
                case TenProjectType.Framework: proj = new FrameworkProjectViewModel( mainViewModel, path ); break;
                case TenProjectType.M10: proj = new M10ProjectViewModel( mainViewModel, path ); break;
                case TenProjectType.Boot: proj = new BootProjectViewModel( mainViewModel, path ); break;
                // Unknown values are logged, and proj stays null.
                default:
                    Logger.LogFatalError( "Unknown project type: " + projectType );
                    break;
            }

            return proj;
        }

        /// <summary>
        /// Creates a new ProjectViewModel from a preset, without showing the project dialog
        /// </summary>
        public static TenProjectViewModel CreateProjectViewModelSilently( TenProjectPresetViewModel preset, string name )
        {
            Logger.LogDebug( "Silently creating project, name: " + name );
            // The project gets its own folder under the solution data folder, named after the
            // project. Its file therefore ends up at SolutionDataFolder\name\name plus the type's
            // extension.
            string folderPath = Path.Combine( MainViewModel.Instance.Workspace.Solution.SolutionDataFolder, name );

            return CreateProjectViewModel( preset, name, folderPath );
        }

        private static string GetProjectTypeExtension( TenProjectType type )
        {
            switch (type)
            {
                case TenProjectType.Apk: return ".apkproject";
                case TenProjectType.Framework: return ".frwproject";
                case TenProjectType.M10: return ".m10project";
                case TenProjectType.Boot: return ".bootproject";
                default:
                    throw new ArgumentOutOfRangeException( "type" );
            }
        }

        /// <summary>
        /// '.apk' maps to two kinds, so callers get a list to choose from. Any unlisted extension,
        /// including one in a different letter case, throws ArgumentOutOfRangeException.
        /// </summary>
        public static IEnumerable<TenProjectType> GetProjectTypeFromBinaryExtension(string extension)
        {
            List<TenProjectType> types = new List<TenProjectType>();
            switch (extension)
            {
                case ".apk":
                    types.Add( TenProjectType.Apk );
                    types.Add( TenProjectType.M10 );
                    break;
                case ".jar":
                    types.Add( TenProjectType.Framework );
                    break;
                case ".img":
                    types.Add( TenProjectType.Boot );
                    break;
                default:
                    throw new ArgumentOutOfRangeException("extension");
            }
            return types;
        }

    }


}
