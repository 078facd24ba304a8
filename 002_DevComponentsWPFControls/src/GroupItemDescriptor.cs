using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
	/// <summary>
	/// Controls the appearance of the group item.
	/// </summary>
	public class GroupItemDescriptor
	{
		#region Public Properties

		/// <summary>
		/// Gets the alternation count for the AdvGrid.
		/// </summary>
		public int? AlternationCount { get; set; }

		/// <summary>
		/// Gets whether user can collapse the AdvGrid row group.
		/// </summary>
		public bool? CanUserCollapse { get; set; }

        /// <summary>
        /// Gets or sets the style that is applied to the container element generated for grid row groups.
        /// </summary>
        public Style ContainerStyle { set; get; }

        /// <summary>
        /// Gets or sets custom logic for choosing a style that is applied to the container element generated for each grid row group.
        /// </summary>
        public StyleSelector ContainerStyleSelector { set; get; }

        /// <summary>
        /// Gets or sets ToggleButtons style for group items.
        /// </summary>
        public Style IsExpandedToggleButtonStyle { set; get; }

		/// <summary>
		/// Gets the string that specifies how to format the Group.Key if it is displayed in the control.
		/// </summary>
		public string HeaderStringFormat { set; get; }

		/// <summary>
		/// Gets the template that defines the visualization of the group key.
		/// </summary>
		public DataTemplate HeaderTemplate { set; get; }

		/// <summary>
		/// Gets the template that defines the visualization of the group key.
		/// </summary>
		public DataTemplateSelector HeaderTemplateSelector { set; get; }

        /// <summary>
        /// Gets whether to hide the row groups that don't contain any child rows.
        /// </summary>
        public bool? HideIfEmpty { set; get; }

		#endregion Public Properties

		#region Internal Methods

		/// <summary>
		/// Only settings that have been given are applied. Null or unset values leave what the
		/// group item already has.
		/// </summary>
		internal void PrepareGroupItem(AdvGroupItem groupItem)
		{
			if (AlternationCount.HasValue)
				groupItem.AlternationCount = AlternationCount.Value;

			if (CanUserCollapse.HasValue)
				groupItem.CanUserCollapse = CanUserCollapse.Value;

            // A fixed ContainerStyle wins over the selector. The selector is asked only when no
            // style is given.
            if (ContainerStyle != null)
                groupItem.Style = ContainerStyle;
            else if (ContainerStyleSelector != null)
                groupItem.Style = ContainerStyleSelector.SelectStyle(groupItem.Group, groupItem);
            if (IsExpandedToggleButtonStyle != null)
                groupItem.IsExpandedToggleButtonStyle = IsExpandedToggleButtonStyle;

			if (HeaderStringFormat != null)
				groupItem.ContentStringFormat = HeaderStringFormat;

			// HeaderTemplate likewise wins over HeaderTemplateSelector. The selector receives the
			// group and the item.
			if (HeaderTemplate != null)
				groupItem.ContentTemplate = HeaderTemplate;
			else if (HeaderTemplateSelector != null)
				groupItem.ContentTemplate = HeaderTemplateSelector.SelectTemplate(groupItem.Group, groupItem);

            if (HideIfEmpty.HasValue)
                groupItem.HideIfEmpty = HideIfEmpty.Value;
		}

		#endregion Internal Methods
	}
}
