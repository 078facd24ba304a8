/*
 * Removes one apktool framework, passed in as the command parameter, through the ApkTool wrapper.
 * The command exists once, created on the first read of Instance.
 */
using System.Windows.Input;
using ToolWrapper.ApkTool;
using DALSAFEN.Logic.Commands.Misc;

namespace DALSAFEN.Logic.Commands.Backstage.ApkToolCommands
{
    public class DeleteFrameworkCommand : BaseCommand
    {
        #region Factory Variables

        private static ICommand _Instance = null;

        #endregion

        #region Constructor and Factory

        private DeleteFrameworkCommand() 
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get { return _Instance ?? (_Instance = new DeleteFrameworkCommand()); }
        }

        #endregion

        #region BaseCommand Methods

        public override void Execute(object parameter)
        {
            LogUsage("d:\\Android\\Ten Studio\\M10Editor\\Logic\\Commands\\Backstage\\ApkToolCommands\\DeleteFrameworkCommand.cs");
            // Null, or any parameter that is not an ApkToolFrameworkViewModel, makes the command
            // do nothing, with no log entry.
            if (parameter is ApkToolFrameworkViewModel)
                ApkTool.RemoveFramework(parameter as ApkToolFrameworkViewModel);
        }

        #endregion
    }
}
