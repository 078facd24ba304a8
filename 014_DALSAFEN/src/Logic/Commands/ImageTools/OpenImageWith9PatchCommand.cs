/*
 * Opens the active document's file in the nine-patch drawing tool, but only when its path ends in
 * ".9.png", compared case-insensitively. CanExecute applies the same test, so the command is
 * disabled for other documents. Execute repeats the test because it can also be called directly.
 */
using System.Windows.Input;
using ToolWrapper;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Windows.Documents.Base;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.ImageTools
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// A RelayCommand to open the current image with the 9patch tool
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class OpenImageWith9PatchCommand : Misc.BaseCommand
    {

        #region Instance

        private static ICommand _Instance;
        private OpenImageWith9PatchCommand() : base(true) { }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? ( _Instance = new OpenImageWith9PatchCommand());
            }
        }

        #endregion

        #region Execute, CanExecute and/or EventHandlers

        public override void Execute(object parameter)
        {
            LogUsage();

            BaseDocument currentDocument = MainViewModel.Workspace.CurrentDocument;
            if (currentDocument == null) return;

            string path = currentDocument.GetDocumentPath();
            // ToLower makes the test case-insensitive: "Button.9.PNG" passes, "button.png" does
            // not.
            if (!path.ToLower().EndsWith(".9.png")) return;

            Draw9PatchTool.Draw9Patch(path);
        }
        public override bool CanExecute(object parameter)
        {
            BaseDocument currentDocument = MainViewModel.Workspace.CurrentDocument;
            if (currentDocument == null) return false;

            string path = currentDocument.GetDocumentPath();
            // Null or empty paths are rejected here before the suffix test.
            if (string.IsNullOrEmpty(path)) return false;

            // For example "icon.9.Png" lowers to "icon.9.png" and returns true, while "icon.png"
            // returns false.
            return path.ToLower().EndsWith(".9.png");
        }
        #endregion

    }
}
