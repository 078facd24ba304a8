using System.Linq;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
	/// <summary>
	/// Represents wrapper for the <see cref="CollectionViewGroup"/> items.
	/// </summary>
	/// <remarks>This class is used to wrap <see cref="CollectionViewGroup"/> items to prevent non-integer types from being used as CollectionViewGroup Key
	/// because it causes expander problems.</remarks>
	public class CollectionViewGroupWrapper
	{
		/// <summary>
		/// Gets the grouped column in the grid.
		/// </summary>
		public ColumnDefinition GroupedColumn { internal set; get; }
		/// <summary>
		/// Gets the group for the grouped column.
		/// </summary>
		public CollectionViewGroup Group
		{
			get;
			internal set;
		}
		/// <summary>
		/// Gets the value of the group. In most cases the value contained in this property is the same as <see cref="Group"/> "Name" property.
		/// </summary>
		public object Name
		{
			get
			{
			    // Throws NullReferenceException while Group has not been set.
			    return Group.Name;
			}
		}
		/// <summary>
		/// Gets the number of child items/groups for this group.
		/// </summary>
		public int ChildCount
		{
			// Counts items in the whole group, including those inside any subgroups.
			get { return Group.ItemCount; }
		}

		/// <summary>
		/// Gets the <see cref="ColumnDefinition.Header"/> of the <see cref="GroupedColumn"/>.
		/// </summary>
		public object GroupedColumnHeader
		{
			get
			{
				// Returns null for a wrapper with no grouped column, instead of throwing.
				if (GroupedColumn == null)
					return null;
				return GroupedColumn.Header;
			}
		}
	}
}
