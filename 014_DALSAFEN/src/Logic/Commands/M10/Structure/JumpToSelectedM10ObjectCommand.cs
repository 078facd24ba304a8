/*
 * Moves the editor of the active M10 document to the line of the FxElement passed as parameter.
 * Other parameter types are ignored, and nothing happens when no M10 document is open.
 */
using System.Windows.Input;
using M10Structure2.Contents;
using DALSAFEN.Windows.Documents.M10;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.M10.Structure
// ReSharper restore CheckNamespace
{

    /// <summary>
    /// The RelayCommand class for jumping to a selected M10 Structure object
    /// </summary>
    public class JumpToSelectedM10ObjectCommand : Misc.BaseCommand
    {

        #region Instance

        private static ICommand _Instance;
        
        // ReSharper disable once UnusedMember.Local
        private JumpToSelectedM10ObjectCommand() : base(false) { }
        
        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new JumpToSelectedM10ObjectCommand());
            }
        }

        #endregion

        #region Execute, CanExecute and/or EventHandlers

        public override void Execute(object parameter) {
            LogUsage();

            FxElement targetElement = parameter as FxElement;
            if (targetElement == null) return;

            M10Document targetDocument = MainViewModel.Workspace.CurrentM10Document;
            if (targetDocument == null) return;

            // The element's LineNumber is used as given, with no range check against the document.
            int lineNum = targetElement.LineNumber;

            // Only the line is passed; the match start and length slots get -1, the same as when
            // jumping to an M10 error.
            MainViewModel.Workspace.CurrentM10Document.JumpToLine(lineNum, -1, -1);
        }

        #endregion

    }

}
