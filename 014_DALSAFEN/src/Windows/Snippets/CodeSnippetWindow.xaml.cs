/*
 * Provides a window for editing snippets: it loads the Smali highlighting definition from
 * resources into the editor, asks SnippetManager to load snippets, and shows the content of
 * CurrentSnippet, writing edits back and flagging them. Closing is cancelled when the manager's
 * change check returns false.
 */
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using DALSAFEN.Properties;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace DALSAFEN.Windows.Snippets
{
	/// <summary>
	/// Interaction logic for CodeSnippetWindow.xaml
	/// </summary>
	public partial class CodeSnippetWindow : Window
	{
		public CodeSnippetViewModel CurrentSnippet { get; set; }

		public CodeSnippetWindow()
		{
			InitializeComponent();

			using (XmlReader reader = new XmlTextReader(new StringReader(global::DALSAFEN.Properties.Resources.SmaliSyntax)))
			{
				textEditor.SyntaxHighlighting = HighlightingLoader.Load(reader, HighlightingManager.Instance);
			}

			SnippetManager.LoadSnippets();
		}

		private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (CurrentSnippet != null)
				textEditor.Text = CurrentSnippet.Content;
			else
				textEditor.Clear();

			// With no snippet selected, the editor is disabled so it cannot take typing.
			textEditor.IsEnabled = CurrentSnippet != null;
		}

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			SnippetManager.AddNewSnippet();
		}

		private void btnDeleteClick(object sender, RoutedEventArgs e)
		{
			if (CurrentSnippet == null)
				return;

			SnippetManager.DeleteSnippet(CurrentSnippet);
		}

		private void textEditor_TextChanged(object sender, EventArgs e)
		{
			// The equality check stops the handler's own content load on selection from marking
			// the newly selected snippet as changed.
			if (CurrentSnippet != null && !CurrentSnippet.Content.Equals(textEditor.Text))
			{
				CurrentSnippet.Content = textEditor.Text;
				CurrentSnippet.IsChanged = true;
			}
		}

		private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!SnippetManager.CheckSnippetsForChanges())
				e.Cancel = true;
		}
	}
}
