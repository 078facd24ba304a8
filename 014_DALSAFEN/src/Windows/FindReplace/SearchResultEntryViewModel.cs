/*
 * Holds one find-in-files hit: its file, its 1-based line, and the match start and length as
 * character offsets into the whole file text. Parent links it to its file group after
 * construction.
 */
namespace DALSAFEN.Windows.FindReplace
{
  public class SearchResultEntryViewModel
  {
    public SearchResultEntryViewModel(string path, string content, int line, int start, int length)
    {
      FilePath = path;
      LineContent = content;
      LineNumber = line;
      DisplayText = string.Format("Line {0}:", LineNumber).PadRight(15) + LineContent;
      MatchStart = start;
      MatchLength = length;
    }

    private string LineContent { get; set; }
    public int LineNumber { get; private set; }
    public string DisplayText { get; private set; }
    public string FilePath { get; private set; }

    public int MatchStart { get; private set; }
    public int MatchLength { get; private set; }

    public SearchResultFileEntryViewModel Parent { get; set; }
  }
}
