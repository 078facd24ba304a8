namespace DALSAFEN.Logic.Commands.Misc
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using SatisfactionTracker;
    using Windows.MainWindow.ViewModel;

    /// <summary>
    /// Base Command for all commands in this app.
    /// </summary>
    public abstract class BaseCommand : ICommand
    {
        /// <summary>
        /// GUI Thread scheduler
        /// </summary>
        private readonly TaskScheduler GuiScheduler;

        /// <summary>
        /// OnCanExecuteChanged IEventHandler for this command.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>Initializes a new instance of the <see cref="BaseCommand" /> class. 
        /// Implements ICommand
        /// </summary>
        /// <param name="needsCanExecuteChangeUpdate">Sepcifies whether this command should respond to
        /// command re-evaluation requests that come through the central command manager</param>
        protected BaseCommand(bool needsCanExecuteChangeUpdate)
        {
            // Captures the scheduler of the constructing thread, so commands must be created on
            // the UI thread. Without a current synchronization context this call throws
            // InvalidOperationException.
            this.GuiScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            if (needsCanExecuteChangeUpdate)
            {
                // The workspace event now holds a reference to this command.
                MainViewModel.Workspace.CanExecuteUpdateRequested +=
                    this.Commands_CanExecuteUpdateRequested;
            }
        }

        /// <summary>
        /// Gets Main View Model.
        /// </summary>
        protected static MainViewModel MainViewModel
        {
            get { return MainViewModel.Instance; }
        }

        /// <summary>Execute method for this command.
        /// It should read from the UI and execute the action
        /// </summary>
        /// <param name="parameter">User supplied Parameter</param>
        public abstract void Execute(object parameter);

        /// <summary>Method to consume command manager's CanExecuteUpdateRequested event
        /// Just raises CanExecuteChanged event for this command
        /// </summary>
        private void Commands_CanExecuteUpdateRequested()
        {
            this.CanExecuteChange();
        }

        /// <summary>Method to trigger Change events for this command.
        /// Anyone listening to this command's CanExecute Change will get refreshed.
        /// </summary>
        private void CanExecuteChange()
        {
            Task task = new Task(
                () =>
                    {
                        if (this.CanExecuteChanged != null)
                        {
                            this.CanExecuteChanged(this, new EventArgs());
                        }
                    });

            // Queues the raise on the UI thread, so listeners may touch controls even when an
            // update is requested from a worker thread. It returns before the handlers run.
            task.Start(this.GuiScheduler);
        }

        /// <summary>
        /// Log usage of this command
        /// </summary>
        /// <param name="filePath">File that is calling this function</param>
        protected static void LogUsage([CallerFilePath] string filePath = "")
        {
            // The compiler fills in the caller's source path, e.g. "...\OpenCommand.cs" is logged
            // as "OpenCommand". Callers should pass no argument.
            string commandName = Path.GetFileNameWithoutExtension(filePath);
            SatisfactionLogger.TrackCommand(commandName);
        }

        /// <summary>Method to supply to UIs to decide on cmd availabilty.
        /// </summary>
        /// <param name="parameter">User supplied Parameter</param>
        /// <returns>True if command can be executed</returns>
        public virtual bool CanExecute(object parameter)
        {
            // By default a command is always available. Override this to restrict it.
            return true;
        }
    }
}
