/*
 * Opens the file behind a search result entry and jumps to the match. When the entry's parent has
 * no file view model yet, one is resolved and stored on that parent. It comes from the first
 * solution project whose data path prefixes the result path, or, if no project matches, is built
 * from the file extension. The document is then opened through the workspace, linked back to the
 * file view model, and, if it has a text editor, moved to the match's line, start and length.
 */
using System.Linq;
using System.Windows.Input;

using LogFramework;

using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;
using DALSAFEN.Windows.Documents.Base;
using DALSAFEN.Windows.FindReplace;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.SearchResults
// ReSharper restore CheckNamespace
{

    /// <summary>
    /// RelayCommand to open a search result
    /// </summary>
    public class OpenSearchResultCommand : Misc.BaseCommand
    {

        #region Instance

        private static ICommand _Instance;

        // ReSharper disable once UnusedMember.Local
        private OpenSearchResultCommand() : base(false) { }

        public static ICommand Instance {
            get {
                return _Instance ?? (_Instance = new OpenSearchResultCommand());
            }
        }

        #endregion

        #region Execute, CanExecute and/or EventHandlers

        /// <summary>
        /// Declared async void because ICommand.Execute returns void. Control goes back to the
        /// caller at the await, and the rest runs when the document has opened.
        /// </summary>
        public override async void Execute(object parameter)
        {
            LogUsage();

            SearchResultEntryViewModel result = parameter as SearchResultEntryViewModel;
            if (result == null) return;

            string filePath = result.FilePath;

            // The resolved view model is stored on the parent, so later results that share that
            // parent skip this lookup.
            if (result.Parent.FileViewModel == null)
            {
                // The first project whose DataPath is a prefix of the result path wins.
                var p = MainViewModel.Workspace.Solution.SolutionProjects.FirstOrDefault(c => result.FilePath.StartsWith(c.DataPath));
                if (p != null)
                {
                    // Strips the data path and the separator after it. With data path "C:\p\data"
                    // and result "C:\p\data\smali\a.smali", the relative name is "smali\a.smali".
                    string filename = result.FilePath.Substring(p.DataPath.Length + 1);
                    // May yield null when the path is not found in the project's tree; the check
                    // after this block then stops the command.
                    FileViewModel fvm = p.DataFolderContents.GetFileViewModelFromPath(filename);
                    result.Parent.FileViewModel = fvm;
                }
                else
                {
                    Logger.LogWarning("Opening search result which is not covered by any project. " +
                                      "Document might have reduced functionality!");

                    FileViewModel tempFileViewModel = FolderViewModel.HandleFileByExtension(filePath, MainViewModel, null);
                    if (tempFileViewModel == null)
                    {
                        Logger.LogWarning("Can't open searchresult, unsupported file type!");
                        return;
                    }

                    // Initialize is called only for view models built here; view models found in a
                    // project tree are used as they are.
                    tempFileViewModel.Initialize();
                    result.Parent.FileViewModel = tempFileViewModel;
                }
            }

            // Also reached when the project lookup stored a null view model for the relative path.
            if (result.Parent == null || result.Parent.FileViewModel == null)
            {
                Logger.LogWarning("Can't open searchresult, unsupported file type!");
                return;
            }

            BaseDocument targetDocument = await MainViewModel.Workspace.OpenSolutionItem(result.Parent.FileViewModel);
            // Links the opened document back to its file view model.
            result.Parent.FileViewModel.ParentDocument = targetDocument;
            // Documents without a text editor open without a jump.
            if (targetDocument.HasTextEditor())
            {
                targetDocument.JumpToLine(result.LineNumber, result.MatchStart, result.MatchLength);
            }
        }
        #endregion

    }

}
