using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using AppSettings;
using LogFramework;

namespace DALSAFEN.Windows.Snippets
{
    /// <summary>
    /// Keeps the code snippets, stored in Snippets.xml in the settings folder: one Snippet
    /// element per snippet, its text the snippet's content.
    /// </summary>
    public static class SnippetManager
    {
        /// <summary>
        /// Set when a snippet was added or deleted since the last load or save.
        /// </summary>
        private static bool _ListChanged;

        static SnippetManager()
        {
            Snippets = new ObservableCollection<CodeSnippetViewModel>();
        }

        public static ObservableCollection<CodeSnippetViewModel> Snippets { get; private set; }

        public static string SnippetFile
        {
            get { return Path.Combine(SettingsManager.SettingsFolder, "Snippets.xml"); }
        }

        /// <summary>
        /// Replaces the snippets in memory with those in the file; no file means no snippets.
        /// </summary>
        public static void LoadSnippets()
        {
            Snippets.Clear();
            _ListChanged = false;
            if (!File.Exists(SnippetFile))
                return;

            try
            {
                foreach (XElement element in XDocument.Load(SnippetFile).Root.Elements("Snippet"))
                    Snippets.Add(new CodeSnippetViewModel(element.Value));
            }
            catch (Exception ex)
            {
                Logger.LogError("Can't load code snippets from " + SnippetFile + ". Exception: " + ex.Message);
            }
        }

        public static void SaveSnippets()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SnippetFile));
                new XDocument(new XElement("Snippets", Snippets.Select(s => new XElement("Snippet", s.Content)))).Save(SnippetFile);
            }
            catch (Exception ex)
            {
                Logger.LogError("Can't save code snippets to " + SnippetFile + ". Exception: " + ex.Message);
                return;
            }

            foreach (CodeSnippetViewModel snippet in Snippets)
                snippet.IsChanged = false;
            _ListChanged = false;
        }

        public static CodeSnippetViewModel AddNewSnippet()
        {
            var snippet = new CodeSnippetViewModel("") { IsChanged = true };
            Snippets.Add(snippet);
            _ListChanged = true;
            return snippet;
        }

        public static void DeleteSnippet(CodeSnippetViewModel snippet)
        {
            if (Snippets.Remove(snippet))
                _ListChanged = true;
        }

        private static bool HasChanges
        {
            get { return _ListChanged || Snippets.Any(s => s.IsChanged); }
        }

        /// <summary>
        /// With unsaved changes, asks whether to save them. Returns false when the user cancels;
        /// changes that are not saved are dropped at the next load.
        /// </summary>
        public static bool CheckSnippetsForChanges()
        {
            if (!HasChanges)
                return true;

            MessageBoxResult answer = MessageBox.Show("Save the changes to the code snippets?", "Code snippets",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (answer == MessageBoxResult.Cancel)
                return false;
            if (answer == MessageBoxResult.Yes)
                SaveSnippets();
            return true;
        }
    }
}
