/*
 * The content of the hover pop-up: an 80-by-80 control that draws the elements of one line using
 * the margin's own layout, scaled up to fill the square. A mouse release becomes a click on the
 * element under the pointer. The owning pop-up supplies the elements and is closed before that
 * element's click handler runs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DALSAFEN.Windows.Documents.Base.MultiPurposeBar
{
    public class MultiPurposeBarElementRenderPanel : Control
    {
        /// <summary>
        /// This is the side of the square; its half, 40, is the split point
        /// GetBarElementFromPosition tests against.
        /// </summary>
        public const int Size = 80;

        private List<IBarElement> Elements;
        private MultiPurposeBarPopUp Parent;

        public MultiPurposeBarElementRenderPanel(MultiPurposeBarPopUp parent)
        {
            Parent = parent;

            MouseUp += MultiPurposeBarPopUp_MouseUp;
            Width = Height = Size;
            Cursor = Cursors.Hand;
        }

        public void SetElements(IEnumerable<IBarElement> elements)
        {
            // The elements are copied into a new list, so later changes to the caller's collection
            // do not alter what is drawn.
            Elements = new List<IBarElement>();
            Elements.AddRange(elements);

            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var counter = 0;
            foreach (var element in Elements)
            {
                // A vertical centre of 40 and a left margin of 0 spread the layout across the
                // whole square.
                element.Render(drawingContext, MultiPurposeBarMargin.GetRenderRect(40, 0, Size, Elements.Count, counter));
                counter++;
            }
        }

        private void MultiPurposeBarPopUp_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var selectedPos = e.GetPosition(this);

            var element = GetBarElementFromPosition(selectedPos);
            if(element == null)
            {
                return;
            }

            // The pop-up is closed before the click handler runs, because for colour elements that
            // handler opens a modal picker.
            Parent.Close();
            element.HandleClick();
        }

        private IBarElement GetBarElementFromPosition(Point pos)
        {
            var index = -1;
            // This mirrors the layouts of GetRenderRect. One element fills the square, and two
            // split it into left and right halves. With three, two sit on top and one is centred
            // below between x 20 and 60; a click beside that lower one leaves the index at -1 and
            // returns null. Four or more use a 2×2 grid.
            switch(Elements.Count)
            {
                case 1:
                    index = 0;
                    break;
                case 2:
                    index = pos.X < 40 ? 0 : 1;
                    break;
                case 3:
                    if(pos.Y < 40)
                    {
                        index = pos.X < 40 ? 0 : 1;
                    }
                    else if(pos.X >= 20 && pos.X <= 60)
                    {
                        index = 2;
                    }
                    break;
                default:
                    if(pos.Y < 40)
                    {
                        index = pos.X < 40 ? 0 : 1;

                    }
                    else
                    {
                        index = pos.X < 40 ? 2 : 3;
                    }
                    break;
            }

            if(index < 0)
            {
                return null;
            }

            return Elements[index];
        }
    }
}
