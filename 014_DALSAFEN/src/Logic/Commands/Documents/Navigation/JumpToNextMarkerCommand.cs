using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Documents.Navigation
{
    /// <summary>
    /// Moves the caret of the current document to its next marked line.
    /// </summary>
    public class JumpToNextMarkerCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private JumpToNextMarkerCommand()
            : base(true)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new JumpToNextMarkerCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage();
            // Called from key and mouse handlers without CanExecute, so no open document is fine.
            if (MainViewModel.Workspace.CurrentDocument != null)
                MainViewModel.Workspace.CurrentDocument.JumpToNextMarker();
        }

        public override bool CanExecute(object parameter)
        {
            return MainViewModel.Workspace.CurrentDocument != null;
        }

        #endregion
    }
}
