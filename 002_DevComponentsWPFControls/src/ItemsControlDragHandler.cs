/*
 * Supplies drag data for ItemsControl sources and removes it from the source after a move. On
 * first read, Data becomes a copied object[] of the current selection of a MultiSelector or
 * ListBox. With no selection, Data is the single item whose container lies under the drag start.
 * The value is cached until OnDragComplete clears it, so it is resolved again for the next drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Drag handler that supports ItemsControl controls.
    /// </summary>
    public class ItemsControlDragHandler : DragHandler
    {
        #region Implementation

        private object _Data = null;

        #endregion

        #region Internal Implementation

        public override object Data
        {
            get
            {
                if (_Data == null)
                    SetData();
                return _Data; 
            }
        }

        /// <summary>
        /// Set only when the single-container path in SetData runs; selection-based drags leave it
        /// unchanged.
        /// </summary>
        public UIElement DataContainer { get; private set; }
        /// <summary>
        /// Called when drag operation has been completed.
        /// </summary>
        protected override void OnDragComplete()
        {
            // Clearing the cache makes the next drag read the selection or container again instead
            // of reusing this drag's data.
            _Data = null;
            base.OnDragComplete();
        }

        /// <summary>
        /// Removes data from drag source
        /// </summary>
        protected internal override void RemoveDataFromSource()
        {
            ItemsControl itemsControl = (ItemsControl)DragSource;

            // Only object[] counts as multiple items, matching the arrays SetData builds from a
            // selection.
            if (Data is object[])
            {
                foreach (object o in (System.Collections.IEnumerable)Data)
                    RemoveItemFromSource(itemsControl, o);
            }
            else
                RemoveItemFromSource(itemsControl, Data);
        }

        private static void RemoveItemFromSource(ItemsControl itemsControl, object data)
        {
            // The bound ItemsSource list is edited when it is an IList, because WPF does not allow
            // changes to Items while ItemsSource is in use. Items not in the list are skipped.
            System.Collections.IList list = itemsControl.ItemsSource as System.Collections.IList;
            if (list == null)
                list = itemsControl.Items;
            if (list.Contains(data))
                list.Remove(data);
        }

        #endregion

        #region Implementation
        private void SetData()
        {
            ItemsControl itemsControl = (ItemsControl)DragSource;
            if (itemsControl is MultiSelector)
            {
                MultiSelector selector = (MultiSelector)itemsControl;
                if (selector.SelectedItems != null && selector.SelectedItems.Count > 0)
                {
                    // The selection is copied into a new array, so selection changes during the
                    // drag do not change the dragged set.
                    object[] selection = new object[selector.SelectedItems.Count];
                    selector.SelectedItems.CopyTo(selection, 0);
                    _Data = selection;
                    return;
                }
            }
            else if(itemsControl is ListBox)
            {
                ListBox listBox = (ListBox) itemsControl;
                if (listBox.SelectedItems != null && listBox.SelectedItems.Count > 0)
                {
                    object[] selection = new object[listBox.SelectedItems.Count];
                    listBox.SelectedItems.CopyTo(selection, 0);
                    _Data = selection;
                    return;
                }
            }

            // With no selection, the item of the container holding the original drag source is
            // used. Data stays null when no container is found.
            DataContainer = itemsControl.ContainerFromElement(OriginalDragSource) as UIElement;
            if (DataContainer != null)
                _Data = itemsControl.ItemContainerGenerator.ItemFromContainer(DataContainer);
        }

        #endregion
    }
}
