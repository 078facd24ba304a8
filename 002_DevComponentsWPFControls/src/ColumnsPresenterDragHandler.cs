/*
 * Supplies the item behind the column header where a drag starts, read on first access to Data. A
 * locked column, or a start point outside any ColumnPresenter, leaves Data null, so nothing is
 * dragged.
 */
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    internal sealed class ColumnsPresenterDragHandler : ItemsControlDragHandler
    {
        #region Private Variables

        private object _Data = null;

        #endregion

        #region Implementation

        public override object Data
        {
            get
            {
                // A null result is not stored, so each read of Data tries again.
                if (_Data == null)
                    SetData();
                return _Data;
            }
        }

        private void SetData()
        {
            ItemsControl itemsControl = (ItemsControl)DragSource;

            ColumnPresenter cp = itemsControl.ContainerFromElement(OriginalDragSource) as ColumnPresenter;
            if (cp != null && !cp.ColumnDefinition.IsLocked)
                _Data = itemsControl.ItemContainerGenerator.ItemFromContainer(cp);
        }

        #endregion
    }
}
