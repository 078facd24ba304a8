/*
 * Runs a quick search for the string passed as the command parameter, recording it in the
 * workspace before handing it to the FindReplaceMgr kept as the "FRep" resource. The command is
 * enabled only while the current document has a text editor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.FindReplace;

namespace DALSAFEN.Logic.Commands.Home.Search
{
    public class QuickFindCommand : BaseCommand
    {
        private static ICommand _Instance;
        private FindReplaceMgr _Manager;
        private QuickFindCommand() : base(true)
        {
        }

        /// <summary>
        /// Repeats the lookup on each read and keeps the last manager found; throws only if no
        /// lookup has ever succeeded.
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

        public static ICommand Instance => _Instance ?? (_Instance = new QuickFindCommand());

        public override void Execute(object parameter)
        {
            LogUsage();

            // The as cast yields null for a non-string parameter, so null, non-string and empty
            // parameters all end the command before anything is recorded or searched.
            string toSearch = parameter as string;
            if (string.IsNullOrEmpty(toSearch))
            {
                return;
            }
            // Registered before searching, so the term is recorded even if the manager lookup then
            // throws.
            MainViewModel.Workspace.RegisterQuicksearch(toSearch);
            Manager.QuickFind(toSearch);
        }

        public override bool CanExecute(object parameter)
        {
            return MainViewModel.Workspace.CurrentDocument != null && MainViewModel.Workspace.CurrentDocument.HasTextEditor();
        }
    } 
}
