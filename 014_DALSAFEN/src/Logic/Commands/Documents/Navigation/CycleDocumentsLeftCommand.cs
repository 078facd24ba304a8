/*
 * Moves focus to the previous open document, wrapping from the first to the last. The current
 * document's index in the workspace's OpenDocuments list is stepped back, and the document at the
 * new index is passed to OpenDocument. CanExecute enables the command only when more than one
 * document is open.
 */
using System.Windows.Input;
using System.Windows;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.Documents.Base;
using System;

namespace DALSAFEN.Logic.Commands.Documents.Navigation
{
    public class CycleDocumentsLeftCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private CycleDocumentsLeftCommand() 
            : base(true)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new CycleDocumentsLeftCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        /// <summary>
        /// Example with three open documents: the current one at index 0 gives 2, and at 2 gives 1.
        /// With no current document IndexOf returns -1, which also takes the index &lt;= 0 branch
        /// and selects index 2.
        /// </summary>
        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\Documents\\Navigation\\CycleDocumentsLeftCommand.cs");
            // Find the index of the currently focused document
            int index = MainViewModel.Workspace.OpenDocuments.IndexOf(MainViewModel.Workspace.CurrentDocument);
            // If none or the first one is focused, wrap around to the last one
            if (index <= 0)
            {
                // Last document
                index = MainViewModel.Workspace.OpenDocuments.Count - 1;
            }
            else
            {
                // Previous one
                index--;
            }
            // Focus new document
            MainViewModel.Workspace.OpenDocument(MainViewModel.Workspace.OpenDocuments[index]);
        }

        /// <summary>
        /// With a single document, cycling would only reopen it. With none, Count - 1 would give
        /// index -1.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return MainViewModel.Workspace.OpenDocuments.Count > 1;
        }

        #endregion
    }
}
