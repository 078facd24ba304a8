using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// A PropertyGridEditorDescriptor that represents a Collection editing dialog window.  This
    /// is typically setup on Collection Properties and does not work without a PropertyGrid containing
    /// the Collection property.
    /// </summary>
    public class CollectionEditorDescriptor : DialogWindowEditorDescriptor
    {
        #region Ctor

        /// <summary>
        /// Creates a new instance of CollectionEditorDescriptor.
        /// </summary>
        public CollectionEditorDescriptor()
        {
            // Runs after the base constructor, so these override the NaN size and the unset title.
            ShowPropertyGridSubProperties = true;
            Title = "Collection Editor";
            WindowWidth = 600;
            WindowHeight = 500;
        }

        /// <summary>
        /// Creates a new instance of CollectionEditorDescriptor with the specified new item types.
        /// </summary>
        /// <param name="newItemTypes">
        /// At a minimum, each item type should be derived from the type of item in the collection.
        /// The title of the editor includes the name of the first type.
        /// </param>
        public CollectionEditorDescriptor(params Type[] newItemTypes)
            : this()
        {
            // The caller's array is kept as the backing list, so NewItemTypes is then fixed-size
            // and Add on it throws.
            _NewItemTypes = newItemTypes;
            // The params array must hold at least one type; an empty or null array throws here.
            Title = "Collection Editor: " + newItemTypes[0].Name;
        }

        #endregion

        #region DelegatedMethods

        /// <summary>
        /// Looks up the PropertyGridEditor.DefaultCollectionEditorStyleKey resource to
        /// obtain a style setter that sets the default EditorTemplate as well as the DialogWindowStyle template.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public override Style GetEditorStyle(PropertyGridItem property)
        {
            // Get DefaultCollectionEditorStyle
            Style editorStyle = property.TryFindResource(PropertyGridEditor.DefaultCollectionEditorStyleKey) as Style;
            // Same lookup as the base class, but keyed on the collection editor style resource.
            if (editorStyle == null)
            {
                return null;
            }

            // Try to get the DialogWindowStyle out of the DefaultCollectionEditorStyle resources or base resources.
            if (editorStyle.Resources.Contains("DialogWindowStyle"))
            {
                // Overwrites any DialogWindowStyle set by the caller.
                DialogWindowStyle = editorStyle.Resources["DialogWindowStyle"] as Style;
            }
            else if (editorStyle.BasedOn != null && editorStyle.BasedOn.Resources.Contains("DialogWindowStyle"))
            {
                DialogWindowStyle = editorStyle.BasedOn.Resources["DialogWindowStyle"] as Style;
            }

            return editorStyle;
        }


        #endregion DelegatedMethods

        #region Members

        /// <summary>
        /// Gets a collection of types that are the "New" types of items the CollectionEditor
        /// can work with.
        /// </summary>
        /// <remarks>
        /// Defaults to an empty list.
        /// </remarks>
        public System.Collections.IList NewItemTypes
        {
            get
            {
                if (_NewItemTypes == null)
                {
                    // A List of Type is created only when no types were given.
                    _NewItemTypes = new List<Type>();
                }

                return _NewItemTypes;
            }
        }
        private System.Collections.IList _NewItemTypes;

        /// <summary>
        /// Gets/Sets whether the DialogWindow should show read-only items in the PropertyGrid.
        /// </summary>
        /// <remarks>Defaults to false</remarks>
        public bool ShowPropertyGridReadOnlyProperties { get; set; }

        /// <summary>
        /// Gets/Sets whether the DialogWindow PropertyGrid should show sub-properties enabling an editor user's
        /// ability to drill-down into editing object properties, arrays, lists, etc.
        /// </summary>
        /// <remarks>Defaults to true</remarks>
        public bool ShowPropertyGridSubProperties { get; set; }

        /// <summary>
        /// Gets/Sets whether the DialogWindow PropertyGrid should show the button to include the "HelpPanel" in 
        /// the PropertyGrid.
        /// </summary>
        /// <remarks>Defaults to false</remarks>
        public bool ShowPropertyGridHelpPanel { get; set; }

        /// <summary>
        /// Gets/Sets whether the DialogWindow PropertyGrid should show the button to include the "Search Box" in the
        /// PropertyGrid, or not.
        /// </summary>
        /// <remarks>
        /// Defaults to false.
        /// </remarks>
        public bool ShowPropertyGridSearchBox { get; set; }

        /// <summary>
        /// Gets/Sets whether the collection itself can be edited or whether it is simply
        /// visually inspected.
        /// </summary>
        public bool IsCollectionEditorReadOnly { get; set; }

        #endregion Members
    }
}
