using System;
using System.Windows;
using Utilities;
using LogFramework;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TaskFramework {
	/// <summary>
	/// The result of the task that has completed
	/// </summary>
	public enum TaskResult {
		/// <summary>
		/// Set when a task completes; NotDefined covers a task with no reported outcome.
		/// </summary>
		Success,
		Failed,
		NotDefined
	}
	/// <summary>
	/// The current state of the task
	/// </summary>
	public enum TaskStatus {
		RunningIndeterminate,
		RunningProgress,
		Finished
	}


	/// <summary>
	/// Provides APIs to register a task to inform the user of the status of a long-running operation
	/// </summary>
	public static class TaskManager {
		#region Private Properties
		/// <summary>
		/// The object used to lock the Tasks list
		/// </summary>
		private static Object _locker = null;
		#endregion

		#region Public Properties
		/// <summary>
		/// The current list of tasks
		/// Used by the TaskPane UI to display a live list of the current task statuses
		/// </summary>
		public static ThreadSafeObservableCollection<AsyncTask> Tasks { get; private set; }

		/// <summary>
		/// The properties of the TaskManager
		/// Used by the TaskPane UI to change the taskbar button state and progress
		/// </summary>
		public static TaskManagerProperties Properties { get; private set; }

		/// <summary>
		/// An event handler that is triggered when a Task is started or dismissed
		/// </summary>
		public static event Action TaskListChanged;
		#endregion

		#region Private Methods
		/// <summary>
		/// Registers a task to be used by the developer
		/// </summary>
		/// <param name="name">The name of the task used for a description to the user</param>
		/// <param name="action">The action to run (usually a lambda)</param>
		/// <returns>The initialized AsyncTask object</returns>
		private static AsyncTask RegisterTask(String name, Action<AsyncTask> action) {
			//Create the task
			var task = new AsyncTask(name, TaskStatus.RunningIndeterminate);
			//Check if the action is null
			if (action != null) {
				//Create the interim task holding the action
				Task actionTask = null;
				// The lambda captures the AsyncTask so the action can report progress on the same
				// object the caller receives; the Task is only created here, not started.
				actionTask = new Task(() => {
					try {
						action(task);
					} catch (Exception ex) {
						Logger.LogFatalError("Task '" + name + "' failed: " + ex.Message);
						task.FinishTask(result: TaskResult.Failed);
					}
				});
				//Create the inner task
				task.SetTask(actionTask);
			}
			//Register the PropertyChange event of the task so we can pass it up
			task.PropertyChanged += asyncTask_PropertyChanged;

			//Lock the collection and add the task
			lock (_locker) {
				// Adding and raising TaskListChanged inside the same lock keeps listeners and the
				// taskbar properties from seeing a list between two concurrent changes.
				Tasks.Add(task);
				OnTaskListChanged();
			}

			//Return the task
			return task;
		}


		/// <summary>
		/// Updates the TaskManager.Properties based on the current state of each task
		/// </summary>
		private static void UpdateProperties() {
			// Requires Initialize to have run first; before that Properties is null.
			Properties.UpdateProperties();
		}
		/// <summary>
		/// Triggers the TaskListChanged action
		/// </summary>
		private static void OnTaskListChanged() {
			if (TaskListChanged != null)
				TaskListChanged();
			// Properties are recomputed after every add or remove, so the taskbar state follows
			// the list even when no task's Status changes.
			UpdateProperties();
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Sets up the TaskManager
		/// </summary>
		/// <param name="info">The Taskbar Item Info that the task manager should control</param>
		public static void Initialize(System.Windows.Shell.TaskbarItemInfo info) {
			//Initialize the lock object
			_locker = new Object();
			//Create a new ThreadSafeObservableCollection
			Tasks = new ThreadSafeObservableCollection<AsyncTask>();
			//Create the Properties
			Properties = new TaskManagerProperties(info);
		}


		/// <summary>
		/// Starts a new indeterminate task
		/// </summary>
		/// <param name="name">The name of the task</param>
		/// <param name="action">The lambda to run</param>
		public static AsyncTask StartTask(String name, Action<AsyncTask> action = null) {
			//Register the task
			var task = RegisterTask(name, action);
			//Start the task
			task.Start();

			//Return the task
			return task;
		}

		/// <summary>
		/// Dismisses the current task (usually called by the DismissTask command)
		/// </summary>
		/// <param name="task">The task to dismiss</param>
		public static void DismissTask(AsyncTask task) {
			//Make sure the list of tasks contain the task
			if (!Tasks.Contains(task)) {
				// Dismissing a task that is not in the list, such as a second dismiss of the same
				// task, is logged and ignored rather than thrown.
				Logger.LogFatalError("Can't find task to dismiss!");
				return;
			}

			// Unhooking before FinalizeTask means any Status change raised while finalizing no
			// longer reaches UpdateProperties for a task that is about to leave the list.
			task.PropertyChanged -= asyncTask_PropertyChanged;
			task.FinalizeTask();
			//Lock the collection and remove the tasks
			lock (_locker) {
				Tasks.Remove(task);
				OnTaskListChanged();
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// When one of the tasks' properties change, update the manager's properties
		/// </summary>
		/// <param name="sender">The AsyncTask object</param>
		/// <param name="e">The event args</param>
		private static void asyncTask_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			// Only Status changes affect the taskbar state; other property changes, such as
			// progress values, do not trigger a recompute here.
			if (e.PropertyName == "Status")
				UpdateProperties();
		}
		#endregion
	}
}
