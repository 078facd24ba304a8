/*
 * Runs find-in-files and replace-in-files as background tasks that list the files matching a name
 * filter, build one regular expression from the search options, and apply it to each file's full
 * text. Find maps each match offset to a line with LineFromPos, groups the hits per file into view
 * models, and adds one result set to the workspace's search results. Replace rewrites only the
 * files whose text actually changes and reports counts in the task message. In both, a file that
 * can't be read is logged and skipped, while a failed file listing or an invalid pattern ends the
 * whole task as failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LogFramework;
using TaskFramework;
using Utilities;
using DockWindowNames = DALSAFEN.Logic.Commands.View.Windows.DockWindowNames;
using DALSAFEN.Windows.MainWindow.ViewModel;


namespace DALSAFEN.Windows.FindReplace
{
  public static class FindInFiles
  {

    #region Public functions

    public static void Find(string searchTerm, string directory, string filter, bool useRegEx, bool caseSensitive, bool wholeWord, bool useWildcards, bool allDirs)
    {
      // Enumerate all files in a directory
      TaskManager.StartTask("Find in files",
        new Action<AsyncTask>(t =>
          {
            // Status and message are set before the slow file listing, so the task shows what it
            // is searching for straight away.
            t.Status = TaskStatus.RunningProgress;
            t.Message = string.Format("Searching for '{0}'", searchTerm);

            var id = Logger.StartPerformanceLogger();

            var searchOption = allDirs ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly;

            IEnumerable<string> fileEnum;

            try
            {
              // ToList materialises the lazy enumeration inside the try, so listing errors such as
              // a missing directory or no access are caught here rather than later in the loop.
              fileEnum = Directory.EnumerateFiles(directory, filter, searchOption).ToList();
            }
            catch (Exception ex)
            {
              Logger.LogError("Can't search for files, exception: " + ex.Message);
              Logger.LogError(string.Format("Searchterm: '{0}', directory: '{1}', filter: '{2}'", searchTerm, directory, filter));
              // Every early exit drops the performance token; only the success path logs it.
              Logger.DeletePerformanceToken(id);
              t.FinishTask("Searching failed!", TaskResult.Failed);
              return;
            }

            List<SearchResultFileEntryViewModel> resultEntries = new List<SearchResultFileEntryViewModel>();

            int totalCount = fileEnum.Count();
            int curCount = 0;
            foreach (var file in fileEnum)
            {
              // Progress is set before the increment, so it runs from 0 up to (n-1)/n; with zero
              // files the loop never runs and nothing divides by zero.
              t.Progress = (float)curCount / totalCount;
              curCount++;

              string fileContent;
              IList<string> fileLines;
              try
              {
                fileContent = File.ReadAllText(file);
                // The file is read twice: the full text gives match offsets, and the line array
                // gives the text shown for each hit.
                fileLines = File.ReadAllLines(file).ToList();
              }
              catch (Exception ex)
              {
                Logger.LogWarning(string.Format("Can't open file '{0}', exception: {1}", file, ex.Message));
                continue;
              }

              // Check if search criteria matches the file content
              RegexOptions regexOptions = RegexOptions.None;
              if (!caseSensitive)
              {
                regexOptions |= RegexOptions.IgnoreCase;
              }

              Regex r;
              if (useRegEx)
              {
                try
                {
                  // In regex mode the term is used as it stands, and the wildcard and whole-word
                  // options are ignored.
                  r = new Regex(searchTerm, regexOptions);
                }
                catch (ArgumentException ex)
                {
                  Logger.LogError("Invalid regular expression, exception: " + ex.Message);
                  Logger.DeletePerformanceToken(id);
                  t.FinishTask("Searching failed!", TaskResult.Failed);
                  return;
                }
              }
              else
              {
                string escapedSearchTerm = Regex.Escape(searchTerm);
                if (useWildcards)
                {
                  // Escape turns '*' into "\*" and '?' into "\?", which are then turned back into
                  // regex wildcards; for example "fo*" becomes "fo\*" and then "fo.*". Without
                  // Singleline, '.' does not match '\n', so a wildcard never spans lines.
                  escapedSearchTerm = escapedSearchTerm.Replace("\\*", ".*").Replace("\\?", ".");
                }

                if (wholeWord)
                {
                  // The lookarounds require that no word character sits on either side, so "cat"
                  // does not match inside "concat".
                  escapedSearchTerm = "(?<!\\w)" + escapedSearchTerm + "(?!\\w)";
                }

                r = new Regex(escapedSearchTerm, regexOptions);
              }

              var matchCollection = r.Matches(fileContent);
              if (matchCollection.Count > 0)
              {
                // We registered a match
                List<SearchResultEntryViewModel> searchEntries = new List<SearchResultEntryViewModel>();

                foreach (Match m in matchCollection)
                {
                  // Get line where we found match
                  int lineNumber = LineFromPos(fileContent, m.Index);
                  // ReadAllLines drops the empty line after a trailing newline, so a match there
                  // can give Count+1; the guard shows empty text instead of indexing past the end.
                  string lineContent = lineNumber <= fileLines.Count ? fileLines[lineNumber-1] : string.Empty;

                  var entry = new SearchResultEntryViewModel(file, lineContent, lineNumber, m.Index, m.Length);
                  searchEntries.Add(entry);
                }

                var fileEntry = new SearchResultFileEntryViewModel(file, searchEntries);
                foreach (var se in searchEntries)
                {
                  // Parent can only be set after the file entry exists, because the file entry's
                  // constructor takes the finished list.
                  se.Parent = fileEntry;
                }

                resultEntries.Add(fileEntry);
              }
            }

            var viewModel = new SearchResultViewModel(searchTerm, resultEntries);
            Logger.LogPerformance(id, "Searching");
            MainViewModel.Instance.Workspace.SearchResults.Add(viewModel);
            t.FinishTask(string.Format("Found {0} occurences in {1} files", viewModel.TotalHits, viewModel.TotalFiles), TaskResult.Success);

            // Bring the window to the front
            ThreadHelper.ExecuteInUIContext(() => MainViewModel.Instance.Parent.BringWindowToFront(DockWindowNames.SearchResults));
          }
        )
      );
    }

    #endregion

    #region Private functions

    /// <summary>
    /// Counts '\n' characters before pos and adds one to give a 1-based line. For example, in
    /// "ab\ncd", pos 3 ('c') sees the '\n' at index 2 and returns 2. A lone '\r' does not start a
    /// new line.
    /// </summary>
    private static int LineFromPos(string s, int pos)
    {
      int r = 1;
      for (int i = 0; i <= pos - 1; i++)
      {
        if (s[i] == '\n')
        {
          r++;
        }
      }
      return r;
    }

    #endregion

    #region Replace all in files

    public static void Replace(string searchTerm, string replaceWith, string directory, string filter, bool useRegEx, bool caseSensitive, bool wholeWord, bool useWildcards, bool allDirs)
    {
      // Enumerate all files in a directory
      TaskManager.StartTask("Replace in files",
        new Action<AsyncTask>( t => 
          {
            var id = Logger.StartPerformanceLogger();
          t.Message = string.Format("Replacing '{0}' with '{1}'", searchTerm, replaceWith);
          var searchOption = allDirs ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly;
          List<string> resultFiles;
          try
          {
            resultFiles = Directory.EnumerateFiles(directory, filter, searchOption).ToList();
          }
          catch (Exception ex)
          {
            Logger.LogError("Can't search for files, exception: " + ex.Message);
            Logger.DeletePerformanceToken(id);
            t.FinishTask("Replacing failed!", TaskResult.Failed);
            return;
          }

          int totalCount = resultFiles.Count();
          int curCount = 0;
          int totalHits = 0;
          int filesChanged = 0;
          foreach (var file in resultFiles)
          {
            t.Progress = (float)curCount / totalCount;
            curCount++;

            string fileContent;
            try
            {
              fileContent = File.ReadAllText(file);
            }
            catch (Exception ex)
            {
              Logger.LogWarning(string.Format("Can't open file '{0}', exception: {1}", file, ex.Message));
              continue;
            }

            // Check if search criteria matches the file content
            RegexOptions regexOptions = RegexOptions.None;
            if (!caseSensitive)
            {
              regexOptions |= RegexOptions.IgnoreCase;
            }

            Regex r;
            if (useRegEx)
            {
              try
              {
                r = new Regex(searchTerm, regexOptions);
              }
              catch (ArgumentException ex)
              {
                Logger.LogError("Invalid regular expression, exception: " + ex.Message);
                Logger.DeletePerformanceToken(id);
                t.FinishTask("Replacing failed!", TaskResult.Failed);
                return;
              }
            }
            else
            {
              string escapedSearchTerm = Regex.Escape(searchTerm);
              if (useWildcards)
              {
                escapedSearchTerm = escapedSearchTerm.Replace("\\*", ".*").Replace("\\?", ".");
              }

              if (wholeWord)
              {
                escapedSearchTerm = "(?<!\\w)" + escapedSearchTerm + "(?!\\w)";
              }

              r = new Regex(escapedSearchTerm, regexOptions);
            }

            var matchCollection = r.Matches(fileContent);

            // Hits are counted from the matches even if saving this file fails later.
            totalHits += matchCollection.Count;

            // replaceWith is treated as a substitution pattern even outside regex mode, so
            // sequences such as "$1" or "$$" are expanded rather than copied.
            var rep = r.Replace(fileContent, replaceWith); 
            // Ordinal comparison skips writing when the replacement leaves the text unchanged, for
            // example when a term is replaced with itself.
            if (!rep.Equals(fileContent, StringComparison.Ordinal))
            {
              // We actually changed something
              filesChanged++;

              try
              {
                File.WriteAllText(file, rep);
              }
              catch (Exception ex)
              {
                // A failed save is logged, and the loop goes on with the next file.
                Logger.LogError(string.Format("Can't save file: '{0}', exception: '{1}'", file, ex.Message));
              }
            }
          }

          t.FinishTask(string.Format("Replaced {0} occurences in {1} files", totalHits, filesChanged), TaskResult.Success);
          Logger.LogPerformance(id, "Replacing");
        }
      )
    );
    }
    #endregion
  }
}
