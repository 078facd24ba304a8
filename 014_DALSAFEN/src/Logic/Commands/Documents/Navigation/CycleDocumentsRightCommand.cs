/*
 * Moves focus to the next open document, wrapping from the last back to the first. The index found
 * in OpenDocuments is stepped forward, and the document there is handed to OpenDocument.
 * CanExecute requires at least two open documents.
 */
using System.Windows.Input;
using System.Windows;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.Documents.Base;
using System;

namespace DALSAFEN.Logic.Commands.Documents.Navigation
{
    public class CycleDocumentsRightCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private CycleDocumentsRightCommand() 
            : base(true)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new CycleDocumentsRightCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        /// <summary>
        /// Example with three documents: the current one at 0 gives 1, and at 2 gives 0 through the
        /// wrap branch. With no current document IndexOf returns -1, which is below Count - 1, so
        /// it is incremented to 0 and the first document gets focus.
        /// </summary>
        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\Documents\\Navigation\\CycleDocumentsRightCommand.cs");
            // Find the index of the currently focused document
            int index = MainViewModel.Workspace.OpenDocuments.IndexOf(MainViewModel.Workspace.CurrentDocument);
            // If none is focused, focus the first one, if one exists
            if (index >= MainViewModel.Workspace.OpenDocuments.Count - 1)
            {
                // First document
                index = 0;
            }
            else
            {
                // Next one
                index++;
            }
            // Focus new document
            MainViewModel.Workspace.OpenDocument(MainViewModel.Workspace.OpenDocuments[index]);
        }

        /// <summary>
        /// Keeps the index arithmetic away from an empty list, where index 0 would be out of range.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return MainViewModel.Workspace.OpenDocuments.Count > 1;
        }

        #endregion
    }
}
