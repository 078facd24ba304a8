/*
 * Loads the help topics once, from the static constructor, the first time the class is used. Every
 * .xaml file in any subfolder of Resources/FAQ next to the executing assembly is parsed as a
 * FlowDocument. Each one goes into HelpFiles, with its subfolder as the group and its file name as
 * the topic name. A file that fails to load is logged as a warning and skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Documents;
using System.Windows.Markup;
using LogFramework;
using Utilities;

namespace DALSAFEN.Windows.GlobalHelp
{
    public static class GlobalHelpManager
    {
        static GlobalHelpManager()
        {
            Initialize();
        }

        #region Properties

        public static List<GlobalHelpResource> HelpFiles { get; private set; }

        #endregion

        #region Private

        private static void Initialize()
        {
            HelpFiles = new List<GlobalHelpResource>();

            LoadHelpFiles();
        }

        private static void LoadHelpFiles()
        {
            string rootDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "FAQ");
            // This sits outside the try, so a missing FAQ folder throws out of the static
            // constructor, and any use of the class then fails with a TypeInitializationException.
            IEnumerable<string> helpFiles = Directory.EnumerateFiles(rootDir, "*.xaml", SearchOption.AllDirectories);

            foreach (string helpFile in helpFiles)
            {
                try
                {
                    // Because of the cast with as, a file whose root element is not a FlowDocument
                    // is still added, with a null document.
                    var doc = XamlReader.Load(new FileStream(helpFile, FileMode.Open, FileAccess.Read, FileShare.Read)) as FlowDocument;
                    // The group is the directory part of the path relative to rootDir, so files in
                    // the same subfolder share a group. The name drops only the extension, so
                    // Keys.xaml becomes "Keys".
                    string group = Path.GetDirectoryName(FileSystem.GetRelativePath(rootDir, helpFile));
                    string name = Path.GetFileNameWithoutExtension(helpFile);
                    var generalTopicResource = new GlobalHelpResource(group, name, doc);
                    HelpFiles.Add(generalTopicResource);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning("Can't load helpfile: " + helpFile + ". Exception: " + ex.Message);
                }
            }
        }

        #endregion
    }
}
