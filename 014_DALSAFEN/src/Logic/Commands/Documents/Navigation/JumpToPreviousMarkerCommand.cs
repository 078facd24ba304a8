using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Documents.Navigation
{
    /// <summary>
    /// Moves the caret of the current document to its previous marked line.
    /// </summary>
    public class JumpToPreviousMarkerCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private JumpToPreviousMarkerCommand()
            : base(true)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new JumpToPreviousMarkerCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage();
            // Called from key and mouse handlers without CanExecute, so no open document is fine.
            if (MainViewModel.Workspace.CurrentDocument != null)
                MainViewModel.Workspace.CurrentDocument.JumpToPreviousMarker();
        }

        public override bool CanExecute(object parameter)
        {
            return MainViewModel.Workspace.CurrentDocument != null;
        }

        #endregion
    }
}
