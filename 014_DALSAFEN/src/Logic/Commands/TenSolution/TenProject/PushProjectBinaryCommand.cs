/*
 * Pushes a project's built package by running its PushApk on a thread-pool thread, so the calling
 * thread is not blocked while the push runs.
 */
#region USINGS

using System.Threading.Tasks;
using System.Windows.Input;
using LogFramework;
using DALSAFEN.Logic.Commands.Misc;
using DALSAFEN.Logic.TenSolution.TenProject;

#endregion

namespace DALSAFEN.Logic.Commands.TenSolution.TenProject
{
    public class PushProjectBinaryCommand : BaseCommand
    {
        #region SINGLETON

        private static ICommand _Instance;

        private PushProjectBinaryCommand()
            : base(false)
        {
        }

        public static ICommand Instance
        {
            get
            {
                return _Instance ?? (_Instance = new PushProjectBinaryCommand());
            }
        }

        #endregion

        #region OVERRIDES ICommand

        /// <summary>
        /// async void, so Execute hands control back as soon as the push starts; an exception from
        /// PushApk surfaces at this await, not in the caller.
        /// </summary>
        public override async void Execute(object parameter)
        {
            LogUsage();

            var proj = parameter as TenProjectViewModel;

            if (proj == null)
            {
                Logger.LogFatalError("No project to to push!!!");
                return;
            }

            await Task.Run(() => proj.PushApk());
        }

        #endregion
    }
}
