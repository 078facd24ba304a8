/*
 * Moves the editor of the active M10 document to the line reported by the M10 XML error passed as
 * parameter. Nothing happens when the parameter is not an M10XmlError or no M10 document is open.
 */
using System.Windows.Input;
using M10Framework;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.M10.Error
// ReSharper restore CheckNamespace
{

    /// <summary>
    /// RelayCommand for jumping to a M10 error
    /// </summary>
    public class JumpToM10ErrorCommand : Misc.BaseCommand {

        #region Instance

        private static ICommand _Instance;
        
        // ReSharper disable once UnusedMember.Local
        private JumpToM10ErrorCommand() : base(false) { }
        
        public static ICommand Instance {
            get {
                return _Instance ?? (_Instance = new JumpToM10ErrorCommand());
            }
        }

        #endregion

        #region Execute, CanExecute and/or EventHandlers
        
        public override void Execute(object parameter) {
            LogUsage();

            M10XmlError targetError = parameter as M10XmlError;
            if (targetError == null) return;

            var targetDocument = MainViewModel.Workspace.CurrentM10Document;
            if (targetDocument == null) return;

            // Search results pass the match start and length in the last two slots; here both are
            // -1, so only the line is given.
            targetDocument.JumpToLine(targetError.LineNumber, -1, -1);
        }

        #endregion

    }
}
