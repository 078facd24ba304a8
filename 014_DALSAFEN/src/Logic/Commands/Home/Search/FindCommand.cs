/*
 * Opens the find dialog of the FindReplaceMgr kept as the "FRep" resource reachable from the main
 * window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.FindReplace;

namespace DALSAFEN.Logic.Commands.Home.Search
{
    public class FindCommand : BaseCommand
    {
        private static ICommand _Instance;
        private FindReplaceMgr _Manager;
        private FindCommand() : base(false)
        {
        }

        /// <summary>
        /// Looked up once and cached in _Manager, so later reads skip the resource search. Until a
        /// lookup finds a FindReplaceMgr, each read throws instead of returning null, and Execute
        /// passes that exception on.
        /// </summary>
        private FindReplaceMgr Manager
        {
            get
            {
                if (_Manager == null)
                {
                    // TryFindResource returns null when no resource has that key, which fails the
                    // type test below.
                    object findRepl = MainViewModel.Parent.TryFindResource("FRep");
                    if (findRepl is FindReplaceMgr)
                    {
                        _Manager = findRepl as FindReplaceMgr;
                    }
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

        public static ICommand Instance => _Instance ?? (_Instance = new FindCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            Manager.ShowAsFind();
        }
    }
}
