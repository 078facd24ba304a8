/*
 * Opens the replace dialog of the FindReplaceMgr kept as the "FRep" resource, enabled only while
 * the current document has a text editor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.FindReplace;

namespace DALSAFEN.Logic.Commands.Home.Search
{
    public class ReplaceCommand : BaseCommand
    {
        private static ICommand _Instance;
        private FindReplaceMgr _Manager;
        private ReplaceCommand() : base(true)
        {
        }

        /// <summary>
        /// Repeats the resource lookup on every read and overwrites _Manager when it finds a
        /// manager. A failed later lookup still returns the last manager found; it throws only when
        /// none was ever found.
        /// </summary>
        private FindReplaceMgr Manager
        {
            get
            {
                object findRepl = MainViewModel.Parent.TryFindResource("FRep");
                if (findRepl is FindReplaceMgr)
                {
                    _Manager = findRepl as FindReplaceMgr;
                }
                if (_Manager == null)
                {
                    throw new Exception("Can't find SearchReplaceManager!");
                }
                else
                {
                    return _Manager;
                }
            }
        }

        public static ICommand Instance => _Instance ?? (_Instance = new ReplaceCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            Manager.ShowAsReplace();
        }

        /// <summary>
        /// Both the document and its text editor must exist, so the dialog cannot open with nothing
        /// to search.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return MainViewModel.Workspace.CurrentDocument != null && MainViewModel.Workspace.CurrentDocument.HasTextEditor();
        }
    }
}
