using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
  /// <summary>Represents a text box that has special behavior for grid controls.</summary>
  [DesignTimeVisible(false)]
  public class ContentEditingControlTextBox : TextBox
  {
    #region Private variables

    private bool _SpecialHandled;

    #endregion

    /// <summary>Constructor.</summary>
    public ContentEditingControlTextBox()
      : base()
    {
      // The handler is registered with handledEventsToo set to true, so it still runs after the
      // TextBox has marked the key handled.
      AddHandler(KeyDownEvent, new KeyEventHandler(HandleKeyDown), true);
    }

    #region Methods

    /// <summary>Called before <see cref="E:System.Windows.UIElement.MouseDown"/>.</summary>
    /// <param name="e">See <see cref="T:System.Windows.Input.MouseButtonEventArgs"/>.</param>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      base.OnMouseDown(e);
      // In read-only mode the press is left unhandled so the grid can still react to clicks on the
      // box.
      if (e.Handled && IsReadOnly)
        e.Handled = false;
    }

    /// <summary>Called before <see cref="E:KeyDown"/>; arrow keys at the text edges are passed on if directional navigation is set to continue.</summary>
    /// <param name="e">the arguments.</param>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      // The edge pass-through below applies only when directional navigation is set to Continue.
      if (KeyboardNavigation.GetDirectionalNavigation(this) != KeyboardNavigationMode.Continue)
      {
        base.OnPreviewKeyDown(e);
      }
      else
      {
        _SpecialHandled = false;
        // With no selection, Up and Down are always passed on. Left is passed on only at the start
        // of the text, and Right only at its end.
        if (e.Key == Key.Down && SelectionLength == 0)
          _SpecialHandled = true;
        else if (e.Key == Key.Up && SelectionLength == 0)
          _SpecialHandled = true;
        else if (e.Key == Key.Left && SelectionLength == 0 && SelectionStart == 0)
          _SpecialHandled = true;
        else if (e.Key == Key.Right && SelectionLength == 0 && Text != null && SelectionStart == Text.Length)
          _SpecialHandled = true;

        if (!_SpecialHandled)
          base.OnPreviewKeyDown(e);
      }
    }

    protected override bool HandlesScrolling
    {
      get
      {
        return true;
      }
    }

    private void HandleKeyDown(object sender, KeyEventArgs e)
    {
      base.OnKeyDown(e);

      if (!_SpecialHandled)
        return;

      _SpecialHandled = false;
      // The handled flag is cleared again after the base processing, so the arrow key keeps
      // bubbling to the grid's cell navigation.
      e.Handled = false;
    }

    #endregion
  }
}
