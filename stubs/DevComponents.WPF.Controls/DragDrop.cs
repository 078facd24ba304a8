// Stand-in for the DotNetBar for WPF host types (not served by any registry here) that the files of
// 002_DevComponentsWPFControls build on; compiled into that assembly. Plain: the drag-and-drop
// framework over WPF's own drag and drop (drag and drop handlers attached to elements, an
// insertion adorner, auto-scroll).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    public interface IDragDropAdorner
    {
        void SetPosition(Point position);
    }

    /// <summary>Attached properties that make an element a drag source or a drop target.</summary>
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));
        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached("DragHandler", typeof(DragHandler), typeof(DragDrop), new PropertyMetadata(null));
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler", typeof(DropHandler), typeof(DragDrop), new PropertyMetadata(null));
        public static readonly DependencyProperty CapturesMouseOkProperty = DependencyProperty.RegisterAttached("CapturesMouseOk", typeof(bool), typeof(DragDrop), new PropertyMetadata(false));

        static Point? dragStart;
        static DragHandler activeDragHandler;
        static UIElement dropTarget;

        public static bool GetIsDragSource(DependencyObject d) { return (bool)d.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(DependencyObject d, bool value) { d.SetValue(IsDragSourceProperty, value); }
        public static bool GetIsDropTarget(DependencyObject d) { return (bool)d.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(DependencyObject d, bool value) { d.SetValue(IsDropTargetProperty, value); }
        public static DragHandler GetDragHandler(DependencyObject d) { return (DragHandler)d.GetValue(DragHandlerProperty); }
        public static void SetDragHandler(DependencyObject d, DragHandler value) { d.SetValue(DragHandlerProperty, value); }
        public static DropHandler GetDropHandler(DependencyObject d) { return (DropHandler)d.GetValue(DropHandlerProperty); }
        public static void SetDropHandler(DependencyObject d, DropHandler value) { d.SetValue(DropHandlerProperty, value); }
        public static bool GetCapturesMouseOk(DependencyObject d) { return (bool)d.GetValue(CapturesMouseOkProperty); }
        public static void SetCapturesMouseOk(DependencyObject d, bool value) { d.SetValue(CapturesMouseOkProperty, value); }

        static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null) return;
            element.PreviewMouseLeftButtonDown -= Source_MouseDown;
            element.PreviewMouseMove -= Source_MouseMove;
            if (!(bool)e.NewValue) return;
            element.PreviewMouseLeftButtonDown += Source_MouseDown;
            element.PreviewMouseMove += Source_MouseMove;
        }

        static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null) return;
            element.AllowDrop = (bool)e.NewValue;
            element.DragOver -= Target_DragOver;
            element.DragLeave -= Target_DragLeave;
            element.Drop -= Target_Drop;
            if (!(bool)e.NewValue) return;
            element.DragOver += Target_DragOver;
            element.DragLeave += Target_DragLeave;
            element.Drop += Target_Drop;
        }

        static void Source_MouseDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition((IInputElement)sender);
        }

        static void Source_MouseMove(object sender, MouseEventArgs e)
        {
            var source = (UIElement)sender;
            if (dragStart == null || e.LeftButton != MouseButtonState.Pressed) { dragStart = null; return; }
            var delta = e.GetPosition(source) - dragStart.Value;
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            dragStart = null;
            var handler = GetDragHandler(source);
            if (handler == null) return;
            handler.DragSource = source;
            handler.OriginalDragSource = e.OriginalSource as DependencyObject;
            var data = handler.Data;
            if (data == null) return;
            activeDragHandler = handler;
            dropTarget = null;
            try
            {
                // A drop on the source itself moves the data there; a drop elsewhere takes it out of the source.
                var effect = System.Windows.DragDrop.DoDragDrop(source, new DataObject(typeof(object), data), DragDropEffects.Move);
                if (effect == DragDropEffects.Move && dropTarget != null && dropTarget != source) handler.RemoveDataFromSource();
            }
            finally
            {
                activeDragHandler = null;
                dropTarget = null;
                handler.OnDragCompleteInternal();
            }
        }

        static DropHandler TargetHandler(object sender, DragEventArgs e)
        {
            var target = (UIElement)sender;
            var handler = GetDropHandler(target);
            if (handler == null || activeDragHandler == null) return null;
            handler.DropTarget = target;
            handler.ActiveDragHandler = activeDragHandler;
            handler.Data = activeDragHandler.Data;
            return handler;
        }

        static void Target_DragOver(object sender, DragEventArgs e)
        {
            var handler = TargetHandler(sender, e);
            if (handler == null) return;
            var position = e.GetPosition((IInputElement)sender);
            handler.DoScrollInternal(position);
            bool can = handler.CanDrop(position);
            e.Effects = can ? DragDropEffects.Move : DragDropEffects.None;
            if (can) handler.UpdateAdornerInternal(position); else handler.RemoveAdornerInternal();
            e.Handled = true;
        }

        static void Target_DragLeave(object sender, DragEventArgs e)
        {
            var handler = GetDropHandler((UIElement)sender);
            if (handler != null) handler.RemoveAdornerInternal();
        }

        static void Target_Drop(object sender, DragEventArgs e)
        {
            var handler = TargetHandler(sender, e);
            if (handler == null) return;
            var position = e.GetPosition((IInputElement)sender);
            e.Effects = DragDropEffects.None;
            try
            {
                if (handler.CanDrop(position))
                {
                    handler.DoDropInternal(position);
                    dropTarget = (UIElement)sender;
                    e.Effects = DragDropEffects.Move;
                }
            }
            finally
            {
                handler.RemoveAdornerInternal();
                handler.OnDragCompleteInternal();
            }
            e.Handled = true;
        }
    }

    /// <summary>Supplies the data of a drag and removes it from the source when moved.</summary>
    public abstract class DragHandler
    {
        public UIElement DragSource { get; set; }
        public DependencyObject OriginalDragSource { get; set; }
        public virtual object Data { get { return null; } }
        internal void OnDragCompleteInternal() { OnDragComplete(); }
        protected virtual void OnDragComplete() { }
        protected internal virtual void RemoveDataFromSource() { }
    }

    /// <summary>The drag handler of a tree: the dragged node.</summary>
    public class AdvTreeDragHandler : DragHandler
    {
        public AdvTreeNode SourceNode { get; set; }
        public override object Data { get { return SourceNode == null ? null : SourceNode.Item; } }
    }

    /// <summary>Decides where data may be dropped, shows the adorner and performs the drop.</summary>
    public abstract class DropHandler
    {
        public UIElement DropTarget { get; set; }
        public DragHandler ActiveDragHandler { get; set; }
        public object Data { get; set; }
        public IDragDropAdorner DropAdorner { get; private set; }

        internal void OnDragCompleteInternal() { OnDragComplete(); }
        internal void DoDropInternal(Point p) { DoDrop(p); }
        internal void DoScrollInternal(Point p) { DoScroll(p); }
        internal void RemoveAdornerInternal() { RemoveAdorner(); }

        internal void UpdateAdornerInternal(Point p)
        {
            if (DropAdorner == null)
            {
                DropAdorner = CreateAdorner();
                var adorner = DropAdorner as Adorner;
                var layer = adorner == null ? null : AdornerLayer.GetAdornerLayer(DropTarget);
                if (layer != null) layer.Add(adorner);
            }
            UpdateAdorner(p);
        }

        protected void RemoveAdorner()
        {
            var adorner = DropAdorner as Adorner;
            if (adorner != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);
                if (layer != null) layer.Remove(adorner);
            }
            DropAdorner = null;
        }

        protected virtual void OnDragComplete() { Data = null; ActiveDragHandler = null; }
        protected internal virtual bool CanDrop(Point mousePosition) { return Data != null; }
        protected virtual void DoDrop(Point mousePosition) { }
        protected virtual bool DoScroll(Point mousePosition) { return false; }
        /// <summary>The default adorner; null lets a derived handler make its own.</summary>
        protected virtual IDragDropAdorner CreateAdorner() { return null; }
        protected virtual void UpdateAdorner(Point mousePosition) { if (DropAdorner != null) DropAdorner.SetPosition(mousePosition); }
    }

    /// <summary>A line (or box, for InsertInto) that shows where a drop will insert.</summary>
    public class InsertionAdorner : Adorner, IDragDropAdorner
    {
        readonly Orientation orientation;
        Point position;

        public InsertionAdorner(UIElement adornedElement, Orientation orientation) : base(adornedElement)
        {
            this.orientation = orientation;
            IsHitTestVisible = false;
        }

        public InsertionAdornerMode Mode { get; set; }
        public InsertionAdornerLineCapPosition LineCapPosition { get; set; }
        public double Length { get; set; } = double.NaN;

        public void SetPosition(Point p)
        {
            position = p;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            var pen = new Pen(SystemColors.HighlightBrush, 2);
            var size = AdornedElement.RenderSize;
            double length = double.IsNaN(Length) ? (orientation == Orientation.Vertical ? size.Width - position.X : size.Height - position.Y) : Length;
            var end = orientation == Orientation.Vertical ? new Point(position.X + length, position.Y) : new Point(position.X, position.Y + length);
            if (Mode == InsertionAdornerMode.InsertInto) { dc.DrawRectangle(null, pen, new Rect(position, end)); return; }
            dc.DrawLine(pen, position, end);
            if (LineCapPosition == InsertionAdornerLineCapPosition.Start || LineCapPosition == InsertionAdornerLineCapPosition.Both) dc.DrawEllipse(SystemColors.HighlightBrush, null, position, 3, 3);
            if (LineCapPosition == InsertionAdornerLineCapPosition.End || LineCapPosition == InsertionAdornerLineCapPosition.Both) dc.DrawEllipse(SystemColors.HighlightBrush, null, end, 3, 3);
        }
    }

    /// <summary>Scrolls a ScrollViewer while the pointer is near one of its edges.</summary>
    public class AutoScrollHelper
    {
        readonly ScrollViewer scrollViewer;
        readonly Orientation orientation;
        readonly DispatcherTimer timer;
        double step;

        public AutoScrollHelper(ScrollViewer scrollViewer, Orientation orientation)
        {
            this.scrollViewer = scrollViewer;
            this.orientation = orientation;
            timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            timer.Tick += (s, e) =>
            {
                if (orientation == Orientation.Vertical) scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + step);
                else scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + step);
            };
        }

        public bool IsScrolling { get { return timer.IsEnabled; } }

        /// <summary>Starts scrolling when the point is within offset of an edge; false when it is not.</summary>
        public bool DoScroll(Point position, double offset)
        {
            if (scrollViewer == null) return false;
            double p = orientation == Orientation.Vertical ? position.Y : position.X;
            double size = orientation == Orientation.Vertical ? scrollViewer.ViewportHeight : scrollViewer.ViewportWidth;
            if (p < offset) step = -Math.Max(1, offset - p);
            else if (p > size - offset) step = Math.Max(1, p - (size - offset));
            else { Stop(); return false; }
            if (!timer.IsEnabled) timer.Start();
            return true;
        }

        public void Stop() { timer.Stop(); }
    }
}
