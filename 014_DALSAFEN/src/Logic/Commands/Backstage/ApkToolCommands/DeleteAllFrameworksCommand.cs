/*
 * Removes every installed apktool framework through the ApkTool wrapper, with a wait cursor shown
 * for the length of that call. The command exists once, created on the first read of Instance and
 * reused after that.
 */
using System.Windows.Input;
using ToolWrapper.ApkTool;
using DALSAFEN.Logic.Commands.Misc;
using Utilities;

namespace DALSAFEN.Logic.Commands.Backstage.ApkToolCommands
{
    public class DeleteAllFrameworksCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private DeleteAllFrameworksCommand() 
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new DeleteAllFrameworksCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\Backstage\\ApkToolCommands\\DeleteAllFrameworksCommand.cs");
            // The cursor override is set before the synchronous removal call and reset right after
            // it, so the pointer shows busy only while RemoveAllFrameworks runs.
            MouseHelper.SetCursor(Cursors.Wait, true);
            ApkTool.RemoveAllFrameworks();
            MouseHelper.ResetCursorOverride();
        }

        #endregion
    }
}
