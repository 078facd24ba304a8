/*
 * Shows the shared find-and-replace manager in its find-in-files mode. The manager is looked up as
 * the "FRep" resource from the main window's parent and cached once it is found. Until then, every
 * access repeats the lookup and throws if the resource is missing.
 */
using System;
using System.Windows;
using System.Windows.Input;

using DALSAFEN.Windows.FindReplace;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.Home.Search
// ReSharper restore CheckNamespace
{

    /// <summary>
    /// RelayCommand for the Search / Find in all files command
    /// </summary>
    public class FindInAllFilesCommand : Misc.BaseCommand
    {

        #region Instance

        private static ICommand _Instance;

        // ReSharper disable once UnusedMember.Local
        private FindInAllFilesCommand() : base(false) { }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new FindInAllFilesCommand());
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Holds the manager after the first successful lookup; stays null for as long as the
        /// resource cannot be found.
        /// </summary>
        private FindReplaceMgr _Manager;
        private FindReplaceMgr Manager
        {
            get
            {
                if (_Manager == null)
                {
                    // TryFindResource returns null for a missing key; a resource of another type
                    // also fails the type check and leaves the cache empty.
                    object resource = MainViewModel.Parent.TryFindResource("FRep");
                    if (resource is FindReplaceMgr)
                    {
                        _Manager = resource as FindReplaceMgr;
                    }
                }

                if (_Manager != null)
                {
                    return _Manager;
                }

                // A plain Exception; Execute does not catch it, so it reaches whoever invoked the
                // command.
                throw new Exception("Can't find SearchReplaceManager!");
            }
        }

        #endregion

        #region Execute, CanExecute and/or EventHandlers

        public override void Execute(object parameter)
        {
            LogUsage();

            // Touching Manager here can throw before anything is shown.
            Manager.ShowAsFindInFiles();
        }

        #endregion

    }

}
