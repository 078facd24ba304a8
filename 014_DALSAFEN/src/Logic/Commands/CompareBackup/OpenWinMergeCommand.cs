/*
 * Offers one shared command that, after LogUsage, hands off to ToolWrapper's
 * WinMergeTool.OpenWinMerge. It ignores its parameter and is created on the first read of
 * Instance.
 */
using System.Windows.Input;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.CompareBackup 
{
    public class OpenWinMergeCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        private OpenWinMergeCommand() : base(false)
        {
        }

        public static ICommand Instance 
        { 
            get 
            {
                return _Instance ?? (_Instance = new OpenWinMergeCommand()); } 
            }

        #endregion


        #region Public methods

        public override void Execute(object parameter)
        {
            LogUsage();
            ToolWrapper.WinMergeTool.OpenWinMerge();
        }

        #endregion
    }
}
