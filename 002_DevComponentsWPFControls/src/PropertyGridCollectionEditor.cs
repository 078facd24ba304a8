using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Collection editor dialog window that hosts a CollectionEditor for a PropertyGridProperty.
    /// </summary>
    /// <remarks>
    /// When the owning PropertyGrid is locked, the hosted CollectionEditor is made read-only.
    /// </remarks>
    public class PropertyGridCollectionEditor : DialogWindow 
    {
        #region Ctor

        /// <summary>
        /// Creates a new Property Grid Collection Editor.
        /// </summary>
        public PropertyGridCollectionEditor()
            : base()
        {
            // The editor is looked up after load because the template's CollectionEditor does not
            // exist in the visual tree before then.
            this.Loaded += (sender, e) =>
                {
                    // Grab the collection editor
                    _Editor = this.GetFirstDescendent<CollectionEditor>();
                    
                    // If we've got an editor and we're read-only
                    // set the value here...
                    if (_Editor != null)
                    {
                        // DataContext must be a PropertyGridProperty with a parent collection and
                        // grid; otherwise the next line throws.
                        PropertyGridProperty property = this.DataContext as PropertyGridProperty;

                        if (property.ParentCollection.Grid.IsLocked)
                        {
                            _Editor.IsReadOnly = true;
                        }
                    }
                };
        }

        #endregion Ctor

        #region Members

        /// <summary>
        /// Null until Loaded runs; every command override checks it so it works before the template
        /// loads.
        /// </summary>
        private CollectionEditor _Editor;

        #endregion Members

        #region ProtectedMethods

        /// <summary>
        /// Disables the OK command when the collection editor is read-only.
        /// </summary>
        /// <returns>False when the editor is read-only; otherwise the base result</returns>
        protected override bool OkCommandCanExecute()
        {
            // A read-only editor can never commit, whatever the base rule says.
            if (_Editor != null && _Editor.IsReadOnly)
            {
                return false;
            }

            return base.OkCommandCanExecute();
        }

        /// <summary>
        /// Enables the Cancel command according to whether the collection editor can cancel.
        /// </summary>
        /// <returns>The editor's CanCancel value, or the base result when there is no editor</returns>
        protected override bool CancelCommandCanExecute()
        {
            if (_Editor != null)
            {
                // Once the editor exists it alone decides; the base Cancel rule is no longer
                // consulted.
                return _Editor.CanCancel;
            }

            return base.CancelCommandCanExecute();
        }

        /// <summary>
        /// When the OK button is clicked, the underlying collection is committed.
        /// </summary>
        protected override void OkCommandExecuted()
        {
            if (_Editor != null)
            {
                // Changes are persisted before the base closes the window, so the collection is
                // updated before the dialog result is seen.
                _Editor.PersistChanges();
            }

            base.OkCommandExecuted();
        }

        #endregion ProtectedMethods
    }
}
