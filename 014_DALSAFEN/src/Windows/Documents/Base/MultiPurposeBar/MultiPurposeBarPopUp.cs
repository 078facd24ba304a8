/*
 * A WPF pop-up, placed relative to the margin, that hosts the enlarged element panel. Opening is
 * delayed by a configured time through a timeout token. Open and Close both cancel any pending
 * open first, so only the latest request takes effect. The panel keeps a reference back to this
 * pop-up so that it can close it before handling a click.
 */
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace DALSAFEN.Windows.Documents.Base.MultiPurposeBar
{
    public class MultiPurposeBarPopUp : Popup
    {
        private readonly MultiPurposeBarElementRenderPanel RenderChild;

        /// <summary>
        /// The token is set only while a delayed open is pending, and it is cleared when that open
        /// fires or is cancelled.
        /// </summary>
        private string OpenTimeOutToken;

        public MultiPurposeBarPopUp(UIElement placementTarget)
        {
            AllowsTransparency = true;
            Placement = PlacementMode.RelativePoint;
            PlacementTarget = placementTarget;

            RenderChild = new MultiPurposeBarElementRenderPanel(this);
            Child = RenderChild;
        }

        public void SetElements(IEnumerable<IBarElement> elements)
        {
            RenderChild.SetElements(elements);
        }

        public void SetPosition(double x, double y)
        {
            // The offsets put the panel's centre on (x, y): with x 9 and y 100, the panel's
            // top-left corner is at (-31, 60).
            HorizontalOffset = x - MultiPurposeBarElementRenderPanel.Size / 2;
            VerticalOffset = y - MultiPurposeBarElementRenderPanel.Size / 2;
        }

        public void Open()
        {
            if(!string.IsNullOrEmpty(OpenTimeOutToken))
            {
                Utilities.TimeoutHelper.DeleteTimeOut(OpenTimeOutToken);
            }

            OpenTimeOutToken = Utilities.TimeoutHelper.RegisterTimeOut(AppSettings.EditorSettings.Instance.MultiPurposeBarPopUpDelay, () =>
                                                                                                              {
                                                                                                                  // IsOpen is set through the Dispatcher because the
                                                                                                                  // timeout callback may run off the UI thread.
                                                                                                                  Dispatcher.Invoke(() =>
                                                                                                                                    {
                                                                                                                                        IsOpen = true;
                                                                                                                                        OpenTimeOutToken = null;
                                                                                                                                    });
                                                                                                              });
        }

        public void Close()
        {
            if(!string.IsNullOrEmpty(OpenTimeOutToken))
            {
                Utilities.TimeoutHelper.DeleteTimeOut(OpenTimeOutToken);
                OpenTimeOutToken = null;
            }

            if(!IsOpen)
            {
                return;
            }

            IsOpen = false;
        }

        public bool IsMouseOverPopup()
        {
            // This is true only while the pop-up is shown and the pointer is over it.
            return IsOpen && IsMouseOver;
        }
    }
}
