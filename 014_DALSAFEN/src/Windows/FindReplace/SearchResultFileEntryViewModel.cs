using System.Collections.Generic;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;

namespace DALSAFEN.Windows.FindReplace
{
  /// <summary>
  /// The matches of a search in one file.
  /// </summary>
  public class SearchResultFileEntryViewModel
  {
    public SearchResultFileEntryViewModel(string filePath, List<SearchResultEntryViewModel> entries)
    {
      FilePath = filePath;
      Entries = entries;
      DisplayText = string.Format("{0} ({1})", FilePath, Entries.Count);
    }

    public string FilePath { get; private set; }
    public List<SearchResultEntryViewModel> Entries { get; private set; }
    public string DisplayText { get; private set; }

    /// <summary>
    /// Resolved when a result of this file is first opened (OpenSearchResultCommand).
    /// </summary>
    public FileViewModel FileViewModel { get; set; }
  }
}
