/*
 * Stacks the host's visible item containers top to bottom at full width and arranges hidden
 * containers into an empty rectangle at the origin. The host is found among the visual ancestors
 * at initialization, and any change to the visible set triggers a new measure.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace DevComponents.WPF.Controls
{
	[DesignTimeVisible(false)]
	public class ItemsControlPanel : Panel
	{
		public bool IsVirtualizing
		{
			// Reports false when no host was found.
			get { return this.Host != null && this.Host.ItemContainerManager.IsVirtualizing; }
		}

		protected internal IItemsHost Host
		{
			get;
			set;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			if (this.Host == null)
				this.Host = this.GetVisualParent<IItemsHost>();

			if (this.Host != null)
			{
				Host.ItemContainerManager.VisibleContainersChanged += (object sender, EventArgs s) =>
					{
						this.InvalidateMeasure();
					};
			}
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			double maxWidth = 0;
			double calcHeight = 0;

			// Desired width is the widest container and height is the sum; heights 20 and 30 give
			// 50.
			foreach (FrameworkElement f in this.Host.ItemContainerManager.VisibleContainers)
			{
				f.Measure(availableSize);
				maxWidth = Math.Max(maxWidth, f.DesiredSize.Width);
				calcHeight += f.DesiredSize.Height;
			} 

			return new Size(maxWidth, calcHeight);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			Rect r = new Rect(0, 0, finalSize.Width, 0);
			// Containers 20 and 30 high land at Y 0 and 20.
			foreach (FrameworkElement f in this.Host.ItemContainerManager.VisibleContainers)
			{
				r.Height = f.DesiredSize.Height;
				f.Arrange(r);
				r.Y += r.Height;
			}

			r.Height = 0;
			r.Width = 0;
			// Zero-size arrangement keeps hidden containers in the tree without showing them.
			foreach (FrameworkElement f in this.Host.ItemContainerManager.HiddenContainers)
			{
				f.Arrange(r);
			} 

			return finalSize;
		}
	}
}
