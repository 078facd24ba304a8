/*
 * Summarises one search in files. The constructor works out the hit count, file count and display
 * text once from the given list, so later changes to that list do not update them.
 */
using System.Collections.Generic;
using System.Linq;

namespace DALSAFEN.Windows.FindReplace
{
  /// <summary>
  /// One search in files: the term and the files it was found in.
  /// </summary>
  public class SearchResultViewModel
  {
    public SearchResultViewModel(string searchTerm, List<SearchResultFileEntryViewModel> files)
    {
      SearchTerm = searchTerm;
      Files = files;
      TotalFiles = files.Count;
      // Hits are summed over each file's entry list. For example, files with 3 and 2 entries give
      // TotalHits 5 and TotalFiles 2.
      TotalHits = files.Sum(f => f.Entries.Count);
      DisplayText = string.Format("'{0}': {1} occurences in {2} files", SearchTerm, TotalHits, TotalFiles);
    }

    public string SearchTerm { get; private set; }
    public List<SearchResultFileEntryViewModel> Files { get; private set; }
    public int TotalHits { get; private set; }
    public int TotalFiles { get; private set; }
    public string DisplayText { get; private set; }
  }
}
