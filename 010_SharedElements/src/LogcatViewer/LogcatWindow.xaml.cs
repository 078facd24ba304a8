/*
 * Shows logcat text from a LogcatViewModel in an AvalonEdit editor and wires the window's buttons
 * to the view model's listener, clear, load and save operations. The constructor creates the view
 * model, subscribes to its LogcatChanged event, builds the UI, attaches a colorizing line
 * transformer and gives it to the view model. Each change replaces the whole editor text on the UI
 * thread and, while AutoScroll is on, scrolls to the end. ToggleButtonText is reset wherever the
 * listener is started or stopped, so the button label follows the running state.
 */
using ICSharpCode.AvalonEdit;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using Utilities;

namespace SharedElements.LogcatViewer
{
	/// <summary>
	/// Interaction logic for LogcatWindow.xaml
	/// </summary>
	public partial class LogcatWindow : Window, INotifyPropertyChanged
	{
		private const string StartButtonText = "Start logcat receiver";
		private const string StopButtonText = "Stop logcat receiver";

		public LogcatViewModel LogcatViewModel { get; private set; }

		public event PropertyChangedEventHandler PropertyChanged;

		private bool _AutoScroll;
		public bool AutoScroll
		{
			get { return _AutoScroll; }
			// Setting this raises PropertyChanged so bindings refresh; only this class can set it.
			private set { _AutoScroll = value; PropertyChange("AutoScroll"); }
		}

		private string _ToggleButtonText;
		public string ToggleButtonText
		{
			get { return _ToggleButtonText; }
			set
			{
				_ToggleButtonText = value;
				PropertyChange("ToggleButtonText");
			}
		}

		public LogcatWindow()
		{
			LogcatViewModel = new LogcatViewModel();

			ToggleButtonText = StartButtonText;

			LogcatViewModel.Initialize();
			LogcatViewModel.LogcatChanged += LogcatViewModel_LogcatChanged;

			// Creates texteditor, so it must run before the transformer is attached to it below.
			InitializeComponent();

			AutoScroll = true;

			LogcatColorizerLineTransformer transformer = new LogcatColorizerLineTransformer(texteditor.Document);
			texteditor.TextArea.TextView.LineTransformers.Add(transformer);
			LogcatViewModel.Transformer = transformer;

			// Runs last, once texteditor exists and the transformer is attached, since any
			// LogcatChanged raised from here writes to texteditor.
			LogcatViewModel.LoadHelpText();
		}

		void LogcatViewModel_LogcatChanged()
		{
			// The event can come from the receiver thread; Invoke runs the update on the UI thread
			// and blocks the caller until it finishes.
			Dispatcher.Invoke(() =>
			{
				texteditor.Text = LogcatViewModel.LogcatText;

				// Redraw once as coloring is not done when text is set the first time
				texteditor.TextArea.TextView.Redraw();

				if (AutoScroll)
				{
					texteditor.ScrollToEnd();
				}
			});
		}

		private void Toggle_Click(object sender, RoutedEventArgs e)
		{
			if (!LogcatViewModel.IsRunning)
			{
				LogcatViewModel.StartListener();
				ToggleButtonText = StopButtonText;
			}
			else
			{
				LogcatViewModel.StopListener();
				ToggleButtonText = StartButtonText;
			}
		}

		private void Clear_Click(object sender, RoutedEventArgs e)
		{
			LogcatViewModel.ClearEntries();
		}

		private void LoadLogcatFromFile_Click(object sender, RoutedEventArgs e)
		{
			ShowDialogResult dialog = Utilities.FileSystem.ShowOpenFileDialog("*.*", "All files", "", "", false);
			if (!dialog.Result)
				return;

			// Loading a file stops the listener and resets the label to match the stopped state.
			LogcatViewModel.StopListener();
			ToggleButtonText = StartButtonText;
			LogcatViewModel.LoadLogcatFromFile(dialog.Path);
		}

		private void SaveFilteredLogcatToFile_Click(object sender, RoutedEventArgs e)
		{
			ShowDialogResult dialog = Utilities.FileSystem.ShowSaveFileDialog("*.txt", "Text files", "", "");
			if (!dialog.Result)
				return;

			// The true flag is the only difference from the complete save below.
			LogcatViewModel.SaveLogcatToFile(dialog.Path, true);
		}

		private void SaveCompleteLogcatToFile_Click(object sender, RoutedEventArgs e)
		{
			ShowDialogResult dialog = Utilities.FileSystem.ShowSaveFileDialog("*.txt", "Text files", "", "");
			if (!dialog.Result)
				return;

			LogcatViewModel.SaveLogcatToFile(dialog.Path, false);
		}

		private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Make sure receiver thread is stopped when closing this window
			LogcatViewModel.StopListener();
		}

		private void PropertyChange(string name)
		{
			// Null when nothing has subscribed yet.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
