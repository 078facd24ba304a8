/*
 * Backs an open smali document: when the file is opened it is parsed into a SmaliFile, and each
 * method gets a table that maps its source line numbers to instruction indices. The table is built
 * from the method's source text. GetLineNumberFromIndex, GetIndexFromLineNumber and IsCodeLine
 * each build the requested method's table on first use and then read from it. A table stays cached
 * until a new SmaliFile is assigned, which clears both caches, whether it comes from analysis,
 * re-analysis on a worker thread or disposal. Register views are read from the debugger session's
 * current stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using LogFramework;
using SmaliStructure2;
using SmaliStructure2.SmaliFileContents;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.FileFolderBase;
using DALSAFEN.Windows.Debugger;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.Smali
{
    public class SmaliFileViewModel : FileViewModel
    {
        private SmaliFile _SmaliFile;
        /// <summary>
        /// For each method reference name, maps a 1-based line number within the method's source
        /// text to that line's instruction index; only lines holding an instruction get an entry.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, ulong>> LineIndexTable; 
        /// <summary>
        /// Names of methods whose table is complete; a method that could not be found is never
        /// added, so it is searched for again on every request.
        /// </summary>
        private readonly List<string> CachedLineIndexMethods; 

        public SmaliFile SmaliFile
        {
            get { return _SmaliFile; }
            private set
            {
                _SmaliFile = value;
                // A new analysis makes the cached line tables stale, so they are built again.
                LineIndexTable.Clear();
                CachedLineIndexMethods.Clear();
                PropertyChange("SmaliFile");
            }
        }

        public SmaliFileViewModel(MainViewModel mainViewModel, string filePath, TenProjectViewModel parentProject) : base(mainViewModel, filePath, TenFileType.Smali, parentProject)
        {
            // Both collections are created here because the SmaliFile setter clears them.
            LineIndexTable = new Dictionary<string, Dictionary<int, ulong>>();
            CachedLineIndexMethods = new List<string>();
        }

        public override void LoadContentsOnOpen()
        {
            base.LoadContentsOnOpen();

            // Analysis runs only when the base class reports that contents were loaded.
            if (!HasLoadedContents)
            {
                return;
            }

            AnalyzeFileStructure();
        }

        public override void DisposeObject()
        {
            // Assigning through the setter clears the line tables and raises a change before base
            // disposal.
            SmaliFile = null;
            base.DisposeObject();
        }

        private void AnalyzeFileStructure()
        {
            try
            {
                // SmaliFile is replaced only once analysis finishes; if it throws, the previous
                // analysis and its cached tables are kept and a warning is logged.
                SmaliFile = SmaliAnalyzer2.AnalyzeSmaliFile(Path);
            }
            catch (Exception ex)
            {
                Logger.LogWarning("Couldn't analyze smali file! Error: " + ex.Message, "", "d:\\Android\\Ten Studio\\M10Editor\\Windows\\Documents\\Smali\\SmaliFileViewModel.cs", "AnalyzeFileStructure");
            }
        }

        /// <summary>
        /// Re-analyzes the file on a different thread while still having old analysis data until
        /// the new one is ready
        /// </summary>
        public async void ReAnalyzeFile()
        {
            // Being async void, callers cannot await completion; analysis errors are caught and
            // logged inside AnalyzeFileStructure.
            await Task.Run(() =>
            {
                AnalyzeFileStructure();
            });
        }

        public int GetLineNumberFromIndex(string methodName, ulong index)
        {
            BuildLineIndexTableForMethod(methodName);

            if (!LineIndexTable.ContainsKey(methodName))
            {
                Logger.LogError("Can't find method in LineIndexTable! Name: " + methodName, "", "d:\\Android\\Ten Studio\\M10Editor\\Windows\\Documents\\Smali\\SmaliFileViewModel.cs", "GetLineNumberFromIndex");
                return -1;
            }

            var methodTable = LineIndexTable[methodName];

            // Returns -1 when the method or the index has no entry, for example an index that
            // falls inside a multi-unit instruction rather than at its start.
            if (!methodTable.ContainsValue(index))
            {
                Logger.LogError($"Can't find line number for index: '{index}' in method: '{methodName}'", "", "d:\\Android\\Ten Studio\\M10Editor\\Windows\\Documents\\Smali\\SmaliFileViewModel.cs", "GetLineNumberFromIndex");
                return -1;
            }

            // Indices strictly increase along the table because each entry adds a positive size,
            // so exactly one line matches and Single does not throw.
            return methodTable.Single(l => l.Value == index).Key;
        }

        public ulong GetIndexFromLineNumber(string methodName, int lineNumber)
        {
            BuildLineIndexTableForMethod(methodName);

            if (!LineIndexTable.ContainsKey(methodName))
            {
                Logger.LogError("Can't find method in LineIndexTable! Name: " + methodName, "", "d:\\Android\\Ten Studio\\M10Editor\\Windows\\Documents\\Smali\\SmaliFileViewModel.cs", "GetIndexFromLineNumber");
                return 0;
            }

            var methodTable = LineIndexTable[methodName];

            if (!methodTable.ContainsKey(lineNumber))
            {
                Logger.LogError("Can't find linenumber in LineIndexTable! Line: " + lineNumber, "", "d:\\Android\\Ten Studio\\M10Editor\\Windows\\Documents\\Smali\\SmaliFileViewModel.cs", "GetIndexFromLineNumber");
                // On a miss it logs and returns 0, which is also the index of the method's first
                // instruction.
                return 0;
            }

            return methodTable[lineNumber];
        }

        public bool IsCodeLine(string methodName, int lineNumber)
        {
            BuildLineIndexTableForMethod(methodName);

            if (!LineIndexTable.ContainsKey(methodName))
            {
                Logger.LogError("Can't find method in LineIndexTable! Name: " + methodName, "", "d:\\Android\\Ten Studio\\M10Editor\\Windows\\Documents\\Smali\\SmaliFileViewModel.cs", "IsCodeLine");
                return false;
            }

            var methodTable = LineIndexTable[methodName];
            // A line counts as code only if it got an entry, that is, if its first word had a
            // positive opcode size.
            return methodTable.ContainsKey(lineNumber);
        }

        private void BuildLineIndexTableForMethod(string methodName)
        {
            if(CachedLineIndexMethods.Contains(methodName))
                return;

            Logger.LogDebug("Building line index table for: " + methodName, "", "d:\\Android\\Ten Studio\\M10Editor\\Windows\\Documents\\Smali\\SmaliFileViewModel.cs", "BuildLineIndexTableForMethod");

            // Matched by ReferenceName; with no analysis SmaliFile is null, and the method is
            // treated as not found.
            var smaliMethod = SmaliFile?.SmaliMethods.FirstOrDefault(m => m.ReferenceName == methodName);

            if (smaliMethod == null)
            {
                Logger.LogError($"Can't find method: '{methodName}' in file: '{Path}'. Building line index table!", "", "d:\\Android\\Ten Studio\\M10Editor\\Windows\\Documents\\Smali\\SmaliFileViewModel.cs", "BuildLineIndexTableForMethod");
                return;
            }

            if (!LineIndexTable.ContainsKey(methodName))
            {
                LineIndexTable.Add(methodName, new Dictionary<int, ulong>());
            }

            var table = LineIndexTable[methodName];

            var sourceText = smaliMethod.SourceText;
            // Splitting on all three line endings keeps numbering consistent whatever endings the
            // source uses; numbering starts at 1 on the method's first line.
            var methodLines = sourceText.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);

            ulong index = 0;
            var lineNumber = 0; // Also performs as the lastline counter

            foreach (var line in methodLines)
            {
                lineNumber++;

                var trimmedLine = line.Trim();

                // Blank lines, '#' comments and lines starting with '.' still advance the line
                // number but get no index.
                if (string.IsNullOrEmpty(trimmedLine) || trimmedLine.StartsWith("#") || trimmedLine.StartsWith("."))
                    continue;

                var symbols = trimmedLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (symbols.Length < 1)
                {
                    Logger.LogWarning("Got broken code line: " + trimmedLine, "", "d:\\Android\\Ten Studio\\M10Editor\\Windows\\Documents\\Smali\\SmaliFileViewModel.cs", "BuildLineIndexTableForMethod");
                    continue;
                }

                var opcode = symbols[0];
                // The first space-separated word is taken as the opcode, and its size comes from
                // OPCodeHelper.
                var opCodeSize = OPCodeHelper.GetOPCodeSize(opcode);

                if (opCodeSize > 0)
                {
                    table.Add(lineNumber, index);
                    index = index + (uint)opCodeSize;
                }
            }

            // Marks the method as cached so the table is built only once per analysis.
            CachedLineIndexMethods.Add(methodName);
        }

        public List<SmaliRegisterViewModel> GetRegistersAtLocation(string methodName, ulong index)
        {
            var registers = new List<SmaliRegisterViewModel>();
            // The session reads the variables of the frame it stopped in, which is this location.
            foreach (var variable in MainViewModel.Debug.Session.GetVariablesAtStop())
            {
                registers.Add(new SmaliRegisterViewModel(variable.Key, variable.Value));
            }

            return registers;
        }
    }
}
