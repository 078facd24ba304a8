/*
 * Offers one shared command that, after LogUsage, calls ApkTool.LoadFrameworks to reload the
 * framework list. It ignores its parameter and is created on the first read of Instance.
 */
using System.Windows.Input;
using LogFramework;
using ToolWrapper.ApkTool;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Backstage.ApkToolCommands 
{
    public class RefreshFrameworksCommand : BaseCommand 
    {
        #region Singleton

        private static ICommand _Instance;

        private RefreshFrameworksCommand() : base(false)
        {
        }

        public static ICommand Instance { get { return _Instance ?? (_Instance = new RefreshFrameworksCommand()); } }

        #endregion

        #region Overrides of BaseCommand

        public override void Execute(object parameter)
        {
            LogUsage();
            ApkTool.LoadFrameworks();
        }

        #endregion
    }
}
