using System.Windows.Input;
using DALSAFEN.Windows.MainWindow.ViewModel;

// ReSharper disable CheckNamespace
namespace DALSAFEN.Logic.Commands.SearchResults
// ReSharper restore CheckNamespace
{

    /// <summary>
    /// Relayscommand to clear the search result list
    /// </summary>
    public class ClearSearchResultCommand : Misc.BaseCommand
    {

        #region Instance

        private static ICommand _Instance;
        // ReSharper disable once UnusedMember.Local
        private ClearSearchResultCommand() : base(false) { }

        public static ICommand Instance {
            get {
                return _Instance ?? ( _Instance = new ClearSearchResultCommand() );
            }
        }

        #endregion

        #region Execute, CanExecute and/or EventHandlers

        /// <summary>
        /// Empties the search result list shown in the workspace. It takes no parameter and asks
        /// for no confirmation.
        /// </summary>
        public override void Execute(object parameter)
        {
            LogUsage();

            MainViewModel.Instance.Workspace.SearchResults.Clear();
        }

        #endregion

    }

}
