/*
 * Moves to the next match through the FindReplaceMgr kept as the "FRep" resource, enabled only
 * while the current document has a text editor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.FindReplace;

namespace DALSAFEN.Logic.Commands.Home.Search
{
    public class FindNextCommand : BaseCommand
    {
        private static ICommand _Instance;
        private FindReplaceMgr _Manager;
        private FindNextCommand() : base(true)
        {
        }

        /// <summary>
        /// Repeats the resource lookup on every read and overwrites _Manager whenever it finds a
        /// manager. If a later lookup fails, the last manager found is still returned; it throws
        /// only when no lookup has ever succeeded.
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

        public static ICommand Instance => _Instance ?? (_Instance = new FindNextCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            Manager.FindNext(false);
        }

        public override bool CanExecute(object parameter)
        {
            return MainViewModel.Workspace.CurrentDocument != null && MainViewModel.Workspace.CurrentDocument.HasTextEditor();
        }
    }
}
