using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Documents.Navigation
{
    /// <summary>
    /// Marks the current line of the current document, or removes its mark.
    /// </summary>
    public class MarkCurrentLineCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private MarkCurrentLineCommand()
            : base(true)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new MarkCurrentLineCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage();
            // Called from key and mouse handlers without CanExecute, so no open document is fine.
            if (MainViewModel.Workspace.CurrentDocument != null)
                MainViewModel.Workspace.CurrentDocument.ToggleMarkCurrentLine();
        }

        public override bool CanExecute(object parameter)
        {
            return MainViewModel.Workspace.CurrentDocument != null;
        }

        #endregion
    }
}
