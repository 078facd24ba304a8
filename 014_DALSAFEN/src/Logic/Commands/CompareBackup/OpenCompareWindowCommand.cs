/*
 * Opens the non-modal compare window, but only when a solution with at least one project is
 * loaded. Otherwise it shows a message and stops. Closing the compare window brings the main
 * window back to the front.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Windows.Compare;

namespace DALSAFEN.Logic.Commands.CompareBackup 
{
    public class OpenCompareWindowCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        private OpenCompareWindowCommand() : base(false)
        {
        }

        public static ICommand Instance 
        { 
            get 
            {
                return _Instance ?? (_Instance = new OpenCompareWindowCommand()); } 
            }

        #endregion

        #region Public methods

        public override void Execute(object parameter)
        {
            LogUsage();
            // The null check comes first, so SolutionProjects is read only when a solution exists.
            // A solution with no projects is treated the same as no solution.
            if (MainViewModel.Workspace.Solution == null || MainViewModel.Workspace.Solution.SolutionProjects.Count < 1)
            {
                MessageBox.Show("You don't have any projects loaded.\r\nPlease load or create a project first.", "No solution loaded",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            var compareWindow = new CompareWindow();
            compareWindow.Closed += (s, e) =>
                           {
                               MainViewModel.Parent.BringMainWindowToFront();
                           };
            compareWindow.Show();
        }

        #endregion
    }
}
