/*
 * Works out where dragged data lands in an AdvTree, draws the insertion marker there and performs
 * the drop. Every entry point (CanDrop, UpdateAdorner, DoScroll and DoDrop) turns the mouse
 * position into a DropData through GetDropData. GetDropData caches the last result per position,
 * so one point is computed once. CalculateDropData picks a reference node and a mode of before,
 * after or into. GetDestinationNode turns that into the collection that receives the data. Shared
 * state links the calls: _IsScrolling, set by DoScroll, stops CalculateDropData from choosing into
 * mode; _HoverCount, kept by UpdateAdorner, expands a node after a long hover; the auto-scroll
 * helper is stopped when the drag completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Drop handler for AdvTree controls
    /// </summary>
    public class AdvTreeDropHandler : DropHandler
    {
        #region Internal Implementation

        /// <summary>
        /// Casts DropTarget to AdvTree, so this handler must only be attached to an AdvTree, or
        /// every member that reads TreeView fails with a cast exception.
        /// </summary>
        protected AdvTree TreeView
        {
            get { return (AdvTree)DropTarget; }
        }

        /// <summary>
        /// Called when Drag/Drop operation is complete
        /// </summary>
        protected override void OnDragComplete()
        {
            // A drop can end the drag while auto-scroll is running; stopping it here keeps the
            // scroll viewer from scrolling on after the drag is over.
            if (_AutoScrollHelper != null && _AutoScrollHelper.IsScrolling)
                _AutoScrollHelper.Stop();
            base.OnDragComplete();
        }

        /// <summary>
        /// Checks if the drop can be performed.
        /// </summary>
        /// <param name="mousePosition">Position of the mouse.</param>
        /// <returns>True if the drop operation can proceed, false otherwise</returns>
        protected internal override bool CanDrop(Point mousePosition)
        {
            Panel scrollHost = TreeView.ItemsHost;
            if (scrollHost != null)
            {
                // A point above the items host's top edge or below its bottom edge rejects the
                // drop, so only positions over the item area can accept data.
                Point position = TreeView.TranslatePoint(mousePosition, scrollHost);
                if (position.Y < 0 || position.Y > scrollHost.ActualHeight)
                    return false;
            }

            DropData dropData = GetDropData(mousePosition);
            AdvTreeNode destinationNode = GetDestinationNode(dropData);
            // A null destination node means the drop goes to the root level, so the tree's own
            // Items become the target collection.
            ItemsCollection destinationItems = destinationNode != null ? destinationNode.Items : TreeView.Items;
            AdvTreeNode sourceNode = null;

            AdvTreeDragHandler dragHandler = ActiveDragHandler as AdvTreeDragHandler;
            if (dragHandler != null)
            {
                // sourceNode is set only when the drag started in this same tree, because the
                // descendant check only makes sense for nodes of one tree.
                if (dragHandler.SourceNode.ParentTree == TreeView)
                    sourceNode = dragHandler.SourceNode;
            }

            // For enumerable data, every non-null item must fit the destination collection and
            // must not be an ancestor of the destination; one failing item rejects the whole drag.
            if (Data.GetType().IsEnumerable())
            { 
                // Multi-item drag operation
                object dataArray = Data;
                foreach (dynamic sourceData in dataArray as dynamic)
                {
                    if (sourceData == null)
                        continue;
                    // We found item that cannot be dropped so we don't allow the drag/drop operation
                    if (!CanDestinationAcceptData(destinationItems, sourceData))
                        return false;
                    if (sourceNode != null)
                    {
                        // Each item's own node is looked up through the source tree's container
                        // manager, so the descendant check covers every dragged node and not only
                        // the one the drag started on.
                        AdvTreeNode dragNode = sourceNode.ParentTree.ItemContainerManager.ContainerFromItem(sourceData, false) as AdvTreeNode;
                        if (IsDestinationDescendentOfSource(destinationNode, dragNode))
                            return false;
                    }
                }
            }
            else
            {
                // Single item drag operation
                if (!CanDestinationAcceptData(destinationItems, Data))
                    return false;
                // For a single item, the node the drag started on is the one tested.
                if (IsDestinationDescendentOfSource(destinationNode, sourceNode))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the drop operation is valid.
        /// </summary>
        /// <param name="destinationNode">Destinatipn node.</param>
        /// <param name="sourceNode">Source node.</param>
        /// <returns>True if the destination is descendent in the source node.</returns>
        private static bool IsDestinationDescendentOfSource(AdvTreeNode destinationNode, AdvTreeNode sourceNode)
        {
            // True when the destination is the source itself or lies anywhere below it, since such
            // a drop would place a node inside its own subtree. Example: source A and destination
            // C in A > B > C; the walk visits B, then A, finds a match and returns true.
            if (sourceNode == null || destinationNode == null)
                return false;
            if (sourceNode == destinationNode)
                return true;
            // Nodes of different trees can never be related, so the parent walk is skipped.
            if (sourceNode.ParentTree != destinationNode.ParentTree)
                return false;

            AdvTreeNode parentNode = destinationNode.ParentNode;
            while (parentNode != null)
            {
                if (parentNode == sourceNode)
                    return true;

                parentNode = parentNode.ParentNode;
            }

            return false;
        }

        /// <summary>
        /// Checks if the destination collection can accept the data.
        /// </summary>
        /// <param name="destinationCollection">Destination items collection.</param>
        /// <param name="data">Data to check.</param>
        /// <returns>True if the data can be inserted into the destination collection.</returns>
        private static bool CanDestinationAcceptData(ItemsCollection destinationCollection, object data)
        {
            // Acceptance depends on the type of the backing SourceCollection and not on its
            // current contents. It must be a list, and the data's runtime type must be assignable
            // to the member type that GetCollectionMemberType reports. For example, a list of a
            // base type accepts a derived instance but rejects a string.
            Type sourceType = destinationCollection.SourceCollection.GetType();
            if (!TypeExtensions.IsList(sourceType))
                return false;
            Type memberType = TypeExtensions.GetCollectionMemberType(sourceType);
            return memberType.IsAssignableFrom(data.GetType());
        }

        private AdvTreeNode GetDestinationNode(DropData dropData)
        {
            // With no reference node there is no container, and callers fall back to the tree's
            // root items.
            if (dropData.ReferenceNode == null)
                return null;
            AdvTreeNode destinationNode;
            // In into mode the reference node becomes the parent. Before and after modes place the
            // data beside the reference node, so the reference node's parent is the container;
            // that parent is null for a top-level reference node, which again means root items.
            if (dropData.InsertMode == InsertionAdornerMode.InsertInto)
                destinationNode = dropData.ReferenceNode;
            else
                destinationNode = dropData.ReferenceNode.ParentNode;
            return destinationNode;
        }

        /// <summary>
        /// Performs the drop operation.
        /// </summary>
        /// <param name="mousePosition">Position of the mouse.</param>
        protected override void DoDrop(Point mousePosition)
        {
            // A drop onto the same control the drag started from relocates existing items instead
            // of inserting copies.
            bool moveWithinTreeOperation = (DropTarget == ActiveDragHandler.DragSource);

            IList<object> dataArray;
            bool isMultiData = Data.GetType().IsEnumerable();
            if (isMultiData)
            {
                // Both shapes are turned into one list so the insertion code below handles them
                // the same way.
                dataArray = (IList<object>)Data;
            }
            else
            {
                dataArray = new List<object>() { Data };
            }
            DropData dropData = GetDropData(mousePosition);

            AdvTreeNode containerNode = GetDestinationNode(dropData);

            ItemsCollection dataCollection = containerNode != null ? containerNode.Items : TreeView.Items;

            int insertIndex = 0;
            if (dropData.InsertMode == InsertionAdornerMode.InsertInto)
            {
                // Into mode appends after the node's existing children.
                insertIndex = dataCollection.Count;
            }
            else if (dropData.ReferenceNode != null)
            {
                // Before and after modes start from the reference item's index in the container.
                insertIndex = dataCollection.IndexOf(dropData.ReferenceNode.Item);
                if (moveWithinTreeOperation && dataCollection.Contains(dataArray[0]))
                {
                    // In case we drag within same collection and destination container
                    // data from left to right we need to make the insert index one smaller
                    // since IndexOf on drag source will return larger value than on drop target.
                    // Data dragged up to insert after the reference takes the slot after it,
                    // since its removal shifts nothing above it.
                    int dragIndex = dataCollection.IndexOf(dataArray[0]);
                    // Example with [A,B,C,D]: dragging A (index 0) before C (index 2) lowers the
                    // index to 1. Dragging D (index 3) after A (index 0) raises it to 1. Only the
                    // first dragged item is used for this test.
                    if (dragIndex < insertIndex && dropData.InsertMode == InsertionAdornerMode.InsertBefore)
                        insertIndex--;
                    else if (dragIndex > insertIndex && dropData.InsertMode == InsertionAdornerMode.InsertAfter)
                        insertIndex++;
                }
                else			
                {
                    // Data that is not already in this collection goes one slot past the reference
                    // when inserting after it.
                    if (dropData.InsertMode == InsertionAdornerMode.InsertAfter)
                        insertIndex++;
                }
            }

			// Outside a same-tree move, items are inserted one after another with a rising index,
			// so three items dropped at index 2 land at 2, 3 and 4 in their drag order.
			if (moveWithinTreeOperation)
			{
                MoveDataWithinTree(dataCollection, insertIndex, dataArray);
			}
			else
			{
                foreach (var item in dataArray)
                {
                    dataCollection.Insert(insertIndex++, item);
                }
			}
        }

        /// <summary>
        /// Performs the auto-scroll operation if needed
        /// </summary>
        /// <param name="mousePosition">Position of the mouse.</param>
        /// <returns>True if scrolling started, false otherwise.</returns>
        protected override bool DoScroll(Point mousePosition)
        {
            // Without a scroll viewer there is nothing to auto-scroll.
            if (TreeView.ScrollViewer == null)
                return false;
            if (_AutoScrollHelper == null)
                _AutoScrollHelper = new AutoScrollHelper(TreeView.ScrollViewer, System.Windows.Controls.Orientation.Vertical);
            DropData dropData = GetDropData(mousePosition);
            // The reference node's height goes to the scroll helper as an offset, or 0 when no
            // node is under the mouse.
            double adornerOffset = dropData.ReferenceNode != null ? dropData.ReferenceNode.StackingHeight : 0;

            Point scrollViewerPosition = TreeView.TranslatePoint(mousePosition, TreeView.ScrollViewer);
            // The result is kept in _IsScrolling, which CalculateDropData reads to block into
            // mode, so hovering during a scroll does not target a node's children.
            _IsScrolling = _AutoScrollHelper.DoScroll(scrollViewerPosition, adornerOffset);

            return _IsScrolling;
        }

        private UIElement GetContainerAt(Point position)
        {
            return TreeView.GetNodeAt(position);
        }

        /// <summary>
        /// Moves data within AdvTree control
        /// </summary>
        /// <param name="destinationItems">Destination items collection</param>
        /// <param name="beginingDestinationIndex">Index in items collection to insert the data at.</param>
        /// <param name="data">Data to insert.</param>
        private void MoveDataWithinTree(ItemsCollection destinationItems, int beginingDestinationIndex, IList<object> data)
        {
            // Uses two cursors. currentInsertIndex places items already in the destination
            // collection; remainingInsertIndex places items taken from elsewhere in the tree.
            // Example: [A,B,C,D,E], drag D and E to index 1. D (index 3) moves to 1, giving
            // [A,D,B,C,E], and both cursors become 2. E (index 4) moves to 2, giving [A,D,E,B,C].
            AdvTree tree = (AdvTree)ActiveDragHandler.DragSource;
            int currentInsertIndex = beginingDestinationIndex;
            int remainingInsertIndex = beginingDestinationIndex;
            foreach (object dragData in data)
            {
                int sourceIndex = destinationItems.IndexOf(dragData);
                if (sourceIndex >= 0)
                {
                    // When data is already in the same collection move it to insert new index.
                    destinationItems.Move(dragData, currentInsertIndex);
                    // An item that came from below the insertion slot pushes the next slot down by
                    // one. An item from above does not, because its removal closes the gap before
                    // the index.
                    if (sourceIndex > currentInsertIndex)
                    {
                        currentInsertIndex++;
                        remainingInsertIndex++;
                    }
                }
                else
                {
                    // For data in different collection we remove it from source and add it to destination
                    ((AdvTabularControl)tree).Remove(dragData);
                    destinationItems.Insert(remainingInsertIndex++, dragData);
                }
            }
        }

        /// <summary>
        /// Moves data within AdvTree control
        /// </summary>
        /// <param name="destinationItems">Destination items collection</param>
        /// <param name="destinationIndex">Index in items collection to insert the data at.</param>
        /// <param name="data">Data to insert.</param>
        private void MoveDataWithinTree(ItemsCollection destinationItems, int destinationIndex, object data)
        {
            // Single-item variant: an item already in the collection is moved. Otherwise its node
            // is looked up in the drag source tree and removed, if one is found, before the item
            // is inserted at destinationIndex.
            if (destinationItems.Contains(data))
            {
                destinationItems.Move(data, destinationIndex);
            }
            else
            {
                AdvTree tree = (AdvTree)ActiveDragHandler.DragSource;
                AdvTreeNode node = (AdvTreeNode)tree.ItemContainerManager.ContainerFromItem(data, true);
                if (node != null)
                    tree.Remove(node);
                destinationItems.Insert(destinationIndex, data);
            }
        }

        /// <summary>
        /// Create the insert drag/drop adorner depending on the destination control.
        /// </summary>
        /// <returns>Drag/Drop adorner</returns>
        protected override IDragDropAdorner CreateAdorner()
        {
            // An adorner supplied by the base class takes priority; the insertion line is only the
            // fallback.
            IDragDropAdorner adorner = base.CreateAdorner();
            if (adorner == null)
                adorner = new InsertionAdorner(DropTarget, Orientation);
            return adorner;
        }

        /// <summary>
        /// Updates the drop adorner position
        /// </summary>
        /// <param name="mousePosition">Position of mouse.</param>
		protected override void UpdateAdorner(System.Windows.Point mousePosition)
		{
            DropData dropData = GetDropData(mousePosition);

            // The adorner is removed when there is no reference node or when its point falls above
            // or below the tree panel, so no marker is drawn for a position that cannot be seen.
            if (dropData.ReferenceNode == null)
            {
                RemoveAdorner();
                return;
            }

            Point adornerRelativePosition = TreeView.TranslatePoint(dropData.AdornerPosition, TreeView.TreePanel);
            if (adornerRelativePosition.Y > TreeView.TreePanel.ActualHeight)
            {
                RemoveAdorner();
                return;
            }
            if (adornerRelativePosition.Y < 0)
            {
                RemoveAdorner();
                return;
            }

            if (dropData.InsertMode == InsertionAdornerMode.InsertInto)
            {
                // _HoverCount counts UpdateAdorner calls that resolve to into mode and resets
                // whenever a call resolves to before or after. Past 25 such calls, a node whose
                // CanUserCollapse is true is expanded, so the user can drop among its children.
                _HoverCount++;
                if (_HoverCount > 25 && dropData.ReferenceNode.CanUserCollapse)
                    dropData.ReferenceNode.IsExpanded = true;
            }
            else
                _HoverCount = 0;


            SetAdornerDimensions(dropData, Orientation);
		}

        /// <summary>
        /// Gets the drop data.
        /// </summary>
        /// <param name="mousePosition">Mouse position.</param>
        /// <returns>Drop data.</returns>
        protected DropData GetDropData(Point mousePosition)
        {
            // Reuses the previous result when the mouse position is exactly the same. Only the
            // latest result is kept, and it reflects the _IsScrolling value at the time it was
            // computed.
            if (_CurrentDropData != null && _CurrentDropData.MousePosition == mousePosition)
                return _CurrentDropData;
            _CurrentDropData = CalculateDropData(mousePosition);
            return _CurrentDropData;
        }

        /// <summary>
        /// Defines the drop operation data internal structure.
        /// </summary>
        protected class DropData
        {
            /// <summary>
            /// MousePosition is the cache key; AdornerPosition is in tree coordinates;
            /// ReferenceNode is null when no node applies, and callers then treat the drop as root
            /// level.
            /// </summary>
            public Point MousePosition;
            public Point AdornerPosition;
            public InsertionAdornerMode InsertMode;
            public AdvTreeNode ReferenceNode;
        }
        /// <summary>
        /// Set to vertical here. CalculateDropData, SetAdornerDimensions and CreateAdorner all read
        /// this value.
        /// </summary>
        private System.Windows.Controls.Orientation Orientation = System.Windows.Controls.Orientation.Vertical;
        
        #endregion

        #region Implementation

        private int _HoverCount = 0;
        private DropData _CurrentDropData = null;
        private AutoScrollHelper _AutoScrollHelper = null;
        private bool _IsScrolling = false;

        private DropData CalculateDropData(Point mousePosition)
        {
            AdvTree treeView = (AdvTree)DropTarget;
            DropData dropData = new DropData();
            dropData.MousePosition = mousePosition;

            // When no node is found at the mouse's Y position but the tree has items and Y is
            // positive, the last reachable node is used instead, so a drop below the items still
            // has a reference node.
            dropData.ReferenceNode = treeView.GetNodeAtVerticalPosition(mousePosition.Y);
            if(dropData.ReferenceNode==null && treeView.Items.Count>0 && mousePosition.Y>0)
            {
                VirtualizingTreePanel panel = treeView.TreePanel;
                if (panel != null)
                {
                    // Example: an extent of 12.5 inside a viewport of 20 gives GetNodeAt(11). An
                    // extent of 40 with a viewport of 10 and an offset of 25 gives GetNodeAt(34),
                    // the last position the viewport shows.
                    if (panel.ExtentHeight > 0 && panel.ExtentHeight <= panel.ViewportHeight)
                    {
                        dropData.ReferenceNode = treeView.GetNodeAt((int) Math.Floor(panel.ExtentHeight) - 1, false);
                    }
                    else
                        dropData.ReferenceNode = treeView.GetNodeAt((int) Math.Floor(panel.ViewportHeight + panel.VerticalOffset - 1), false);
                }
            }
            Point adornerPosition = new Point(0, 0);
            
            if(dropData.ReferenceNode!=null)
            {
                // The marker starts at the reference node's top-left corner, translated into tree
                // coordinates.
                adornerPosition = dropData.ReferenceNode.TranslatePoint(new Point(0, 0), treeView);

                // Example: a node at Y 100 with StackingHeight 30. With the 6-unit margin, 106 < Y
                // < 124 means into mode, if the node can have items, is collapsed or childless,
                // and no scroll is running. Otherwise Y < 115 means before and anything else means
                // after.
                int edgeMargin = 6;
                if (Orientation == System.Windows.Controls.Orientation.Vertical)
                {
                    if (!_IsScrolling && dropData.ReferenceNode.CanHaveItems &&
                        (!dropData.ReferenceNode.IsExpanded || !dropData.ReferenceNode.HasItems) &&
                        mousePosition.Y > adornerPosition.Y + edgeMargin && 
                        mousePosition.Y < adornerPosition.Y + dropData.ReferenceNode.StackingHeight - edgeMargin)
                    {
                        // Insert into
                        dropData.InsertMode = InsertionAdornerMode.InsertInto;
                    }
                    else
                    {
                        if (mousePosition.Y < adornerPosition.Y + dropData.ReferenceNode.StackingHeight/2)
                            dropData.InsertMode = InsertionAdornerMode.InsertBefore;
                        else
                        {
                            dropData.InsertMode = InsertionAdornerMode.InsertAfter;
                            // Inserting after an expanded node that has children becomes inserting
                            // before the node that follows it. The marker then sits where the drop
                            // will land instead of after the node's whole subtree.
                            if(dropData.ReferenceNode.HasItems && dropData.ReferenceNode.IsExpanded)
                            {
                                AdvTreeNode nextNode = GetNextNode(dropData.ReferenceNode);
                                if(nextNode!=null)
                                {
                                    dropData.ReferenceNode = nextNode;
                                    dropData.InsertMode = InsertionAdornerMode.InsertBefore;
                                    adornerPosition = dropData.ReferenceNode.TranslatePoint(new Point(0, 0), treeView);
                                }
                            }
                            if(dropData.InsertMode == InsertionAdornerMode.InsertAfter)
                            {
                                // In after mode the marker moves to the node's bottom edge.
                                adornerPosition.Y = adornerPosition.Y + dropData.ReferenceNode.StackingHeight;
                            }
                        }
                    }
                }
                else
                {
                    // Outside the vertical layout, the mode is always after and the marker stays
                    // at the node's top-left corner.
                    dropData.InsertMode = InsertionAdornerMode.InsertAfter;
                }
            }
            
            dropData.AdornerPosition = adornerPosition;

            return dropData;
        }

        private static AdvTreeNode GetNextNode(AdvTreeNode node)
        {
            // Neighbours are found by index in the tree's own node order; at either end GetNodeAt
            // may return null, which callers check.
            int index = node.ParentTree.IndexOf(node);
            node = node.ParentTree.GetNodeAt(index + 1, false);
            return node;
        }

        private static AdvTreeNode GetPreviousNode(AdvTreeNode node)
        {
            int index = node.ParentTree.IndexOf(node);
            node = node.ParentTree.GetNodeAt(index - 1, false);
            return node;
        }

        private void SetAdornerDimensions(DropData dropData, Orientation orientation)
        {
            // An adorner that is not an InsertionAdorner is only repositioned; mode and size apply
            // only to the insertion line.
            InsertionAdorner adorner = DropAdorner as InsertionAdorner;
            if (adorner == null)
            {
                if (DropAdorner != null)
                    DropAdorner.SetPosition(dropData.AdornerPosition);
                return;
            }

            adorner.Mode = dropData.InsertMode;

            Point position = dropData.AdornerPosition;
            
            AdvTreeNode node = dropData.ReferenceNode;
            if (orientation == System.Windows.Controls.Orientation.Vertical)
            {
                // In into mode the marker is as tall as the node, so it covers the whole row.
                if (adorner.Mode == InsertionAdornerMode.InsertInto)
                    adorner.Height = node.StackingHeight;

                // A negative X is clamped to 0, and the line cap is then drawn only at the end.
                if (position.X < 0)
                {
                    position.X = 0;
                    adorner.LineCapPosition = InsertionAdornerLineCapPosition.End;
                }
                else
                    adorner.LineCapPosition = InsertionAdornerLineCapPosition.Both;
                // We need to find the visible area and use the viewport width otherwise we might insert node
                // in the middle of area where it is not shown.
                ScrollViewer scroller = TreeView.ScrollViewer;
                if (scroller != null)
                {
                    // Adjust the width to be as wide as the viewport width minus the drop adorner position
                    Point sPosition = scroller.TranslatePoint(new Point(0, 0), DropTarget);
                    
                    if (dropData.ReferenceNode != null)
                    {
                        // In Full selection-box mode the marker runs from its X position to the
                        // right edge of the viewport. The tree's ActualWidth is used instead when
                        // the viewport width is infinite.
                        if (TreeView.SelectionBoxType == AdvTreeSelectionBoxType.Full)
                        {
                            var width = double.IsInfinity(scroller.ViewportWidth) ? TreeView.ActualWidth : scroller.ViewportWidth + sPosition.X;
                            adorner.Width = width - position.X;
                        }
                        else
                        {
                            // Cell mode we need to check what item to use to calculate the width
                            AdvTreeNode testNode = null;
                            // Otherwise the wider selection box of the reference node and its
                            // neighbour sets the width. The previous node is used for before and
                            // the next node for after, with the reference node's own container or
                            // the node itself as fallback. Example: width 400, position X 50,
                            // viewport 300, scroller offset 0 gives 50 + 400 > 300, so the width
                            // is clipped to 250.
                            if (dropData.InsertMode == InsertionAdornerMode.InsertBefore)
                                testNode = GetPreviousNode(dropData.ReferenceNode);
                            else if (dropData.InsertMode == InsertionAdornerMode.InsertAfter)
                                testNode = GetNextNode(dropData.ReferenceNode);

                            FrameworkElement fe = null;
                            if (testNode != null && testNode.SelectionBoxContainer != null && dropData.ReferenceNode.SelectionBoxContainer != null)
                            {
                                var testNodeSize = testNode.SelectionBoxContainer.RenderSize;
                                if (testNodeSize.Width > dropData.ReferenceNode.SelectionBoxContainer.RenderSize.Width)
                                    fe = testNode.SelectionBoxContainer;
                                else
                                    fe = dropData.ReferenceNode.SelectionBoxContainer;
                            }
                            else if (dropData.ReferenceNode.SelectionBoxContainer != null)
                                fe = dropData.ReferenceNode.SelectionBoxContainer;
                            else
                                fe = dropData.ReferenceNode;
                            Point fePoint = dropData.ReferenceNode.TranslatePoint(new Point(0, 0), fe);
                            double width = fe.RenderSize.Width - fePoint.X;
                            if (position.X + width > scroller.ViewportWidth)
                                width = scroller.ViewportWidth - position.X + sPosition.X;
                            adorner.Width = width;
                        }
                    }

                    // When content extends past the viewport's right edge, an End cap becomes None
                    // and any other cap becomes Start.
                    if (scroller.ExtentWidth > scroller.ViewportWidth + scroller.HorizontalOffset)
                        adorner.LineCapPosition = adorner.LineCapPosition == InsertionAdornerLineCapPosition.End ? InsertionAdornerLineCapPosition.None : InsertionAdornerLineCapPosition.Start;
                }
            }
            // The position is applied after the mode and size are set, so the marker is drawn once
            // with its final values.
            adorner.SetPosition(position);
        }

        #endregion
    }
}
