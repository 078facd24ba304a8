/*
 * A modal single-line text prompt. RequestInput shows a message and preset text, then returns the
 * entered text after OK or Return, or null after Cancel, Escape or closing the window; empty input
 * can't be confirmed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Utilities;

namespace DALSAFEN.Windows.Misc
{
  /// <summary>
  /// Interaktionslogik für InputBoxWindow.xaml
  /// </summary>
  public partial class InputBoxWindow : Window
  {
    private string Message
    {
      set
      {
        txtMessage.Text = value;
      }
    }

    private string Input
    {
      get
      {
        return tbxInput.Text;
      }
      set
      {
        tbxInput.Text = value;
      }
    }

    /// <summary>
    /// Set only when Return goes down inside the text box, so a Return pressed before the box had
    /// focus does not confirm the dialog when released.
    /// </summary>
    private bool returnKeyDown;

    public InputBoxWindow()
    {
      InitializeComponent();
      tbxInput.PreviewKeyDown += (s, e) => { if (e.Key == Key.Return) returnKeyDown = true; };
    }

    public static string RequestInput(string message, string defaultInput = "")
    {
      InputBoxWindow Window = new InputBoxWindow();
      Window.Message = message;
      Window.Input = defaultInput;

      bool? result = Window.ShowDialog();

      // ShowDialog gives null or false for any close other than OK, so only DialogResult true
      // returns the text, and a returned string is never empty.
      bool Success = (result != null && result.Value);

      return Success ? Window.Input : null;
    }

    private void window_SourceInitialized_1(object sender, EventArgs e)
    {
      GlassHelper.ExtendGlassFrame(this, new Thickness(-1));

      // With the preset text selected, the user can replace it by typing straight away.
      tbxInput.SelectAll();
      tbxInput.Focus();
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      RequestOKClose();
    }

    private void RequestOKClose()
    {
      // The dialog stays open on empty input, so OK can never produce an empty result.
      if (string.IsNullOrEmpty(Input))
      {
        MessageBox.Show("Please enter a valid text!", "Enter text", MessageBoxButton.OK, MessageBoxImage.Error);

        return;
      }

      DialogResult = true;
      Close();
    }

    private void CloseCancel()
    {
      DialogResult = false;
      Close();
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      CloseCancel();
    }

    private void tbxInput_KeyUp_1(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return && returnKeyDown)
      {
        // The flag is cleared before closing so that each press confirms at most once.
        returnKeyDown = false;
        RequestOKClose();
      }
    }

    private void window_PreviewKeyUp_1(object sender, KeyEventArgs e)
    {
      // Escape is handled in the window's preview event, so it cancels whichever control has
      // focus.
      if (e.Key == Key.Escape)
      {
        CloseCancel();
      }
    }
  }
}
