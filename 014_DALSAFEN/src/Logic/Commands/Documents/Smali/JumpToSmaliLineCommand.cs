/*
 * Moves the active smali document to the offset of the structure element passed as parameter.
 * Nothing happens when the parameter is not a SmaliBaseElement or no smali document is open.
 */
using System.Windows.Input;
using SmaliStructure2.Base;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.Documents.Smali
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// RelayCommand to jump to a smali line
    /// </summary>
    public class JumpToSmaliLineCommand : Misc.BaseCommand
    {

        #region Instance

        private static ICommand _Instance;

        // ReSharper disable once UnusedMember.Local
        private JumpToSmaliLineCommand() : base(false) { }

        public static ICommand Instance
        {
            get
            {
                // Created on first access and shared by all callers afterwards.
                return _Instance ?? (_Instance = new JumpToSmaliLineCommand());
            }
        }
        
        #endregion

        #region Execute, CanExecute and/or EventHandlers

        public override void Execute(object parameter) {
            LogUsage();

            SmaliBaseElement targetSmaliElement = parameter as SmaliBaseElement;
            if (targetSmaliElement == null) return;
            if (MainViewModel.Workspace.CurrentSmaliDocument == null) return;

            // The element's offset is given for both positional arguments, with -1 as the last.
            // How these are applied is decided by JumpToOffset.
            MainViewModel.Workspace.CurrentSmaliDocument.JumpToOffset(targetSmaliElement.Offset, targetSmaliElement.Offset, -1);
        }

        #endregion

    }

}
